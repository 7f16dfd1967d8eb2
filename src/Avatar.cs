using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;


namespace AvatarGrandPrix2
{
    // Represents a player and handles position, rotation, etc.
    public class Avatar : Microsoft.Xna.Framework.DrawableGameComponent
    {
        // The animation types available - an animation only plays queued if there's no animation actively playing, queued means it plays after the
        // current animation, immediate means it interrupts the current animation. 
        public enum AvatarAnimationType { PlayIfNothingElsePlaying, QueueUp, PlayImmediately };

        // The callback for when the renderer is created by the async function
        public delegate void RendererCreatedDelegateFunction();

        // The avatar's AvatarDescription
        public AvatarDescription avatarDescription;

        // The renderer that does most of the avatar's drawing
        AvatarRenderer avatarRenderer;

        // The expression that is shown on the avatar's face - is reset at the end of each animation to be emotionless
        public AvatarExpression avatarExpression = new AvatarExpression();

        // The partially set up camera needed to draw the avatar in the thumbnails
        static Matrix cameraLookForward = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up);

        // The list of every bone transformation to add to each bone
        List<Matrix> boneTransforms = new List<Matrix>(71);

        // Stores which avatar animations are initialised
        static List<int> avatarAnimationBasePoses = new List<int>();
        /// <summary>
        /// These lists are filled together by addAvatarAnimation and indexed by the animation index
        /// it returns.
        /// </summary>
        static List<bool> avatarAnimationTransitionsInUseTrigonometry = new List<bool>();
        static List<bool> avatarAnimationTransitionsOutUseTrigonometry = new List<bool>();
        static List<List<Matrix>[]> avatarAnimationMatrices = new List<List<Matrix>[]>();
        static List<List<Vector3>[]> avatarAnimationVectors = new List<List<Vector3>[]>();
        static List<AvatarExpression?[]> avatarAnimationExpressions = new List<AvatarExpression?[]>();
        static List<bool[]> avatarAnimationBoneUsed = new List<bool[]>();

        // Stores which avatar poses are initialised
        static List<Matrix[]> avatarPoseMatrices = new List<Matrix[]>();
        /// <summary>
        /// Filled together with avatarPoseMatrices and indexed by the value addAvatarPose returns.
        /// </summary>
        static List<Vector3[]> avatarPoseVectors = new List<Vector3[]>();

        // Stores movements to be added to the base pose
        static List<Vector3[]> avatarMovementVectors = new List<Vector3[]>();

        // Stores which bones get affected by which movement amounts
        static List<bool[]> avatarMovementBonesUsed = new List<bool[]>();

        // Updated anytime the avatar has its movements changed - singular source of information about this avatar's movement
        List<float> movementAmounts = new List<float>();

        // Scale of avatar model
        float avatarScaleAmount;

        // A matrix equivalent of scale to save creating new matrices all the time
        Matrix scaleMatrix;

        // Stores when the movements list has been initialised (after the dynamic content has been loaded) so the movement lists can't be changed anymore
        bool initialisedMovementAmountsList = false;

        // Stores if any avatar has initialised its movement amounts list - after that, no more movements can be added
        static bool staticInitialisedMovementAmountsList = false;

        // All of the bones' parent bone
        static int[] avatarParentBones = new int[71];

        // Animation info - transition frames, transition counter and current frame of the animation
        int animationStartAndFinishFrames;
        /// <summary>
        /// Goes from 0 up to twice animationStartAndFinishFrames over one animation; see Update.
        /// </summary>
        int animationStartAndFinishCounter;
        int animationFrame;

        // How many frames the current expression is still shown for when there's no animation (it's reset afterwards)
        int avatarExpressionFrames;

        // Has an index of the base pose to be applied if there is no animation (-1 if doing normal movements)
        int poseIndex = -1;

        // If it's currently doing an animation
        int animationIndex = -1;

        // If the function addAvatarAnimationQueued is called, it stores the animation to play when the current one is finished
        int queuedAnimationIndex = -1;
        int queuedAnimationTransitionFrames = -1;

        // Scale value of the avatar - 0 skips the next draw, any other value temporarily scales the avatar. Gets set back to 1 by the avatar anytime it draws a pass.
        public float scale = 1;

        // Stores which split-screen camera the avatar should be drawing to. If it's -1, draws to every active camera.
        int camera = -1;

        // If given, the avatar will be drawn to a viewport that is at least this big
        Viewport? avatarViewport;

        // If given, the avatar will be drawn with this projection matrix
        Matrix? avatarProjection;

        // If the game is paused
        static bool paused = false;

        // Stores every avatar that has been created
        static List<Avatar> allAvatars = new List<Avatar>();

        // The player (-1 if it's an CPU driver)
        public int playerIndex;

