/*
 * Runs the end-of-tournament podium scene: the constructor loads the podium, sky, trophy models
 * and music, builds one shared pose and the avatar animations, groups them into four animation
 * sets, then leaves the component switched off. activate() switches it on and sets up the scene.
 * For a Grand Prix it places the top three finishers' avatars; otherwise it places car 0's avatar.
 * It also fills a shuffled 50-entry animation playlist for each set in use. Each Update then
 * queues the next playlist entry on any idle avatar and reattaches each trophy to its avatar's
 * bone 33. Draw scrolls the result text upward during the 2D pass. All state is static and shared
 * between these methods, so the constructor must run before activate(), and activate() must run
 * before the component is updated or drawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// As a DrawableGameComponent, its Update and Draw only run while Enabled and Visible are true.
    /// The constructor clears both flags, activate() sets them, and the end of the fade-out in
    /// Update clears them again.
    /// </summary>
    public class Podium : DrawableGameComponent
    {
        #region Variables

        /// <summary>
        /// Singleton set by the constructor; activate() is static and reaches the component's
        /// Enabled and Visible flags through this field, so it needs the constructor to have run.
        /// </summary>
        public static Podium podium;

        /// <summary>
        /// World translations indexed by podium place, 0 being the winner. Place 0 stands at x 0
        /// and the highest y (0.2532), place 1 at x -0.17 and y 0.189, and place 2 at x +0.17 and y
        /// 0.126. activate() assigns these to the avatars, and positionTrophies multiplies the same
        /// matrix into each trophy's world.
        /// </summary>
        readonly static Matrix[] avatarPositions = new Matrix[] { Matrix.CreateTranslation(0f, 0.2532f, 3.26632f)
                                                    , Matrix.CreateTranslation(-0.17005372f, 0.18943392f, 3.26632f) 
                                                    , Matrix.CreateTranslation(0.17005372f, 0.12566105f, 3.26632f) };
        /// <summary>
        /// Position given to a trophy whose avatar has not loaded yet, so it is not drawn at a bone
        /// position that cannot be read.
        /// </summary>
        static readonly Vector3 offScreen = new Vector3(-9999f);
        /// <summary>
        /// Applied in the space of bone 33 before the bone transform: XNA multiplies row vectors,
        /// so the trophy is first translated and then rotated 1.32 radians about X.
        /// </summary>
        static readonly Matrix grandPrixTrophyOffset = Matrix.CreateTranslation(0.02f, 0, 0.0125f) * Matrix.CreateRotationX(1.32f);
        /// <summary>
        /// Added to the bone-36-minus-bone-33 vector in positionTrophies to give the target the
        /// trophy moves to during ThrowTrophyBetweenHands.
        /// </summary>
        static readonly Vector3 grandPrixTrophyOtherHandOffset = new Vector3(0.025f, -0.005f, -0.005f);
        /// <summary>
        /// Time-trial version of grandPrixTrophyOffset, with its own translation and a 1.5 radian X
        /// rotation.
        /// </summary>
        static readonly Matrix timeTrialTrophyOffset = Matrix.CreateTranslation(0.05f, 0, 0.028f) * Matrix.CreateRotationX(1.5f);
        /// <summary>
        /// Indexed by finishing place 0–7; the eight entries match the eight-car loop in Draw.
        /// </summary>
        readonly static string[] positionText = new string[] {"Winner", "Runner-up", "Third Place", "Fourth Place", "Fifth Place", "Sixth Place", "Seventh Place", "Eighth Place" };
        /// <summary>
        /// Indexed by Tournament.CC, so CC must stay within 0–2.
        /// </summary>
        static readonly string[] CCStrings = new string[] { "50cc", "100cc", "150cc" };
        /// <summary>
        /// Indexed by a player's race-win count, read from column 0 of
        /// Tournament.tournamentFinishingPositions; the 13 entries cover counts 0 to 12.
        /// </summary>
        readonly static string[] raceWinsText = new string[] {"0 Race Wins", "1 Race Win", "2 Race Wins", "3 Race Wins", "4 Race Wins", "5 Race Wins", "6 Race Wins", "7 Race Wins", "8 Race Wins", "9 Race Wins", 
                                                    "10 Race Wins", "11 Race Wins", "12 Race Wins"};
        #region Models

        /// <summary>
        /// Passed as the horizontal-position argument of every Text.drawText call in Draw.
        /// </summary>
        const int textCentre = -1000289;
        /// <summary>
        /// Handles returned by GameModelManager.addModel; activate() and positionTrophies use them
        /// to switch models on and to set their world matrices.
        /// </summary>
        static int podiumModel;
        static int podiumSkyModel;
        static int podiumTransparentModel;
        /// <summary>
        /// One trophy model per podium place, loaded from GPTrophy0 to GPTrophy2, so GPTrophies[i]
        /// belongs to the avatar at avatarPositions[i].
        /// </summary>
        static int[] GPTrophies = new int[3];
        static int TTTrophy;

        #endregion
        #region Avatars

        /// <summary>
        /// For each podium place, the index into Race.cars of the car standing there. activate()
        /// fills it, and animateAvatars and positionTrophies read it. In a time trial only slot 0
        /// is set, and it is set to car 0.
        /// </summary>
        static int[] podiumCarIndex = new int[3];
        /// <summary>
        /// Pose handle that every podium animation below is created on, and that activate() applies
        /// to each podium avatar.
        /// </summary>
        static int avatarPodiumPose;
        static int avatarFingerInAir;
        static int avatarPointAtTrophy;
        static int avatarThrowTrophyInAir;
        static int avatarShowTrophyThumbsUp;
        static int avatarBothArmsUpInAir;
        static int avatarThrowTrophyBetweenHands;
        static int avatarLookToTopStepFromSecondStep;
        static int avatarLookToTopStepFromThirdStep;
        static int avatarShowTrophyThumbsUpTT;
        static int avatarPointAtTrophyTT;
        /// <summary>
        /// Four animation sets: 0, 1 and 2 are used for Grand Prix places 1st, 2nd and 3rd, and 3
        /// for the time-trial winner. activate() shuffles each set in place, so the order carries
        /// over from one activation to the next.
        /// </summary>
        static int[][] avatarAnimations = new int[4][];
        /// <summary>
        /// Per-set playlist of 50 animation handles, filled by activate() from repeated shuffles of
        /// avatarAnimations and consumed in order by animateAvatars.
        /// </summary>
        static int[,] avatarAnimationList = new int[4,50];
        /// <summary>
        /// Per-set playlist cursor. activate() sets it to -1 so that the first increment in
        /// animateAvatars lands on entry 0; after that it wraps modulo 50.
        /// </summary>
        static int[] nextAnimation = new int[4];
        /// <summary>
        /// Formatted total time of car 0, computed once in activate() for time trials only and
        /// drawn every frame in Draw.
        /// </summary>
        static string totalTimeTrialTimeString;

        #endregion

        /// <summary>
        /// Updates since activate(); it drives the text scroll and the fade-in, and shortens the
        /// fade-out when a button is pressed early.
        /// </summary>
        static int counter = 0;
        /// <summary>
        /// -1 means no fade-out has started. Once a button press starts it, Update counts it up,
        /// and when it reaches 30 the scene closes.
        /// </summary>
        static int fadeOutCounter = 0;
        static Song podiumMusic;

        #endregion
        #region Initialisation

        /// <summary>
        /// Loads every asset and builds all animations once, updating Game1.loadProgress between
        /// steps so the loading display advances from about 0.91 to 1.
        /// </summary>
        public Podium(Game game)
            : base(game)
        {
            // Set before anything else so that the static activate() can later reach this
            // instance.
            Podium.podium = this;
            // The three scene models are registered with different light and shadow settings: the
            // podium casts and receives shadows, the sky has lights and shadows off, and the
            // transparent model is drawn after shadows.
            Podium.podiumModel = GameModelManager.addModel(game.Content.Load<Model>("models\\podium"), GameModel.Lights.Three, GameModel.ShadowMode.CastDrawAndRender);
            Podium.podiumSkyModel = GameModelManager.addModel(game.Content.Load<Model>("models\\podiumsky"), GameModel.Lights.Off, GameModel.ShadowMode.Off);
            Podium.podiumTransparentModel = GameModelManager.addModel(game.Content.Load<Model>("models\\podiumtransparent"), GameModel.Lights.Off, GameModel.ShadowMode.AfterShadows);

            // The fractions written between loads only report progress; they change nothing in
            // this class.
            Game1.loadProgress = 0.9135f;

            Podium.podiumMusic = game.Content.Load<Song>("audio\\podium");

            Game1.loadProgress = 0.9148f;

            Podium.TTTrophy = GameModelManager.addModel(game.Content.Load<Model>("models\\TTTrophy"), GameModel.Lights.Three, GameModel.ShadowMode.CastDrawAndRender);

            Game1.loadProgress = 0.9337f;

            // The byte counter i is appended to the asset name, giving GPTrophy0, GPTrophy1 and
            // GPTrophy2.
            for (byte i = 0; i < 3; i++)
                Podium.GPTrophies[i] = GameModelManager.addModel(game.Content.Load<Model>("models\\GPTrophy" + i), GameModel.Lights.Three, GameModel.ShadowMode.CastDrawAndRender);

            Game1.loadProgress = 0.9478f;

            #region PodiumPose, FingerInAir, PointAtTrophy & ThrowTrophyInAir

            // The pose is built bone by bone: each addAvatarPoseBone call gives a bone index
            // followed by three rotation values. Bone 0 gets π as its middle value.
            Podium.avatarPodiumPose = Avatar.addAvatarPose();
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 0, 0, (float)Math.PI, 0);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 20, -0.45f, 0, -0.8999994f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 22, 0, 0, 1.324999f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 25, 0, -1.299999f, -0.09999999f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 28, 0, 0, 0.1f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 33, -0.4000001f, 0, 0);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 37, 0, 0, -0.4500001f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 38, 0, 0, -0.4500001f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 39, 0, 0, -0.575f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 40, 0, 0, -0.55f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 43, 0.325f, -0.325f, -0.125f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 44, 0, 0, 0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 45, 0, 0, 0.2f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 46, 0, 0, 0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 47, 0, 0, 0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 51, 0, 0, -0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 52, 0, 0, -0.3500001f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 53, 0, 0, -0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 54, 0, 0, -0.225f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 61, 0, 0, -0.25f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 62, 0, 0, -0.4000001f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 63, 0, 0, -0.4500001f);
            Avatar.addAvatarPoseBone(Podium.avatarPodiumPose, 64, 0, 0, -0.5000001f);
            // The first argument (120) equals the last end frame used by this animation's bone
            // movements; the same holds for the 60, 90 and 140 given to the later animations.
            Podium.avatarFingerInAir = Avatar.addAvatarAnimation(120, Podium.avatarPodiumPose, false, false);
            // Expressions are keyed by frame: frame 0 sets a happy mouth and frame 1 switches it
            // to laughing.
            Avatar.addAvatarAnimationExpressions(Podium.avatarFingerInAir, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Happy);
            Avatar.addAvatarAnimationExpressions(Podium.avatarFingerInAir, 1, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
            // Initial bone movements set the starting rotation of each bone for this animation;
            // the bone movements after them give target values over a frame window.
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 14, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 20, -0.9249996f, 0, -0.04999965f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 22, 0, 0.2f, -1.05f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 25, 0, -0.6499996f, 0.25f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 28, -0.7499998f, 0, 0f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 36, -0.4f, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 44, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 45, 0, 0, 1.974999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 46, 0, 0, 1.949999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 47, 0, 0, 1.999999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 57, 0, 0, 1.174999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 58, 0, 0, 1.199999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 59, 0, 0, 0.9499996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 60, 1.449999f, -0.2750001f, 0.04999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 67, 0, 0, 1.474999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 68, 0, 0, 1.424999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 69, 0, 0, 1.349999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarFingerInAir, 70, -1.862645e-08f, -0.15f, 0.575f);
            // Movements are split into two windows, frames 1–60 and 60–120. The first moves bones
            // 14, 22 and 25; the second moves bone 14 the other way and also moves bone 20.
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 14, 0, -0.4250001f, 0, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 22, 0.225f, 0.55f, -1.05f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 25, 0.09999999f, -0.4999997f, -0.3000001f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 14, 0, 0.4f, 0, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 20, -0.6999998f, 0, -0.04999965f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 22, -0.07500002f, -0.2f, -0.8750001f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarFingerInAir, 25, 0.09999999f, -0.8249995f, -0.3000001f, 60, 120, true, true);
            Podium.avatarPointAtTrophy = Avatar.addAvatarAnimation(120, Podium.avatarPodiumPose, false, false);
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophy, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Happy);
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophy, 1, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
            // A third expression key at frame 90 returns the mouth to happy for the last part of
            // the 120 frames.
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophy, 90, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Happy);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 14, 0.125f, 0.25f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 20, -1.274999f, 0, -0.6249996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 22, -0.6249999f, 0.6f, 1.024999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 25, 0.04999998f, -0.07499965f, -0.7749998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 28, -0.575f, 0.9499997f, 0.125f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 33, 0.2f, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 36, 0.05f, 0.3750001f, 0.4750001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 45, 0, 0, 1.374999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 46, 0, 0, 1.449999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 47, 0, 0, 1.374999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 57, 0, 0, 0.9749996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 58, 0, 0, 0.7249998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 59, 0, 0, 0.9749996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 67, 0, 0, 0.7999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 68, 0, 0, 0.9499996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophy, 69, 0, 0, 0.8749997f);
            // Bone 14's movements in this animation pass false for both flags, while the arm bones
            // pass true.
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 14, 3.72529e-09f, -0.275f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 22, -0.7249998f, 0.675f, 1.024999f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 25, -0.07500003f, -0.1749997f, -0.7749998f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 36, -0.3f, 0.4750001f, 0.5000001f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 14, 3.72529e-09f, 0.4f, 0, 60, 120, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 22, -0.2749999f, 0.675f, 1.024999f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 25, -3.352761e-08f, -0.1749997f, -0.425f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 28, -0.15f, 0.9499997f, 0.125f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 36, -0.2f, 0.2500001f, 0.7499999f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 44, 0, 0, 1.1f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 56, 0, 0, 0.3750001f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophy, 66, 0, 0, 0.3f, 60, 120, true, true);
            // Sixty frames long, with no expression keys. positionTrophies recognises this handle
            // and lifts and spins the trophy over frames 0–59.
            Podium.avatarThrowTrophyInAir = Avatar.addAvatarAnimation(60, Podium.avatarPodiumPose, false, false);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 14, -0.7499998f, 0.6749999f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 19, -0.15f, -0.125f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 20, 0.125f, -0.575f, 1.025f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 25, -0.8249998f, 0.1250003f, -0.09999999f);
            // Bones 37 to 64, which the podium pose bends, are all reset to zero at the start of
            // this animation.
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 37, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 38, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 39, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 40, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 43, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 51, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 52, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 53, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 54, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 61, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 62, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 63, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyInAir, 64, 0, 0, 0);
            // Bone 19 moves away over frames 1–30 and returns to its initial value (-0.15, -0.125,
            // 0) over frames 30–60, so the animation ends where it began.
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyInAir, 19, -0.375f, -0.125f, 0, 1, 30, false, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyInAir, 19, -0.15f, -0.125f, 0, 30, 60, true, false);

            #endregion

            Game1.loadProgress = 0.963f;

            #region ShowTrophyThumbsUp

            // Unlike the 120-frame animations above, this one and the next two are created with
            // both flags true.
            Podium.avatarShowTrophyThumbsUp = Avatar.addAvatarAnimation(90, Podium.avatarPodiumPose, true, true);
            Avatar.addAvatarAnimationExpressions(Podium.avatarShowTrophyThumbsUp, 0, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarMouth.Happy);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 14, 0, -0.4f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 20, -0.5749999f, -0.5000001f, -1.224999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 22, -0.7499999f, 0, 0.9999993f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 25, 0.3249999f, 0.075f, -0.15f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 28, -0.15f, 0.9499996f, 0.09999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 33, -0.2250001f, -0.8249997f, 0.45f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 36, -0.325f, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 44, 0, 0, 1.449999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 45, 0, 0, 1.599999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 46, 0, 0, 1.599999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 47, 0, 0, 1.524999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 50, -0.275f, 0.175f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 56, 0, 0, 1.749999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 57, 0, 0, 1.699999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 58, 0, 0, 1.649999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 59, 0, 0, 1.949999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 66, 0, 0, 0.6999999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 67, 0, 0, 0.6499999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 68, 0, 0, 0.4750001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUp, 69, 0, 0, 0.7749998f);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUp, 14, 0, 0.4000001f, 0, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUp, 20, -0.7749997f, -0.4000001f, -1.099999f, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUp, 22, -0.8249998f, 0.175f, 1.049999f, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUp, 28, -0.15f, 0.7499998f, 0.09999998f, 1, 90, true, true);

            #endregion
            #region BothArmsUpInAir

            Podium.avatarBothArmsUpInAir = Avatar.addAvatarAnimation(120, Podium.avatarPodiumPose, true, true);
            Avatar.addAvatarAnimationExpressions(Podium.avatarBothArmsUpInAir, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 1, 0, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 20, 0, 0, 0.7749998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 22, 0, 0, -0.7000002f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 25, 0, -0.6999999f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 28, 0, 0.6999999f, 0.05f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 33, -1.874999f, 0.7499998f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarBothArmsUpInAir, 36, -1.599999f, -0.6749999f, 0f);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 1, 0, -0.3750001f, 0, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 20, -0.15f, -0.275f, 0.6749999f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 22, -0.2f, 0, -0.7500002f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 33, -1.2f, 0.6999999f, 0, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 36, -1.149999f, -0.45f, 0, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 1, 0, 0.4750001f, 0, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 20, -0.15f, -0.6499999f, 0.6749999f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 22, -0.55f, 0.05f, -0.7500002f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 33, -1.325f, 0.6999999f, 0, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarBothArmsUpInAir, 36, -1.299999f, -0.325f, 0, 60, 120, true, true);

            #endregion
            #region ThrowTrophyBetweenHands

            // At 140 frames this is the longest animation. Bone 19 moves during frames 20–40 and
            // 100–120, the same windows positionTrophies uses to carry the trophy across.
            Podium.avatarThrowTrophyBetweenHands = Avatar.addAvatarAnimation(140, Podium.avatarPodiumPose, true, true);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 19, 0.275f, 0.25f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 20, -0.45f, 0, -0.8999994f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 22, -0.4750001f, 0, 0.8749994f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 28, 0, 1.274999f, 0.1f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 36, -0.525f, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 44, 0, 0, 0.7999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 45, 0, 0, 0.8749997f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 46, 0, 0, 0.8999997f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 47, 0, 0, 0.9249997f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 50, 0.325f, 0.3f, 0.09999999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 56, 0, 0, 0.6749999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 57, 0, 0, 0.575f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 58, 0, 0, 0.6f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 59, 0, 0, 0.6f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 66, 0, 0, 0.4250001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 67, 0, 0, 0.4000001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 68, 0, 0, 0.6f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarThrowTrophyBetweenHands, 69, 0, 0, 0.6499999f);
            // The windows overlap and are not in frame order, for example 20–40 for bone 19 and
            // 10–20 for bone 20; each call stands on its own, keyed by bone and frame range.
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 19, 0.275f, -0.25f, 0, 20, 40, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 20, -0.45f, -0.2f, -0.8999994f, 10, 20, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 20, -0.45f, 0, -0.8999994f, 30, 50, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 22, -0.45f, -0.2f, 0.8999994f, 40, 50, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 22, -0.45f, 0, 0.8999994f, 60, 80, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 22, -0.45f, 0.2f, 0.8999994f, 90, 100, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 19, 0.275f, 0.25f, 0, 100, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarThrowTrophyBetweenHands, 20, -0.45f, 0.2f, -0.8999994f, 120, 140, true, true);

            #endregion
            #region LookToTopStepFromSecondStep

            // Used only in set 1, the second-place set.
            Podium.avatarLookToTopStepFromSecondStep = Avatar.addAvatarAnimation(60, Podium.avatarPodiumPose, false, false);
            Avatar.addAvatarAnimationExpressions(Podium.avatarLookToTopStepFromSecondStep, 0, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarMouth.Happy);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 1, 0, 0.175f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 5, 0, 0.175f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 14, -0.275f, 0.4500001f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 19, -0.05f, 0.125f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 20, -0.5999999f, 0.15f, -0.7999995f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 22, -1.125f, 0.525f, 1.349999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 28, -0.3500001f, 0.6499999f, -0.2f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 36, -0.2f, -0.125f, 0);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 14, -0.2f, 0.5250001f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 19, -0.05f, 0.075f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 20, -0.7499998f, 0.225f, -0.7999995f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 22, -1.2f, 0.7499998f, 1.349999f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 25, -0.125f, -1.299999f, -0.09999999f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 28, -0.6f, 0.6499999f, -0.2f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 33, -0.4500001f, 0, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromSecondStep, 36, -0.375f, -0.125f, 0, 1, 60, false, false);

            #endregion

            Game1.loadProgress = 0.9848f;

            #region LookToTopStepFromThirdStep

            // Used only in set 2, the third-place set. Its initial values for bones 1, 5 and 14
            // have the opposite sign in the middle component from the second-step version.
            Podium.avatarLookToTopStepFromThirdStep = Avatar.addAvatarAnimation(60, Podium.avatarPodiumPose, false, false);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 1, -0.125f, -0.3500001f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 5, -0.1f, -0.125f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 14, -0.15f, -0.3500001f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 19, -0.1f, -0.225f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 20, -0.7249998f, 0.225f, -0.8999994f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 22, 0, 0.8999997f, -0.5000001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 28, -0.6250001f, 0.2749999f, 0.1f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 36, -0.9499996f, 0.075f, 0);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 5, -0.125f, -0.2f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 19, -0.2f, -0.2f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 20, -0.5f, 0.525f, -0.8999994f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 22, -0.075f, 1.025f, -0.5000001f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 25, 0, -1.274999f, -0.09999999f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 28, -0.6250001f, 0.5749999f, 0.1f, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 33, -0.4000001f, 0.15f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarLookToTopStepFromThirdStep, 36, -0.9499996f, -0.125f, 0, 1, 60, false, false);

            #endregion

            #region ShowTrophyThumbsUp

            // Same as ShowTrophyThumbsUp except that bone 33's initial third value is 1.45 instead
            // of 0.45. Bone 33 is the bone the time-trial trophy is attached to.
            Podium.avatarShowTrophyThumbsUpTT = Avatar.addAvatarAnimation(90, Podium.avatarPodiumPose, true, true);
            Avatar.addAvatarAnimationExpressions(Podium.avatarShowTrophyThumbsUpTT, 0, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarEye.Neutral, AvatarEyebrow.Neutral, AvatarMouth.Happy);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 14, 0, -0.4f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 20, -0.5749999f, -0.5000001f, -1.224999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 22, -0.7499999f, 0, 0.9999993f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 25, 0.3249999f, 0.075f, -0.15f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 28, -0.15f, 0.9499996f, 0.09999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 33, -0.2250001f, -0.8249997f, 1.45f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 36, -0.325f, 0, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 44, 0, 0, 1.449999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 45, 0, 0, 1.599999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 46, 0, 0, 1.599999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 47, 0, 0, 1.524999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 50, -0.275f, 0.175f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 56, 0, 0, 1.749999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 57, 0, 0, 1.699999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 58, 0, 0, 1.649999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 59, 0, 0, 1.949999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 66, 0, 0, 0.6999999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 67, 0, 0, 0.6499999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 68, 0, 0, 0.4750001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 69, 0, 0, 0.7749998f);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 14, 0, 0.4000001f, 0, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 20, -0.7749997f, -0.4000001f, -1.099999f, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 22, -0.8249998f, 0.175f, 1.049999f, 1, 90, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarShowTrophyThumbsUpTT, 28, -0.15f, 0.7499998f, 0.09999998f, 1, 90, true, true);

            #endregion
            #region PointAtTrophy

            // Same as PointAtTrophy except that bone 33's initial third value is 0.9 instead of 0;
            // this copy goes only into the time-trial set.
            Podium.avatarPointAtTrophyTT = Avatar.addAvatarAnimation(120, Podium.avatarPodiumPose, false, false);
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophyTT, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Happy);
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophyTT, 1, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
            Avatar.addAvatarAnimationExpressions(Podium.avatarPointAtTrophyTT, 90, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Happy);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 14, 0.125f, 0.25f, 0);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 20, -1.274999f, 0, -0.6249996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 22, -0.6249999f, 0.6f, 1.024999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 25, 0.04999998f, -0.07499965f, -0.7749998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 28, -0.575f, 0.9499997f, 0.125f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 33, 0.2f, 0, 0.9f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 36, 0.05f, 0.3750001f, 0.4750001f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 45, 0, 0, 1.374999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 46, 0, 0, 1.449999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 47, 0, 0, 1.374999f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 57, 0, 0, 0.9749996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 58, 0, 0, 0.7249998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 59, 0, 0, 0.9749996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 67, 0, 0, 0.7999998f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 68, 0, 0, 0.9499996f);
            Avatar.addAvatarAnimationInitialBoneMovement(Podium.avatarPointAtTrophyTT, 69, 0, 0, 0.8749997f);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 14, 3.72529e-09f, -0.275f, 0, 1, 60, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 22, -0.7249998f, 0.675f, 1.024999f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 25, -0.07500003f, -0.1749997f, -0.7749998f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 36, -0.3f, 0.4750001f, 0.5000001f, 1, 60, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 14, 3.72529e-09f, 0.4f, 0, 60, 120, false, false);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 22, -0.2749999f, 0.675f, 1.024999f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 25, -3.352761e-08f, -0.1749997f, -0.425f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 28, -0.15f, 0.9499997f, 0.125f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 36, -0.2f, 0.2500001f, 0.7499999f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 44, 0, 0, 1.1f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 56, 0, 0, 0.3750001f, 60, 120, true, true);
            Avatar.addAvatarAnimationBoneMovement(Podium.avatarPointAtTrophyTT, 66, 0, 0, 0.3f, 60, 120, true, true);

            #endregion

            // Set 0 (winner) has five animations and is the only set containing ThrowTrophyInAir.
            // positionTrophies gives that animation special trophy motion.
            Podium.avatarAnimations[0] = new int[5];
            Podium.avatarAnimations[0][0] = Podium.avatarFingerInAir;
            Podium.avatarAnimations[0][1] = Podium.avatarPointAtTrophy;
            Podium.avatarAnimations[0][2] = Podium.avatarThrowTrophyInAir;
            Podium.avatarAnimations[0][3] = Podium.avatarShowTrophyThumbsUp;
            Podium.avatarAnimations[0][4] = Podium.avatarBothArmsUpInAir;

            // Sets 1 and 2 hold the same first three animations and differ only in their
            // look-toward-the-top-step animation.
            Podium.avatarAnimations[1] = new int[4];
            Podium.avatarAnimations[1][0] = Podium.avatarPointAtTrophy;
            Podium.avatarAnimations[1][1] = Podium.avatarShowTrophyThumbsUp;
            Podium.avatarAnimations[1][2] = Podium.avatarThrowTrophyBetweenHands;
            Podium.avatarAnimations[1][3] = Podium.avatarLookToTopStepFromSecondStep;

            Podium.avatarAnimations[2] = new int[4];
            Podium.avatarAnimations[2][0] = Podium.avatarPointAtTrophy;
            Podium.avatarAnimations[2][1] = Podium.avatarShowTrophyThumbsUp;
            Podium.avatarAnimations[2][2] = Podium.avatarThrowTrophyBetweenHands;
            Podium.avatarAnimations[2][3] = Podium.avatarLookToTopStepFromThirdStep;

            // Set 3 (time trial) shares FingerInAir and BothArmsUpInAir with set 0 and uses the TT
            // variants of the trophy animations.
            Podium.avatarAnimations[3] = new int[4];
            Podium.avatarAnimations[3][0] = Podium.avatarFingerInAir;
            Podium.avatarAnimations[3][1] = Podium.avatarPointAtTrophyTT;
            Podium.avatarAnimations[3][2] = Podium.avatarShowTrophyThumbsUpTT;
            Podium.avatarAnimations[3][3] = Podium.avatarBothArmsUpInAir;

            // Left off until activate() so that Update and Draw do nothing during racing.
            this.Enabled = false;
            this.Visible = false;

            Game1.loadProgress = 1;
        }

        #endregion
        #region Update & Draw

        /// <summary>
        /// Each frame this counts up, handles the skip button, and either closes the scene after a
        /// 30-frame fade or advances the avatars and trophies.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Podium.counter += 1;

            // Only the first press counts, because fadeOutCounter is -1 only until then. Starting
            // at max(30 - counter, 0) shortens the fade-out when pressed during the fade-in. For
            // example, pressing at counter 10 sets it to 20; the increment below makes it 21, and
            // it reaches 30 nine updates later.
            if (Podium.fadeOutCounter == -1 && (Input.stateStart() || Input.stateA()))
                Podium.fadeOutCounter = Math.Max(30 - Podium.counter, 0);

            // Runs on the same frame as the press, so a press on the very first update (counter 1)
            // gives 29 + 1 = 30 and closes the scene at once.
            if (Podium.fadeOutCounter >= 0)
            {
                Podium.fadeOutCounter++;
                // The music volume follows the same 0–30 ramp that Draw uses for the screen fade.
                UsefulStuff.fadeMediaPlayer(0, 30, Podium.fadeOutCounter);
            }

            // Closing returns early, so animateAvatars and positionTrophies are not run on the
            // last frame.
            if (Podium.fadeOutCounter == 30)
            {
                this.Enabled = false;
                this.Visible = false;

                // Deactivates the avatars of all eight cars, not only the podium ones, so
                // Race.cars must hold at least eight entries.
                for (byte i = 0; i < 8; i++)
                    Race.cars[i].avatar.deactivate();

                TitleScreen.returnToTitleScreen(false, true, false, true);

                base.Update(gameTime);
                return;
            }

            // Trophies are positioned after the animation step, so they read the frame state for
            // this same update.
            animateAvatars();
            positionTrophies();

            base.Update(gameTime);
        }

        /// <summary>
        /// Only the 2D pass draws anything. It draws the scrolling text and then the fade overlay
        /// on top, and every other pass goes straight to base.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                // The text starts at y 720 and moves up one pixel per update. The Grand Prix block
                // is 1890 pixels tall from title to last line, so at counter 2674 the last line is
                // at 720 - 2674 + 1890 = -64, and the next update wraps the block back to 720.
                int y = 720 - (Podium.counter % 2675);

                Text.drawText("Avatar Grand Prix 2", 1, Podium.textCentre, y, Color.CornflowerBlue, Color.Black);

                #region Winning players

                y += 70;

                Text.drawText("Grand Prix", 1, Podium.textCentre, y, Color.White, Color.Black); y += 35;
                Text.drawText("Tournament Result", 1, Podium.textCentre, y, Color.White, Color.Black);

                y += 70;

                // Both flags give "Reverse Mirror"; otherwise mirror is checked before reverse.
                Text.drawText(Tournament.mirror && Tournament.reverse ? "Reverse Mirror" : Tournament.mirror ? "Mirror" : Tournament.reverse ? "Reverse" : "Normal", 1, Podium.textCentre, y, Color.White, Color.Black);
                y += 35;
                Text.drawText(CCStrings[Tournament.CC], 1, Podium.textCentre, y, Color.White, Color.Black);

                // Each place block advances y by 210 (105 gap plus three 35-pixel lines), and the
                // eight places together with the 210-pixel header give the 1890 used by the wrap
                // period.
                for (byte i = 0; i < 8; i++)
                {
                    y += 105;

                    Text.drawText(positionText[i], 1, Podium.textCentre, y, Car.racePositionColours[i], Color.Black); y += 35;

                    int playerNumber = -1;

                    // Finds which car finished in place i; each place 0–7 needs exactly one car in
                    // tournamentPositions for playerNumber to be set.
                    for (byte j = 0; j < 8; j++)
                    {
                        if (Tournament.tournamentPositions[j] == i)
                        {
                            playerNumber = j;
                            break;
                        }
                    }

                    // The playerNumber < 4 test runs first, so playerControllers is only indexed
                    // for slots 0–3. A human slot with a controller shows its gamertag; any other
                    // car shows the CPU name stored for that index.
                    Text.drawText(playerNumber < 4 && Input.playerControllers[playerNumber] != -1 ? Input.getGamerTagPlayerIndex(playerNumber) : TitleScreen.storageStructure.CPUCarNames[playerNumber], 1, Podium.textCentre, y, Car.racePositionColours[i], Color.Black); y += 35;

                    // The points text comes from a lookup table indexed by the player's total
                    // points.
                    Text.drawText(Tournament.pointsStrings[Tournament.tournamentPoints[playerNumber], 3], 1, Podium.textCentre, y, Car.racePositionColours[i], Color.Black); y += 35;

                    // Column 0 of tournamentFinishingPositions is read as the number of race wins
                    // and indexes raceWinsText.
                    Text.drawText(raceWinsText[Tournament.tournamentFinishingPositions[playerNumber, 0]], 1, Podium.textCentre, y, Car.racePositionColours[i], Color.Black);
                }

                #endregion
            }
            else
            {
                // The time-trial block is 455 pixels tall, so with a period of 1240 its last line
                // also reaches -64 (720 - 1239 + 455) just before wrapping.
                int y = 720 - (Podium.counter % 1240);

                Text.drawText("Avatar Grand Prix 2", 1, Podium.textCentre, y, Color.CornflowerBlue, Color.Black);

                #region Winning players

                y += 70;

                Text.drawText("Time Trial", 1, Podium.textCentre, y, Color.White, Color.Black); y += 35;
                Text.drawText("Tournament Result", 1, Podium.textCentre, y, Color.White, Color.Black);

                y += 70;

                Text.drawText(Tournament.mirror && Tournament.reverse ? "Reverse Mirror" : Tournament.mirror ? "Mirror" : Tournament.reverse ? "Reverse" : "Normal", 1, Podium.textCentre, y, Color.White, Color.Black);
                y += 35;
                Text.drawText(CCStrings[Tournament.CC], 1, Podium.textCentre, y, Color.White, Color.Black);

                y += 105;
                Text.drawText(positionText[0], 1, Podium.textCentre, y, Car.racePositionColours[0], Color.Black); y += 35;
                // Only player index 0 is shown, matching activate(), which puts car 0 on the
                // podium in a time trial.
                Text.drawText(Input.getGamerTagPlayerIndex(0), 1, Podium.textCentre, y, Car.racePositionColours[0], Color.Black); y += 70;

                Text.drawText("Total Race Time", 1, Podium.textCentre, y, Car.racePositionColours[0], Color.Black); y += 35;
                Text.drawText(Podium.totalTimeTrialTimeString, 1, Podium.textCentre, y, Car.racePositionColours[0], Color.Black);

                #endregion
            }

            // Before a button press the fade runs on counter, which fades the scene in over 30
            // frames. After a press it runs on fadeOutCounter, with the last argument true.
            UsefulStuff.fadeScreen(0, 30, Podium.fadeOutCounter >= 0 ? Podium.fadeOutCounter : Podium.counter, Podium.fadeOutCounter >= 0);

            base.Draw(gameTime);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Starts the scene. It resets the counters, sets the camera and models, places the avatars
        /// and trophies, starts the music and builds the animation playlists. The constructor must
        /// have run first, because it sets Podium.podium and every model and animation handle used
        /// here.
        /// </summary>
        public static void activate()
        {
            Podium.podium.Enabled = true;
            Podium.podium.Visible = true;

            // fadeOutCounter must be -1 for Update to accept the skip button, and counter 0
            // restarts both the scroll and the fade-in.
            Podium.counter = 0;
            Podium.fadeOutCounter = -1;

            // One fixed camera. Both points share x -0.21, and the second lies further along -z,
            // toward the podium positions near z 3.27.
            Camera.activeCameras = 1;
            Game1.cameras[0].setView(new Vector3(-0.21f, 0.3f, 4.15f), new Vector3(-0.21f, 0.25f, 2.5f));

            // Every model is turned off before the three scene models are turned on, so nothing
            // from the race stays visible; the trophy models are turned on further down.
            GameModelManager.deactivateAllModels();
            GameModelManager.activateModel(Podium.podiumModel);
            GameModelManager.activateModel(Podium.podiumSkyModel);
            GameModelManager.activateModel(podiumTransparentModel);

            // Race leftovers are cleared and shadows turned off. mirrorMode is forced false so the
            // podium is never flipped after a mirror tournament.
            Skid.reset();
            Powerups.reset();
            GameModelManager.turnShadowsOff();
            GameModelManager.mirrorMode = false;

            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                // For each podium place i, finds the car with tournamentPositions equal to i,
                // records its index, and shows its avatar in the podium pose at
                // avatarPositions[i]. The trophy for place i is activated even if no car matched.
                for (byte i = 0; i < 3; i++)
                {
                    for (byte j = 0; j < 8; j++)
                    {
                        if (Tournament.tournamentPositions[j] == i)
                        {
                            Podium.podiumCarIndex[i] = j;

                            Race.cars[j].avatar.activate();
                            Race.cars[j].avatar.world = Podium.avatarPositions[i];
                            Race.cars[j].avatar.setPose(Podium.avatarPodiumPose);

                            break;
                        }
                    }

                    GameModelManager.activateModel(Podium.GPTrophies[i]);
                }
            }
            else
            {
                // A time trial always puts car 0 in place 0, with the single time-trial trophy.
                Podium.podiumCarIndex[0] = 0;

                Race.cars[0].avatar.activate();
                Race.cars[0].avatar.world = Podium.avatarPositions[0];
                Race.cars[0].avatar.setPose(Podium.avatarPodiumPose);

                GameModelManager.activateModel(Podium.TTTrophy);

                // Formatted once here rather than in Draw, since the total time does not change
                // while the scene runs.
                totalTimeTrialTimeString = Race.timeToString("", Tournament.tournamentTotalTimes[0], -1).ToString();
            }

            // Gives the trophies a world position, or sends them off screen if an avatar has not
            // loaded, before the first Update runs.
            Podium.positionTrophies();

            Audio.playSong(Podium.podiumMusic, true);
            // The sound-effect master volume is halved for the podium, then resetVolumes applies
            // the new levels.
            Audio.masterSoundEffectVolume = 0.5f;
            Audio.resetVolumes();

            // Builds playlists only for the sets in use: sets 0, 1 and 2 for a Grand Prix (i is
            // used as the set), and only set 3 for a time trial (one pass with the set forced to
            // 3).
            for (byte i = 0; i < (Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 3 : 1); i++)
            {
                byte index = 0;
                int animationSet = Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? i : 3;

                Podium.nextAnimation[animationSet] = -1;

                // Each round shuffles the set in place and appends all of it, and rounds repeat
                // until 50 entries are filled. Five animations fill exactly 10 rounds. Four
                // animations give 48 entries after 12 rounds, and the 13th round adds two more
                // before the break. The last entry of one round and the first of the next can be
                // the same animation.
                do
                {
                    // The shuffle is 100 random pair swaps; draws that pick the same index are
                    // skipped, so some rounds make fewer than 100 swaps.
                    for (byte j = 0; j < 100; j++)
                    {
                        int randomIndex1 = UsefulStuff.random.Next(Podium.avatarAnimations[animationSet].Length);
                        int randomIndex2 = UsefulStuff.random.Next(Podium.avatarAnimations[animationSet].Length);

                        if (randomIndex1 == randomIndex2)
                            continue;

                        int firstAnimation = Podium.avatarAnimations[animationSet][randomIndex1];
                        Podium.avatarAnimations[animationSet][randomIndex1] = Podium.avatarAnimations[animationSet][randomIndex2];
                        Podium.avatarAnimations[animationSet][randomIndex2] = firstAnimation;
                    }

                    for (byte j = 0; j < Podium.avatarAnimations[animationSet].Length; j++)
                    {
                        Podium.avatarAnimationList[animationSet, index++] = Podium.avatarAnimations[animationSet][j];
                        
                        // Stops partway through a round once the list is full, which also ends the
                        // do/while.
                        if (index == 50)
                            break;
                    }
                }
                while (index != 50);
            }
        }

        /// <summary>
        /// Recomputes each trophy's world matrix every frame from its avatar's bone 33, adding
        /// extra motion during the two throwing animations; if the avatar has not loaded, the
        /// trophy is sent off screen.
        /// </summary>
        private static void positionTrophies()
        {
            if (Tournament.tournamentType == Tournament.TournamentType.GrandPrix)
            {
                for (byte i = 0; i < 3; i++)
                {
                    // Bone transforms are only read once the avatar has loaded.
                    if (Race.cars[Podium.podiumCarIndex[i]].avatar.avatarHasLoaded())
                    {
                        Matrix offset;
                        Matrix rotation;

                        int currentAnimation = Race.cars[Podium.podiumCarIndex[i]].avatar.currentAnimation();
                        int currentFrame = Race.cars[Podium.podiumCarIndex[i]].avatar.currentAnimationFrame();

                        // ThrowTrophyInAir lifts the trophy along y using
                        // UsefulStuff.doubleTransition over frames 0–59 with 0.15 as its amount,
                        // and turns it about X with UsefulStuff.rotation over frames 0–59. The
                        // range matches the animation's 60 frames.
                        if (currentAnimation == Podium.avatarThrowTrophyInAir)
                        {
                            offset = Matrix.CreateTranslation(0, UsefulStuff.doubleTransition(0, 60 - 1,
                                Race.cars[Podium.podiumCarIndex[i]].avatar.currentAnimationFrame(), true, 0.15f), 0);
                            rotation = Matrix.CreateRotationX(UsefulStuff.rotation(0, 59, Race.cars[Podium.podiumCarIndex[i]].avatar.currentAnimationFrame(), false, false, 1));
                        }
                        else if (currentAnimation == Podium.avatarThrowTrophyBetweenHands)
                        {
                            // Vector from bone 33 to bone 36, both relative to the avatar root,
                            // plus a small fixed offset; the trophy is carried toward this point.
                            Vector3 otherHandPosition = Race.cars[Podium.podiumCarIndex[i]].avatar.getBoneWorldRelativeToRoot(36).Translation - Race.cars[Podium.podiumCarIndex[i]].avatar.getBoneWorldRelativeToRoot(33).Translation + Podium.grandPrixTrophyOtherHandOffset;

                            // Frames below 60 use the 20–40 window and later frames the reversed
                            // 100-to-120 window, matching bone 19's movements in this animation.
                            // The doubleTransition term adds a vertical arc with 0.0175 as its
                            // amount.
                            offset = Matrix.CreateTranslation(UsefulStuff.positionTransition(currentFrame < 60 ? 20 : 120,
                                                                                             currentFrame < 60 ? 40 : 100,
                                                                                             currentFrame, false, false, 0, 0, 0, otherHandPosition.X, otherHandPosition.Y, otherHandPosition.Z)
                                                            + new Vector3 (0, UsefulStuff.doubleTransition(currentFrame < 60 ? 20 : 120, 
                                                                                                           currentFrame < 60 ? 40 : 100, 
                                                                                                           currentFrame, true, 0.0175f), 0));

                            rotation = Matrix.Identity;
                        }
                        else
                        {
                            // During any other animation, or none, the trophy stays at the base
                            // offset from bone 33.
                            offset = Matrix.Identity;
                            rotation = Matrix.Identity;
                        }

                        // XNA row vectors apply these left to right: the throw rotation, the base
                        // trophy offset, bone 33's transform, the avatar's podium placement, and
                        // finally the world-space throw translation. avatarPositions[i] is the
                        // same matrix activate() gave the avatar's world.
                        GameModelManager.models[Podium.GPTrophies[i]].world = rotation * Podium.grandPrixTrophyOffset * Race.cars[Podium.podiumCarIndex[i]].avatar.getBoneWorldRelativeToRoot(33) * Podium.avatarPositions[i] * offset;
                    }
                    else
                        GameModelManager.models[Podium.GPTrophies[i]].position(Podium.offScreen);
                }
            }
            else
            {
                // podiumCarIndex[0] is 0 in a time trial, so the loaded check and the bone read
                // refer to the same car.
                if (Race.cars[0].avatar.avatarHasLoaded())
                    GameModelManager.models[Podium.TTTrophy].world = Podium.timeTrialTrophyOffset * Race.cars[Podium.podiumCarIndex[0]].avatar.getBoneWorldRelativeToRoot(33) * Podium.avatarPositions[0];
                else
                    GameModelManager.models[Podium.TTTrophy].position(Podium.offScreen);
            }
        }

        /// <summary>
        /// Starts the next playlist entry on any loaded avatar that has no animation running. Each
        /// set keeps its own cursor, so the podium avatars move through their playlists
        /// independently.
        /// </summary>
        private static void animateAvatars()
        {
            // Loops over sets 0–2 for a Grand Prix and only set 3 for a time trial; the byte cast
            // is needed because the conditional yields an int.
            for (byte i = (byte)(Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 0 : 3); i < (Tournament.tournamentType == Tournament.TournamentType.GrandPrix ? 3 : 4); i++)
            {
                // Maps a set to its podium place. For example, time-trial set 3 gives 3 % 3 = 0,
                // and podiumCarIndex[0] is car 0.
                int carIndex = i % 3;

                // currentAnimation() returning -1 is the idle signal, so a new animation is only
                // started once the previous one has finished.
                if (Race.cars[Podium.podiumCarIndex[carIndex]].avatar.avatarHasLoaded() && Race.cars[Podium.podiumCarIndex[carIndex]].avatar.currentAnimation() == -1)
                {
                    // Wraps after entry 49 back to entry 0, so the 50-entry playlist repeats until
                    // the scene closes.
                    Podium.nextAnimation[i] = (Podium.nextAnimation[i] + 1) % 50;

                    // Passes 20 rather than 45 as the second argument for ThrowTrophyInAir and 45
                    // for every other animation, and starts it with the QueueUp animation type.
                    Race.cars[Podium.podiumCarIndex[carIndex]].avatar.startAnimation(Podium.avatarAnimationList[i, Podium.nextAnimation[i]], Podium.avatarAnimationList[i, Podium.nextAnimation[i]] == Podium.avatarThrowTrophyInAir ? 20 : 45, Avatar.AvatarAnimationType.QueueUp);
                }
            }
        }

        #endregion
    }
}