        // The delegate function to be called after the gamer's avatar has been loaded
        RendererCreatedDelegateFunction rendererCreatedDelegateFunction;
        bool callRendererCreatedDelegateFunction;

        // The avatar's movement and rotation representation
        public Matrix world;

        // The game, as this class inherits from a game component
        Game game;


        /// <summary>
        /// The scale parameter is the permanent model scale kept in avatarScaleAmount, not the
        /// per-draw scale field.
        /// </summary>
        public Avatar(Game game, int playerIndex, float scale, RendererCreatedDelegateFunction rendererCreatedDelegateFunction) : base(game)
        {
            this.game = game;
            this.playerIndex = playerIndex;
            this.rendererCreatedDelegateFunction = rendererCreatedDelegateFunction;

            // Sets base data (model scale, and initial bone transform)
            this.avatarScaleAmount = scale;
            this.scaleMatrix = Matrix.CreateScale(scale);
            // One entry per bone, 71 in all, indexed by bone number in Draw.
            for (int i = 0; i < 71; i++) boneTransforms.Add(Matrix.Identity);

            // Adds a callback for when a controller is connected (to instead use the profile of that player rather than a random avatar, and when they change a parameter in the customize menu to update the avatar)
            if (playerIndex != -1) Input.addSignedInDelegateFunction(gamerSignedInOrJoined, gamerJoinedWithoutBeingSignedIn, gamerSwapped, playerIndex);

            // Generates random avatar - may be overriden by gamer profile
            generateRandomAvatar();

            // Generates a few expressions for the animations
            resetAvatarExpression();

            // Finally, adds it to the list - don't destroy as it's used for spectating later. Then deactivate it, will be reactivated when playing a game. Don't worry, doesn't effect CPU drivers
            allAvatars.Add(this);
            deactivate();
        }


        // Initialises movement vectors and applies any animations the avatar is doing
        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);
                return;
            }

            // Initialises the movement vectors
            if (!initialisedMovementAmountsList)
            {
                // Sized once to the number of movements registered so far. Indices from
                // addAvatarMovement index straight into this list, which is why registering is
                // refused from here on.
                for (int i = 0; i < avatarMovementVectors.Count; i++) movementAmounts.Add(0);
                initialisedMovementAmountsList = true;

                // Tells the static avatar class that the list has been initialised, so no more movement amounts can be added
                staticInitialisedMovementAmountsList = true;
            }

            // Checks when the avatar has fully loaded, so it can call the function given when the avatar was created
            if (callRendererCreatedDelegateFunction && avatarHasLoaded())
            {
                // Cleared before the call, so a callback that creates a new renderer re-arms the
                // flag and is called again once that renderer is ready.
                callRendererCreatedDelegateFunction = false;

                if(this.rendererCreatedDelegateFunction != null) this.rendererCreatedDelegateFunction();
            }

            // Doesn't update the animation when paused 
            if (Avatar.paused)
            {
                // Paused avatars still size their movement list and fire the loaded callback; only
                // animation, timed expressions and movement decay stop.
                base.Update(gameTime);
                return;
            }

            // Changes which animation to play if any are on
            if (animationIndex != -1)
            {
                // If it's doing the intro or outro transitions, apply those - otherwise updates the animation frame
                if (animationStartAndFinishCounter != animationStartAndFinishFrames)
                {
                    // The counter runs 0 to frames while transitioning in, holds at frames while
                    // the animation plays, and runs frames+1 to 2*frames while transitioning out.
                    // With 10 transition frames the animation ends when the counter reaches 20.
                    animationStartAndFinishCounter++;

                    // If animation is finished and there's no other 'queued' animations, the animation index is removed, and the avatar goes back to its base pose
                    if (animationStartAndFinishCounter == animationStartAndFinishFrames * 2)
                    {
                        // The index must be cleared before starting the queued animation, as
                        // startAnimation only starts at once when nothing is playing; otherwise it
                        // would just queue it again.
                        animationIndex = -1;

                        // If there's a queued animation, start that
                        if (queuedAnimationIndex != -1)
                        {
                            startAnimation(queuedAnimationIndex, queuedAnimationTransitionFrames, AvatarAnimationType.PlayImmediately);
                            // Cleared after the call, which is fine because startAnimation leaves
                            // the queued fields alone when nothing is playing.
                            queuedAnimationIndex = -1;
                        }
                        else
                            resetAvatarExpression();
                    }
                }

                // The "greater than" comparison used to just be "equal to". The problem is that this means that the expected animations are ~25 frames long, which is about half a second. But if there is a huge
                // lag spike for half a second, the game can flow into the play animation the next frame after the lag spike - which if the play animation happens to be long, the animation frame will be out of
                // bounds next frame (as the index will already be at the old frame count), causing an out-of-bounds crash. The "greater than" comparison fixes this.
                else
                {
                    // Frame 0's expression is applied by startAnimation, so the frame advances
                    // before its expression is read.
                    animationFrame++;
                    if (animationFrame >= avatarAnimationMatrices[animationIndex].Length - 1)
                    {
                        animationFrame = avatarAnimationMatrices[animationIndex].Length - 1;
                        // Pushing the counter past frames starts the transition out. The frame
                        // stays on the last one, so Draw blends away from that frame's rotations.
                        animationStartAndFinishCounter++;
                    }

                    // Otherwise updates to test for a new animation avatar expression
                    else if (avatarAnimationExpressions[animationIndex][animationFrame].HasValue)
                    {
                        avatarExpression = avatarAnimationExpressions[animationIndex][animationFrame].Value;
                    }
                }
            }

            // If the avatar is showing an expression without an animation, update the expression frames
            else if (avatarExpressionFrames > 0)
            {
                // setAvatarExpression with 0 frames never enters this branch, so that expression
                // stays until an animation or a reset replaces it.
                avatarExpressionFrames--;
                if (avatarExpressionFrames == 0) resetAvatarExpression();
            }

            // Updates the avatar's movement - decreases the movement amount for each movement vector, if the value is not 0
            for (int i = 0; i < movementAmounts.Count; i++)
            {
                if (movementAmounts[i] != 0)
                {
                    // Each update keeps 97.5% of the amount, and the cut-off makes it exactly 0 so
                    // Draw falls back to the plain pose. From 1.0 it takes 182 updates to drop
                    // under 0.01.
                    movementAmounts[i] *= 0.975f;
                    if (Math.Abs(movementAmounts[i]) < 0.01) movementAmounts[i] = 0;
                }
            }

            base.Update(gameTime);
        }


        // Calculates the avatar's bone matrices based on movement and animation data
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Draw(gameTime);
                return;
            }

            // Only draws during the 3D pass (as the avatar renderer draws using its own 3D world)
            if (Game1.drawPass == Game1.DrawPasses._3DPass)
            {
                // Skip this draw if scale is 0 - as scale 0 means it's not fully initialised in the set up function (scale only gets set to zero before avatar->activate is called)
                if (scale == 0)
                {

                    // If this is the first pass on scale 0, set it to 1, so it will be shown when it's needed.
                    if (!Avatar.paused && !Message.isActive()) scale = 1;
                    // A scale of 0 skips this draw, and it stays 0 (hiding the avatar) while
                    // paused or while a message is shown.
                    base.Draw(gameTime);
                    return;
                }

                // Loops through each bone, and applies the effect of the current pose, animation and movement to it
                for (int bone = 0; bone < 71; bone++)
                {
                    // Bones flagged false are never written and keep the identity set in the
                    // constructor.
                    if (bonesUsed[bone])
                    {
                        // Updates the animation - only updates the frame if the animation has been fully transitioned in.
                        if (animationIndex != -1 && avatarAnimationBoneUsed[animationIndex][bone] && animationStartAndFinishCounter == animationStartAndFinishFrames)
                        {
                            // Once fully transitioned in, the precomputed matrix replaces
                            // movements and pose for this bone.
                            boneTransforms[bone] = avatarAnimationMatrices[animationIndex][animationFrame][bone];
                        }

                        // Otherwise update the pose and movement based on the current movements
                        else
                        {
                            // Largest absolute movement or animation blend on this bone, 0 to 1;
                            // it decides how much of the pose is replaced.
                            float animationStrength = 0;

                            // Calculates rotation based on movement values
                            Vector3 vector = Vector3.Zero;
                            for (int i = 0; i < movementAmounts.Count; i++)
                            {
                                if (avatarMovementBonesUsed[i][bone] && Math.Abs(movementAmounts[i]) > 0)
                                {
                                    // Each movement vector is scaled by its signed amount and
                                    // summed, so opposite amounts turn the bone opposite ways.
                                    vector += avatarMovementVectors[i][bone] * movementAmounts[i];
                                    if (Math.Abs(movementAmounts[i]) > animationStrength) animationStrength = Math.Abs(movementAmounts[i]);
                                }
                            }

                            // Modifies rotation based on any current pose animations
                            if (animationIndex != -1 && avatarAnimationBoneUsed[animationIndex][bone])
                            {
                                // Below frames this is the blend-in strength; above it, the
                                // blend-out strength, toward the frame Update left the animation
                                // on.
                                float avatarAnimationStrength = animationStartAndFinishCounter < animationStartAndFinishFrames ?
                                    UsefulStuff.transition(0, animationStartAndFinishFrames, animationStartAndFinishCounter, true, avatarAnimationTransitionsInUseTrigonometry[animationIndex]) :
                                    UsefulStuff.transition(animationStartAndFinishFrames * 2, animationStartAndFinishFrames, animationStartAndFinishCounter, avatarAnimationTransitionsOutUseTrigonometry[animationIndex], true);
                                
                                // Linear mix: at strength 0.25, 75% of the rotation comes from
                                // movements and 25% from the animation.
                                vector = vector * (1 - avatarAnimationStrength) + avatarAnimationVectors[animationIndex][animationFrame][bone] * avatarAnimationStrength;

                                // If the avatar animation strength is greater than regular movements, the avatar animation strength counts
                                animationStrength = Math.Max(animationStrength, avatarAnimationStrength);
                            }

                            if (animationStrength == 0)
                            {
                                // With nothing moving the bone, the stored pose matrix is used
                                // directly instead of being rebuilt from its angles.
                                boneTransforms[bone] = poseIndex == -1 ? Matrix.Identity : avatarPoseMatrices[poseIndex][bone];
                            }
                            else if (poseIndex == -1)
                            {
                                // Vectors hold pitch, yaw and roll in X, Y and Z, so they are
                                // passed reordered.
                                boneTransforms[bone] = Matrix.CreateFromYawPitchRoll(vector.Y, vector.X, vector.Z);
                            }

                            // Applies pose as well
                            else
                            {
                                // The pose fades as movement grows. At strength 0.4 the pose
                                // angles count 60%, and the movement angles are added at full
                                // weight.
                                animationStrength = 1 - animationStrength;
                                boneTransforms[bone] = Matrix.CreateFromYawPitchRoll(vector.Y + avatarPoseVectors[poseIndex][bone].Y * animationStrength, vector.X + avatarPoseVectors[poseIndex][bone].X * animationStrength, vector.Z + avatarPoseVectors[poseIndex][bone].Z * animationStrength);
                            }
                        }
                    }
                }

                // Sets 3D position of the avatar model (2 calculations to ignore the scale calcualtion if it doesn't need scaling)
                avatarRenderer.World = scale == 1 ? scaleMatrix * world : Matrix.CreateScale(scale) * scaleMatrix * world;

                // Once it has drawn once with full scale for each pass, it resets the scale
                if (!Avatar.paused && !Message.isActive()) scale = 1;


                // Sets projection
                avatarRenderer.Projection = avatarProjection ?? Camera.getProjection(Camera.ProjectionMode.Normal, false);

                // Draws using the current camera's world if no viewport prepared - otherwise sets viewport and 3D matrices before drawing
                if (avatarViewport == null)
                {
                    // Sets the drawing to each screen when in split-screen mode
                    for (int camera = this.camera == -1 ? 0 : this.camera; camera < (this.camera == -1 ? Camera.activeCameras : this.camera + 1); camera++)
                    {
                        // Sets viewport and view
                        game.GraphicsDevice.Viewport = Camera.getViewport(camera);
                        // In mirror mode the camera view is followed by an X scale of -1.
                        if (GameModelManager.mirrorMode) avatarRenderer.View = Game1.cameras[camera].view * avatarMirrorView;
                        else avatarRenderer.View = Game1.cameras[camera].view;

                        // Draws avatar
                        avatarRenderer.Draw(boneTransforms, avatarExpression);
                    }
                }
                else
                {
                    // Sets viewport, view and projection
                    game.GraphicsDevice.Viewport = avatarViewport.Value;
                    // With a given viewport the view looks forward from the origin, so world must
                    // place the avatar in front of it.
                    avatarRenderer.View = cameraLookForward;

                    // Draws avatar
                    avatarRenderer.Draw(boneTransforms, avatarExpression);
                }
            }

            base.Draw(gameTime);
        }


        #region avatarRenderer asynchronous functions

        // Runs when the game is (changed if necessary) to generate an avatar based on the user's actual Avatar
        void gamerSignedInOrJoined(Gamer gamer)
        {
            // Completes in gotAvatarFromGamer; until then the avatar keeps its random look.
            AvatarDescription.BeginGetFromGamer(gamer, gotAvatarFromGamer, null);
        }

        void gotAvatarFromGamer(IAsyncResult result)
        {
            // Any failure or invalid description falls back to a random avatar, so there is always
            // a renderer.
            try { avatarDescription = AvatarDescription.EndGetFromGamer(result); }
            catch { generateRandomAvatar(); return; }

            if (!avatarDescription.IsValid)
            {
                generateRandomAvatar();
                return;
            }

            // A new renderer re-arms the loaded callback, so it runs again once the profile avatar
            // is ready.
            createNewAvatarRenderer();
        }

        void gamerJoinedWithoutBeingSignedIn(int controllerIndex)
        {
            // If no player is on this controller, generates a random avatar of the chosen CPU gender
            if(Input.playerControllers[controllerIndex] == -1)
            {
                // CPUCarGenders: 0 is any body type, 1 is male, anything else is female.
                if(TitleScreen.storageStructure.CPUCarGenders[controllerIndex] == 0) // Any gender (i.e. randomly generated)
                {
                    generateRandomAvatar();
                }
                else
                {
                    generateRandomAvatar(TitleScreen.storageStructure.CPUCarGenders[controllerIndex] == 1 ? AvatarBodyType.Male : AvatarBodyType.Female);
                }
            }

            // If the player controllers has a player in it, it generates a random avatar
            else
            {
                generateRandomAvatar();
            }
        }

        // Runs when the user swaps profiles when changing controllers around - need to update avatarDescription and avatarRenderer from being null to the master:apprentice one.
        void gamerSwapped(int oldIndex)
        {
            for (int i = 0; i < allAvatars.Count; i++)
            {
                if (allAvatars[i].playerIndex == oldIndex)
                {
                    // Takes the first avatar with a matching player index. Both then refer to the
                    // same renderer, and the loaded callback is not re-armed.
                    avatarDescription = allAvatars[i].avatarDescription;
                    avatarRenderer = allAvatars[i].avatarRenderer;
                    return;
                }
            }
        }

        public void generateRandomAvatar()
        {
            avatarDescription = AvatarDescription.CreateRandom();
            createNewAvatarRenderer();
        }

        public void generateRandomAvatar(AvatarBodyType avatarBodyType)
        {
            avatarDescription = AvatarDescription.CreateRandom(avatarBodyType);
            createNewAvatarRenderer();
        }

        #endregion

        // Resets the avatar's expression
        public void resetAvatarExpression()
        {
            avatarExpression.LeftEye = AvatarEye.Neutral;
            avatarExpression.LeftEyebrow = AvatarEyebrow.Neutral;
            avatarExpression.Mouth = AvatarMouth.Neutral;
            avatarExpression.RightEye = AvatarEye.Neutral;
            avatarExpression.RightEyebrow = AvatarEyebrow.Neutral;
        }

        #region initialising avatar animations

        // Animation data
        public static int addAvatarAnimation(int frames, int basePose, bool transitionInUsesTrigonometry, bool transitionOutUsesTrigonometry)
        {
            if (frames < 1)
            {
                throw new Exception("BS: Must have at least one frame in the animation");
            }

            // Every per-animation list gets one entry here, so the returned index is valid across
            // all of them.
            avatarAnimationBasePoses.Add(basePose);
            avatarAnimationTransitionsInUseTrigonometry.Add(transitionInUsesTrigonometry);
            avatarAnimationTransitionsOutUseTrigonometry.Add(transitionOutUsesTrigonometry);

            // Per frame, one matrix and one rotation vector for each of the 71 bones, starting at
            // identity and zero.
            List<Matrix>[] matrices = new List<Matrix>[frames];
            List<Vector3>[] vectors = new List<Vector3>[frames];
            AvatarExpression?[] expressions = new AvatarExpression?[frames];
            bool[] used = new bool[71];

            for (int frame = 0; frame < frames; frame++)
            {
                matrices[frame] = new List<Matrix>();
                vectors[frame] = new List<Vector3>();
                for (int bone = 0; bone < 71; bone++)
                {
                    matrices[frame].Add(Matrix.Identity);
                    vectors[frame].Add(Vector3.Zero);
                }

                expressions[frame] = null;
            }

            for (int bone = 0; bone < 71; bone++) used[bone] = false;

            avatarAnimationMatrices.Add(matrices);
            avatarAnimationVectors.Add(vectors);
            avatarAnimationBoneUsed.Add(used);
            avatarAnimationExpressions.Add(expressions);

            return avatarAnimationMatrices.Count - 1;
        }

        /// <summary>
        /// The basePose must already be registered with addAvatarPose, as descendants of the bone
        /// copy its values.
        /// </summary>
        public static void addAvatarAnimationInitialBoneMovement(int avatarAnimation, int bone, float pitch, float yaw, float roll)
        {
            for (int frame = 0; frame < avatarAnimationMatrices[avatarAnimation].Length; frame++)
            {
                // The same rotation goes on every frame; addAvatarAnimationBoneMovement changes it
                // from a chosen frame on.
                avatarAnimationMatrices[avatarAnimation][frame][bone] = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
                avatarAnimationVectors[avatarAnimation][frame][bone] = new Vector3(pitch, yaw, roll);
            }
            avatarAnimationBoneUsed[avatarAnimation][bone] = true;

            // Initialises all the avatars that use this bone as a parent, as they need initial movements as well
            for (int i = 0; i < 71; i++)
            {
                // Walks each bone's ancestor chain up to the root (parent -1) to find bones below
                // the given one.
                int parent = avatarParentBones[i];

                while (parent != -1)
                {
                    // Whichever way round the loops are, this will never crash because the parent must have been added by this point
                    if (parent == bone)
                    {
                        // A descendant that already has its own values keeps them. Others get the
                        // base pose and are marked as animated, so Draw takes them from the
                        // animation along with their parent.
                        if (avatarAnimationBoneUsed[avatarAnimation][i]) break;
                        for (int frame = 0; frame < avatarAnimationMatrices[avatarAnimation].Length; frame++)
                        {
                            avatarAnimationMatrices[avatarAnimation][frame][i] = avatarPoseMatrices[avatarAnimationBasePoses[avatarAnimation]][i];
                            avatarAnimationVectors[avatarAnimation][frame][i] = avatarPoseVectors[avatarAnimationBasePoses[avatarAnimation]][i];
                        }
                        avatarAnimationBoneUsed[avatarAnimation][i] = true;
                        break;
                    }
                    parent = avatarParentBones[parent];
                }
            }
        }

        // Set up movements for the pose animations - takes into account start and end parameters, trigonometry or not, and what the last animation's bone rotation was as a starting point
        public static void addAvatarAnimationBoneMovement(int avatarAnimation, int bone, float pitch, float yaw, float roll, int startFrame, int endFrame, bool useTrigonometryAtStart, bool useTrigonometryAtEnd)
        {
            // Frame 0 is never changed here, keeping the initial rotation as the starting point.
            if (startFrame < 1) throw new Exception("BS: Avatar animation bone movement cannot start earlier than frame 1.");
            if (endFrame > avatarAnimationMatrices[avatarAnimation].Length) throw new Exception("BS: Avatar animation goes beyond end of frames.");
            if (!avatarAnimationBoneUsed[avatarAnimation][bone]) throw new Exception("BS: Cannot add an animation to a bone that wasn't given an initial animation.");

            // Runs to the last frame, not just endFrame, and each frame starts from the value
            // already stored for it. Calls for the same bone therefore build on each other in the
            // order they are made.
            for (int frame = startFrame; frame < avatarAnimationVectors[avatarAnimation].Length; frame++)
            {
                avatarAnimationVectors[avatarAnimation][frame][bone] = UsefulStuff.positionTransition(startFrame, endFrame, frame, useTrigonometryAtStart, useTrigonometryAtEnd, avatarAnimationVectors[avatarAnimation][frame][bone].X, avatarAnimationVectors[avatarAnimation][frame][bone].Y, avatarAnimationVectors[avatarAnimation][frame][bone].Z, pitch, yaw, roll);
                // Rebuilds the matrix with Y as yaw, X as pitch and Z as roll.
                avatarAnimationMatrices[avatarAnimation][frame][bone] = Matrix.CreateFromYawPitchRoll(avatarAnimationVectors[avatarAnimation][frame][bone].Y, avatarAnimationVectors[avatarAnimation][frame][bone].X, avatarAnimationVectors[avatarAnimation][frame][bone].Z);
            }
        }

        // Avatar expressions for the animation
        public static void addAvatarAnimationExpressions(int avatarAnimation, int frame, AvatarEye leftEye, AvatarEyebrow leftEyebrow, AvatarEye rightEye, AvatarEyebrow rightEyebrow, AvatarMouth mouth)
        {
            AvatarExpression expression = new AvatarExpression();
            expression.LeftEye = leftEye;
            expression.LeftEyebrow = leftEyebrow;
            expression.Mouth = mouth;
            expression.RightEye = rightEye;
            expression.RightEyebrow = rightEyebrow;

            // The frame is not range-checked here, so an index past the animation's frame count
            // throws from the array.
            avatarAnimationExpressions[avatarAnimation][frame] = expression;
        }

        #endregion

        #region initialising avatar poses

        // Pose data
        public static int addAvatarPose()
        {
            Matrix[] matrices = new Matrix[71];
            Vector3[] vectors = new Vector3[71];

            for (int bone = 0; bone < 71; bone++)
            {
                matrices[bone] = Matrix.Identity;
                vectors[bone] = Vector3.Zero;
            }

            avatarPoseMatrices.Add(matrices);
            avatarPoseVectors.Add(vectors);

            return avatarPoseMatrices.Count - 1;
        }

        public static void addAvatarPoseBone(int avatarPoseIndex, int bone, float pitch, float yaw, float roll)
        {
            // Matrix and angles are kept side by side: Draw uses the matrix alone, and the angles
            // when blending with movement.
            avatarPoseMatrices[avatarPoseIndex][bone] = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
            avatarPoseVectors[avatarPoseIndex][bone] = new Vector3(pitch, yaw, roll);
        }

        // Required by the databar wind lines
        public Matrix getBoneWorldRelativeToRoot(int bone, int pose = -1)
        {
            // Multiplies each bone's local transform onto the result, from the bone up to the
            // root.
            Matrix final = Matrix.Identity;

            // The pose argument and current transforms only count while the avatar has a pose set;
            // otherwise the bind pose alone is used.
            while (bone != -1)
            {
                // Doesn't use pose if it doesn't have one - otherwise need to calculate exact frame number for animation
                if (poseIndex == -1) final *= avatarRenderer.BindPose[bone];
                else final *= (pose != -1 ? avatarPoseMatrices[pose][bone] : boneTransforms[bone]) * avatarRenderer.BindPose[bone];

                bone = avatarParentBones[bone];
            }

            // Only the translation is scaled, by the permanent model scale; the per-draw scale is
            // not applied.
            final.Translation *= avatarScaleAmount;
            return final;
        }

        // Checks if the avatarRenderer has loaded fully
        public bool avatarHasLoaded()
        {
            return avatarRenderer.State == AvatarRendererState.Ready;
        }


        // Takes movements and makes them available for final calculation
        public static int addAvatarMovement()
        {
            // Once any avatar has sized its movement list, new indices would lie past that list,
            // so registering is refused.
            if (Avatar.staticInitialisedMovementAmountsList)
            {
                throw new Exception("BS: Avatar movements can only be set up when the game is loading.");
            }

            bool[] used = new bool[71];
            Vector3[] vectors = new Vector3[71];

            for (int bone = 0; bone < 71; bone++)
            {
                used[bone] = false;
                vectors[bone] = Vector3.Zero;
            }

            Avatar.avatarMovementBonesUsed.Add(used);
            Avatar.avatarMovementVectors.Add(vectors);

            return Avatar.avatarMovementVectors.Count - 1;
        }

        public static void addAvatarMovementBone(int avatarMovementIndex, int bone, float pitch, float yaw, float roll)
        {
            // Only flagged bones react to this movement; Draw multiplies the vector by the amount
            // given to setMovement.
            avatarMovementBonesUsed[avatarMovementIndex][bone] = true;
            avatarMovementVectors[avatarMovementIndex][bone] = new Vector3(pitch, yaw, roll);
        }

        #endregion

        // Stores current pose
        public void setPose(int poseIndex)
        {
            this.poseIndex = poseIndex;
        }

        // Handles movements
        public void setMovement(int movementIndex, float movementAmount)
        {
            // Calls before the first Update after loading are dropped, as the list is still empty.
            if (initialisedMovementAmountsList)
            {
                // Clamping to -1..1 keeps movement strength within the 0..1 range used to fade the
                // pose.
                movementAmounts[movementIndex] = MathHelper.Clamp(movementAmount, -1, 1);
            }
        }

        #region handles animation information

        /// <summary>
        /// PlayIfNothingElsePlaying drops the request while something plays. QueueUp replaces any
        /// earlier queued animation. PlayImmediately queues it and forces the current one into its
        /// transition out.
        /// </summary>
        public void startAnimation(int animationIndex, int transitionFrames, AvatarAnimationType avatarAnimationType)
        {
            // Throws an error upon setting an animation that plays at the same time as a transition (when it accesses the counter every update, it can't cope and will crash un-helpfully, use that +1 trick)
            if (transitionFrames < 2) throw new Exception("BS: Transition frames must be at least 2");

            // If nothing else is playing, it plays it regardless
            if (this.animationIndex == -1)
            {
                // With nothing playing the type does not matter, and the animation starts at its
                // transition in.
                this.animationIndex = animationIndex;
                animationStartAndFinishFrames = transitionFrames;
                animationStartAndFinishCounter = 0;
                animationFrame = 0;
                // Cancels any pending timed expression, so its countdown cannot later reset the
                // animation's face.
                avatarExpressionFrames = 0;

                // Sets avatar expression to animation facial expression if it has one, otherwise reset
                if (avatarAnimationExpressions[animationIndex][0].HasValue)
                    avatarExpression = avatarAnimationExpressions[animationIndex][0].Value;
                else
                    resetAvatarExpression();
            }

            // Otherwise acts according to enum
            else
            {
                if (avatarAnimationType != AvatarAnimationType.PlayIfNothingElsePlaying)
                {
                    queuedAnimationIndex = animationIndex;
                    queuedAnimationTransitionFrames = transitionFrames;

                    // The counter is then made to end between frames+1 and 2*frames-1. The current
                    // animation is therefore always transitioning out and hands over on a later
                    // update; with 10 frames, a fully playing counter of 10 becomes 11. With fewer
                    // than 2 transition frames that range would be empty, which is what the check
                    // at the top prevents.
                    if (avatarAnimationType == AvatarAnimationType.PlayImmediately)
                    {
                        if (animationStartAndFinishCounter < animationStartAndFinishFrames)
                        {
                            // Mirrors the counter into the transition-out half, so the
                            // out-transition has as far left to go as the in-transition had
                            // covered. With 10 transition frames, a counter of 3 becomes 17, which
                            // leaves 3 updates until the queued animation starts.
                            animationStartAndFinishCounter = animationStartAndFinishFrames * 2 - animationStartAndFinishCounter;
                        }

                        // If there's many frames, it shortens them to accomodate for the  number of frames
                        if (animationStartAndFinishFrames > 20)
                        {
                            // Scales both values by the same ratio, so the out-transition is
                            // capped at 20 frames and keeps its progress. With 40 frames and a
                            // counter of 50, division is 2, giving 20 frames and a counter of 25.
                            float division = animationStartAndFinishFrames / 20.0f;
                            animationStartAndFinishFrames = (int)(animationStartAndFinishFrames / division);
                            animationStartAndFinishCounter = (int)(animationStartAndFinishCounter / division);
                        }

                        // Finally makes sure it can't interrupt a transition, but goes straight to the queued animation (I did have a huge whole defence of it being like bang, but sometimes on a lag spike
                        // it could do it essentially one frame or two after the transition out began).
                        animationStartAndFinishCounter = Math.Min(Math.Max(animationStartAndFinishCounter, animationStartAndFinishFrames + 1), animationStartAndFinishFrames * 2 - 1);
                    }
                }
            }
        }

        // Sets avatar expression, if one is available to be set (i.e. is not in the middle of an animated event)
        public void setAvatarExpression(AvatarEye leftEye, AvatarEyebrow leftEyebrow, AvatarEye rightEye, AvatarEyebrow rightEyebrow, AvatarMouth mouth, int frames)
        {
            // Ignored while an animation or its transitions are running.
            if (animationIndex == -1)
            {
                avatarExpression.LeftEye = leftEye;
                avatarExpression.LeftEyebrow = leftEyebrow;
                avatarExpression.Mouth = mouth;
                avatarExpression.RightEye = rightEye;
                avatarExpression.RightEyebrow = rightEyebrow;
                avatarExpressionFrames = frames;
            }
        }

        #endregion

        public void activate(Viewport? avatarViewport = null, Matrix? avatarProjection = null, int camera = -1)
        {
            Enabled = true;
            Visible = true;

            // Clears pose, movement, animation and queue state from earlier use. The per-draw
            // scale is left alone, so a 0 set before this call hides the first draw.
            poseIndex = -1;
            for (int i = 0; i < movementAmounts.Count; i++) movementAmounts[i] = 0;
            animationIndex = -1;
            queuedAnimationIndex = -1;
            resetAvatarExpression();
            avatarExpressionFrames = 0;

            // A null viewport draws through the split-screen cameras, and camera -1 draws to every
            // active camera.
            this.avatarViewport = avatarViewport;
            this.avatarProjection = avatarProjection;
            this.camera = camera;
        }

        public void deactivate()
        {
            Enabled = false;
            Visible = false;
        }

        public static void pause()
        {
            // Static, so it pauses every avatar at once.
            Avatar.paused = true;
        }

        public static void unpause()
        {
            Avatar.paused = false;
        }

        #region misc

        public bool isActive()
        {
            return Enabled;
        }

        public int currentAnimation()
        {
            return animationIndex;
        }

        public int currentAnimationFrame()
        {
            return animationFrame;
        }

        public static int totalAnimationFrames(int animationIndex)
        {
            return avatarAnimationMatrices[animationIndex].Length;
        }

        public void createNewAvatarRenderer()
        {
            // Each new renderer re-arms the loaded callback, which Update calls once the renderer
            // is Ready.
            avatarRenderer = new AvatarRenderer(avatarDescription, true);
            callRendererCreatedDelegateFunction = true;
        }

        #endregion


        // Initialises each bone's parent bone - built in to the renderer class
        static Avatar()
        {
            // A throwaway renderer supplies the bone hierarchy shared by all avatars. A root's
            // parent is -1, which ends the parent walks.
            AvatarRenderer avatarRenderer = new AvatarRenderer(AvatarDescription.CreateRandom());
            for (int i = 0; i < 71; i++) avatarParentBones[i] = avatarRenderer.ParentBones[i];
            avatarRenderer.Dispose();
        }

        // Used in boneTransform changes - whether to update them or not, apply animation or pose
        static bool[] bonesUsed =
        {
            true,
            true,
            true,
            true,
            false,
            true,
            true,
            false,
            true,
            false,
            false,
            true,
            true,
            false,
            true,
            true,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            true,
            false,
            true,
            false,
            false,
            true,
            false,
            false,
            false,
            false,
            true,
            false,
            false,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
            true,
        };

        static Matrix avatarMirrorView = Matrix.CreateScale(-1, 1, 1);
    }
}
