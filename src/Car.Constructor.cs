/*
 * Builds a Car component. Every call allocates the car's own buffers, stores its index, and
 * enables the car only when the index is not -1. It then creates the car's shadow model entry,
 * three looping sound instances and two Avatar components, which it adds to the game. The first
 * call, detected by the static Car.game still being null, also fills the static state all cars
 * share: textures, sounds, the shadow model, five particle types, cached label strings, the avatar
 * pose, movements and animations, race-end tables and three network read handlers. Later calls
 * skip that block and reuse what it stored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Net = Microsoft.Xna.Framework.Net;
using Storage = Microsoft.Xna.Framework.Storage;


namespace AvatarGrandPrix2
{
    public partial class Car : DrawableGameComponent
    {

        /// <summary>
        /// Takes the owning game and this car's index. An index of -1 yields a disabled car. Only
        /// indexes 0 to 3 are handed on to the car's own avatar at the end. The per-car allocations
        /// at the top and the component creation at the bottom run on every construction. The large
        /// block in between runs on one construction only.
        /// </summary>
        public Car(Game game, int index) : base(game)
        {
            // Three parallel sets of wheel matrices, each with one slot per wheel index 0 to 3.
            // They match the four-entry wheelHeights array allocated below.
            wheelWorlds = new Matrix[4];
            wheelWorldsWithoutRotation = new Matrix[4];
            wheelWorldsWithoutRotationOrCarSpin = new Matrix[4];
            // Lap storage has 50 slots. The shared strings built later use the same bound:
            // originalLapTimesStrings gets 50 entries, and lapText covers lap totals up to 50.
            // Raising the lap count means growing these arrays and those loops together, or
            // lookups past index 49 or 50 will run off the end.
            lapTimes = new long[50];
            lapTimesStrings = new string[50];
            wheelHeights = new float[4];
            // A per-car buffer of 300 floats. The runtime fills a new float array with zeros, so
            // each car starts with its own all-zero copy rather than sharing one.
            CPURevving = new float[300];
            // Starts at 1, the cosine of a zero angle, so the stored cosine agrees with a yaw of
            // zero before any other value is written.
            cosYaw = 1.0f;
            cameraPosition = Vector3.Zero;
            cameraTarget = Vector3.Zero;
            // Both steering-wheel scale matrices start as identity, which leaves anything
            // multiplied by them unchanged until they are reassigned.
            avatarSteeringWheelScale = Matrix.Identity;
            networkAvatarSteeringWheelScale = Matrix.Identity;
            // Each car gets its own 3700-entry long buffer, zero-filled by the runtime. Like the
            // other arrays above, it is reallocated per car and not shared through the static
            // block.
            ghostCar = new long[3700];
            carMapPositionOffset = new Vector2(9999.0f);

            // originalIndex keeps a copy of the constructor argument, so that value stays
            // available even if index is changed afterwards.
            this.index = index;
            originalIndex = index;

            // For index -1, Enabled is false. XNA's game loop skips Update on a disabled
            // component. Visible, which is not touched here, still decides separately whether Draw
            // is called.
            this.Enabled = (index != -1);

            // Car.game is static and is assigned as the first step inside this block. The block
            // therefore runs only for the construction that finds it null, and every static field
            // it fills is shared by all cars. The per-car steps after the block read
            // shadowCarModel and the sound effects loaded here, so they depend on this block
            // having run during this or an earlier construction.
            if (Car.game == null)
            {
                // Set before any content load, so the guard is already closed while the rest of
                // the shared setup runs.
                Car.game = game;

                // Asset names are relative to the content manager's root and use backslash
                // separators. ContentManager caches loaded assets by name, and the results are
                // kept in static fields that every car reads.
                shadowCarModel = game.Content.Load<Model>("models\\shadowcar");

                positionImages = game.Content.Load<Texture2D>("images\\positions");

                // Only the shared SoundEffect assets are stored here. Each car later asks
                // Audio.getSoundEffectInstance for its own engine and skid instances built from
                // them.
                carEngineSoundEffect = game.Content.Load<SoundEffect>("audio\\engine");
                carSkidSoundEffect = game.Content.Load<SoundEffect>("audio\\skid");

                powerupBox = game.Content.Load<Texture2D>("images\\powerupbox");
                powerupIcons = game.Content.Load<Texture2D>("images\\powerupicons");
                questionImage = game.Content.Load<Texture2D>("images\\question");

                // The invisibility sound is kept only as a shared SoundEffect. Unlike the engine,
                // skid and forcefield sounds, this constructor makes no per-car instance from it.
                invisibilitySound = game.Content.Load<SoundEffect>("audio\\invisibility");

                forcefieldSoundEffect = game.Content.Load<SoundEffect>("audio\\forcefield");

                wrongWayImage = game.Content.Load<Texture2D>("images\\wrongway");

                // Fills 120 up vectors around a full circle in the X–Y plane, 3 degrees apart (120
                // × 3 = 360). X takes the sine and Y the cosine. For example, i = 0 gives (0, 1,
                // 0), i = 30 gives 90 degrees and (1, 0, 0), and i = 60 gives (0, -1, 0). The
                // target array must hold at least 120 entries.
                for (ushort i = 0; i < 120; i++)
                {
                    questionMarkEffectUpVector[i] = new Vector3((float)Math.Sin(MathHelper.ToRadians((float)i * 3.0f)), (float)Math.Cos(MathHelper.ToRadians((float)i * 3.0f)),0.0f);
                    // Sine and cosine of the same angle already give a vector of length one.
                    // Normalize here only trims float rounding.
                    questionMarkEffectUpVector[i].Normalize();
                }

                // Sixteen texture coordinates on a 4 by 4 grid with 0.0625 spacing. Integer
                // division i / 4 chooses the X step and i % 4 the Y step, so the grid runs down
                // each column before moving right. For example, i = 6 gives (0.0625, 0.125) and i
                // = 9 gives (0.125, 0.0625). Both axes take the values 0, 0.0625, 0.125 and
                // 0.1875.
                Vector2[] smokeCoords = new Vector2[16];
                for (int i = 0; i < 16; i++)
                    smokeCoords[i] = new Vector2((float)(i / 4) * 0.0625f, (float)(i % 4) * 0.0625f);
                // Registers the smoke type with Particle3D and keeps the handle it returns. The
                // eighth argument is the 16-entry grid, and the seventh, 0.0625, equals that
                // grid's spacing. The smoke type pairs a fourth argument of -0.008 with a first
                // vector of (0, 0.008, 0).
                smokeParticle =
                    Particle3D.addParticleType(
                        0.15f,
                        1.05f,
                        0.25f,
                        -0.008f,
                        new Vector3(0.0f, 0.008f, 0.0f),
                        new Vector3(0.0004f, 0.0f, 0.0004f),
                        0.0625f,
                        smokeCoords);

                // Lightning passes four coordinates on a 2 by 2 grid with 0.125 spacing, at X 0
                // and 0.125 and Y 0.25 and 0.375. The seventh argument is 0.125 to match. Both
                // vector arguments are zero.
                lightningParticle =
                    Particle3D.addParticleType(
                        0.6f,
                        1.0f,
                        0.5f,
                        -0.0375f,
                        Vector3.Zero,
                        Vector3.Zero,
                        0.125f,
                        new Vector2[] { new Vector2(0.0f, 0.25f), new Vector2(0.125f, 0.25f), new Vector2(0.0f, 0.375f), new Vector2(0.125f, 0.375f) });

                // Vector3.Up / 30 is (0, 1/30, 0), about (0, 0.0333, 0). The coordinates form a 2
                // by 2 grid at X 0.5 and 0.625 and Y 0 and 0.125, again paired with 0.125.
                forcefieldParticle =
                    Particle3D.addParticleType(
                        0.2f,
                        1.0f,
                        0.5f,
                        -0.025f,
                        Vector3.Up / 30.0f,
                        Vector3.Zero,
                        0.125f,
                        new Vector2[] { new Vector2(0.5f, 0.0f), new Vector2(0.625f, 0.0f), new Vector2(0.5f, 0.125f), new Vector2(0.625f, 0.125f) });

                // Spark coordinates are the smoke grid moved 0.5 along Y, so entry 0 is (0, 0.5)
                // and entry 15 is (0.1875, 0.6875). This loop reads smokeCoords, so it has to stay
                // after the loop that fills it.
                Vector2[] sparkCoords = new Vector2[16];
                for (int i = 0; i < 16; i++)
                    sparkCoords[i] = smokeCoords[i] + new Vector2(0.0f, 0.5f);
                // new Vector3(0.004f) puts 0.004 in all three components. The first vector is
                // zero, and the spacing argument 0.0625 matches the shifted 4 by 4 grid.
                sparkParticle =
                    Particle3D.addParticleType(
                        0.2f,
                        0.9f,
                        0.2f,
                        -0.03f,
                        Vector3.Zero,
                        new Vector3(0.004f),
                        0.0625f,
                        sparkCoords);

                // new Vector3(0.001f) puts 0.001 in every component. As with smoke, the first
                // vector (0, 0.0075, 0) mirrors the fourth argument -0.0075 with the opposite
                // sign. The coordinates are a 2 by 2 grid at X and Y 0.25 and 0.375.
                blueSparkParticle =
                    Particle3D.addParticleType(
                        0.15f,
                        1.05f,
                        0.3f,
                        -0.0075f,
                        new Vector3(0.0f, 0.0075f, 0.0f),
                        new Vector3(0.001f),
                        0.125f,
                        new Vector2[] { new Vector2(0.25f, 0.25f), new Vector2(0.375f, 0.25f), new Vector2(0.25f, 0.375f), new Vector2(0.375f, 0.375f) });

                // Builds labels for every pair with 0 <= i <= j <= 50, because the inner loop
                // starts at j = i. For example, lapText[3, 5] is "Lap 3/5" and lapText[50, 50] is
                // "Lap 50/50". Entries where i exceeds j are never assigned here. The array must
                // be at least 51 by 51.
                for (ushort i = 0; i < 51; i++)
                {
                    for (ushort j = i; j < 51; j++)
                        lapText[i, j] = "Lap " + i + "/" + j;
                }

                // Index i holds the label for lap i + 1, so entry 0 is "Lap 1: DNF" and entry 49
                // is "Lap 50: DNF". The 50 entries line up with each car's 50-slot lapTimes and
                // lapTimesStrings arrays.
                for (ushort i = 0; i < 50; i++)
                    originalLapTimesStrings[i] = "Lap " + (i + 1) + ": DNF";

                // Bounded by the array's own length, so resizing that array changes how many
                // counts are prepared without touching this loop. Entry i ends with "(i)"; for
                // example, entry 2 reads "Waiting for other players to finish (2)".
                for (ushort i = 0; i < waitingForOtherCarsToFinishText.Length; i++)
                    waitingForOtherCarsToFinishText[i] = "Waiting for other players to finish (" + i + ")";

                // Creates the base pose that every animation below is built on and adds three
                // values per bone to it. Values come in mirrored pairs. Bone 20 gets (0, -0.75,
                // -0.75) and bone 22 gets (0, 0.75, 0.75). Pairs 2/3, 25/28 and 33/36 likewise
                // differ only in the sign of their second and third values.
                avatarDrivingPositionPose = Avatar.addAvatarPose();
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 2, -1.5f, -0.15f, 0.0f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 3, -1.5f, 0.15f, 0.0f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 20, 0.0f, -0.7499994f, -0.7499999f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 22, 0.0f, 0.7499994f, 0.7499999f);
                // Bones 25 and 28 carry the largest magnitude in the pose, ±1.775 in the second
                // value, with ±0.625 in the third.
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 25, 0.0f, -1.774999f, 0.6249999f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 28, 0.0f, 1.774999f, -0.6249999f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 33, -0.8250002f, 0.325f, -0.375f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 36, -0.8250002f, -0.325f, 0.375f);

                // Bones 37 to 40 each take -0.4 in the third value, and bone 43 takes 0.55 in the
                // first. The group starting at bone 44 below mirrors this with +0.4 and 0.525 for
                // bone 50.
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 37, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 38, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 39, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 40, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 43, 0.55f, 0.0f, 0.0f);

                // Same third-value magnitude as bones 37 to 40 with the sign flipped. The
                // avatarVisibleAnimation movements later repeat these exact values, so changing
                // one place without the other makes them disagree.
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 44, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 45, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 46, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 47, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 50, 0.5250001f, 0.0f, 0.0f);

                // Bones 51 to 54 take -0.4 and bones 56 to 59 below take +0.4. The split repeats
                // for bones 61 to 65, which are five bones, against bones 66 to 69, which are
                // four.
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 51, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 52, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 53, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 54, 0.0f, 0.0f, -0.4f);

                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 56, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 57, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 58, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 59, 0.0f, 0.0f, 0.4f);

                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 61, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 62, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 63, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 64, 0.0f, 0.0f, -0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 65, 0.0f, 0.0f, -0.4f);

                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 66, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 67, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 68, 0.0f, 0.0f, 0.4f);
                Avatar.addAvatarPoseBone(avatarDrivingPositionPose, 69, 0.0f, 0.0f, 0.4f);

                // A movement is created without a pose and filled with per-bone values. The left
                // and right movements mirror each other with bone partners swapped. Left gives
                // bone 19 (0, 0, -0.175) and right gives (0, 0, 0.175). Left bone 25 (-0.3,
                // -1.925, 0.575) reappears as right bone 28 with the last two signs flipped.
                avatarSteeringLeftMovement = Avatar.addAvatarMovement();
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 19, 0.0f, 0.0f, -0.175f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 20, 0.275f, -0.7749994f, -0.675f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 22, 0.0f, 0.8499994f, 0.0f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 25, -0.3f, -1.924999f, 0.5749999f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 28, -0.325f, 1.599999f, -0.475f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 33, -1.0f, 0.375f, -0.35f);
                Avatar.addAvatarMovementBone(avatarSteeringLeftMovement, 36, -0.5750005f, -0.6499999f, 0.9749995f);

                // Keep both steering lists in step when editing. Each right entry is the left
                // entry of its partner bone (20↔22, 25↔28, 33↔36) with the second and third values
                // negated. For example, left bone 36 (-0.575, -0.65, 0.975) becomes right bone 33
                // (-0.575, 0.65, -0.975).
                avatarSteeringRightMovement = Avatar.addAvatarMovement();
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 19, 0.0f, 0.0f, 0.175f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 20, 0.0f, -0.8499994f, 0.0f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 22, 0.275f, 0.7749994f, 0.675f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 25, -0.325f, -1.599999f, 0.475f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 28, -0.3f, 1.924999f, -0.5749999f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 33, -0.5750005f, 0.6499999f, -0.9749995f);
                Avatar.addAvatarMovementBone(avatarSteeringRightMovement, 36, -1.0f, -0.375f, 0.35f);

                // Drifting, speed boosting and head turning each add only one or two bone entries.
                // Bone 14 appears in all three, each time on a single axis: (0, 0, 1), (-0.4, 0,
                // 0) and (0, 1.3, 0).
                avatarDriftingMovement = Avatar.addAvatarMovement();
                Avatar.addAvatarMovementBone(avatarDriftingMovement, 14, 0.0f, 0.0f, 1.0f);

                avatarSpeedBoostingMovement = Avatar.addAvatarMovement();
                // Speed boosting gives bones 14 and 19 the same (-0.4, 0, 0), so both move
                // together on the first value only.
                Avatar.addAvatarMovementBone(avatarSpeedBoostingMovement, 14, -0.4f, 0.0f, 0.0f);
                Avatar.addAvatarMovementBone(avatarSpeedBoostingMovement, 19, -0.4f, 0.0f, 0.0f);

                avatarHeadTurningMovement = Avatar.addAvatarMovement();
                Avatar.addAvatarMovementBone(avatarHeadTurningMovement, 14, 0.0f, 1.3f, 0.0f);

                // Each animation is created with a length and the driving pose, then receives
                // expressions at given frames, initial per-bone values, and bone movements that
                // carry a start and an end frame. Across every animation in this constructor, no
                // movement range or expression frame goes past the length passed to
                // addAvatarAnimation; here the length is 30 and the latest frame is 18.
                avatarCelebratingLeftAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, false, true);
                // After the frame come five expression values: an eye and eyebrow, a second eye
                // and eyebrow, then a mouth. Every expression call in this constructor passes the
                // same eye twice and the same eyebrow twice.
                Avatar.addAvatarAnimationExpressions(avatarCelebratingLeftAnimation, 5, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
                // Initial entries take no frame range, unlike the movement calls further down,
                // which carry a start and an end frame.
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 19, -0.175f, 0.125f, 0.125f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 20, 0.09999999f, -0.4999996f, 0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 25, -0.6750001f, -0.75f, 0.475f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 33, -1.5f, 0.325f, -0.375f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 37, 0.0f, 0.0f, -1.724999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 38, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 39, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 40, 0.0f, 0.0f, -1.499999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 43, -0.07499991f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 51, 0.0f, 0.0f, -2.950002f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 52, 0.0f, 0.0f, -1.974999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 53, 0.0f, 0.0f, -1.899999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 54, 0.0f, 0.0f, -1.924999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 55, 0.9249997f, 0.55f, -0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 61, 0.0f, 0.0f, -1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 62, 0.0f, 0.0f, -0.9499996f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 63, 0.0f, 0.0f, -1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAnimation, 64, 0.0f, 0.0f, -1.099999f);
                // Bones 37, 51 and 61 move over frames 1 to 15, while bones 19, 20 and 25 move
                // over frames 1 to 10. Bones 19 and 20 then get a second range from 10 to 18, so
                // their two ranges meet at frame 10 without overlapping.
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 37, 0.0f, 0.0f, -0.25f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 51, 0.0f, 0.0f, -0.4f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 61, 0.0f, 0.0f, -0.2249994f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 19, -0.325f, 0.3f, 0.125f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 20, -0.175f, 0.05000047f, 0.7999997f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 25, -0.2750002f, -0.05000015f, 0.1749999f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 19, -0.45f, 0.425f, 0.125f, 10, 18, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAnimation, 20, 0.225f, -0.1749995f, 0.9999995f, 10, 18, false, true);

                // Mirror of the left celebration. Bones 20, 25, 33, 37–40, 43, 51–54, 55 and 61–64
                // become 22, 28, 36, 44–47, 50, 56–59, 60 and 66–69, and the second and third
                // values change sign. For example, left bone 51 (0, 0, -2.95) becomes right bone
                // 56 (0, 0, 2.95). Bone 19 stays bone 19 with its last two values negated.
                avatarCelebratingRightAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, false, true);
                Avatar.addAvatarAnimationExpressions(avatarCelebratingRightAnimation, 5, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 19, -0.175f, -0.125f, -0.125f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 22, 0.09999999f, 0.4999996f, -0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 28, -0.6750001f, 0.75f, -0.475f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 36, -1.5f, -0.325f, 0.375f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 44, 0.0f, 0.0f, 1.724999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 45, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 46, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 47, 0.0f, 0.0f, 1.499999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 50, -0.07499991f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 56, 0.0f, 0.0f, 2.950002f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 57, 0.0f, 0.0f, 1.974999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 58, 0.0f, 0.0f, 1.899999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 59, 0.0f, 0.0f, 1.924999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 60, 0.9249997f, -0.55f, 0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 66, 0.0f, 0.0f, 1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 67, 0.0f, 0.0f, 0.9499996f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 68, 0.0f, 0.0f, 1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingRightAnimation, 69, 0.0f, 0.0f, 1.099999f);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 44, 0.0f, 0.0f, 0.25f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 56, 0.0f, 0.0f, 0.4f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 66, 0.0f, 0.0f, 0.2249994f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 19, -0.325f, -0.3f, -0.125f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 22, -0.175f, -0.05000047f, -0.7999997f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 28, -0.2750002f, 0.05000015f, -0.1749999f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 19, -0.45f, -0.425f, -0.125f, 10, 18, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingRightAnimation, 22, 0.225f, 0.1749995f, -0.9999995f, 10, 18, false, true);

                // Combines the left entries with the right entries in one animation. Bone 19,
                // which both sides share, keeps only a first value: its initial entry is (-0.275,
                // 0, 0), where each one-sided version has (-0.175, ±0.125, ±0.125). Its movements
                // likewise reach -0.425 and -0.55 instead of -0.325 and -0.45.
                avatarCelebratingLeftAndRightAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, false, true);
                Avatar.addAvatarAnimationExpressions(avatarCelebratingLeftAndRightAnimation, 5, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 19, -0.275f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 20, 0.09999999f, -0.4999996f, 0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 22, 0.09999999f, 0.4999996f, -0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 25, -0.6750001f, -0.75f, 0.475f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 28, -0.6750001f, 0.75f, -0.475f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 33, -1.5f, 0.325f, -0.375f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 36, -1.5f, -0.325f, 0.375f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 37, 0.0f, 0.0f, -1.724999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 38, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 39, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 40, 0.0f, 0.0f, -1.499999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 43, -0.07499991f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 44, 0.0f, 0.0f, 1.724999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 45, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 46, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 47, 0.0f, 0.0f, 1.499999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 50, -0.07499991f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 51, 0.0f, 0.0f, -2.950002f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 52, 0.0f, 0.0f, -1.974999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 53, 0.0f, 0.0f, -1.899999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 54, 0.0f, 0.0f, -1.924999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 55, 0.9249997f, 0.55f, -0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 56, 0.0f, 0.0f, 2.950002f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 57, 0.0f, 0.0f, 1.974999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 58, 0.0f, 0.0f, 1.899999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 59, 0.0f, 0.0f, 1.924999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 60, 0.9249997f, -0.55f, 0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 61, 0.0f, 0.0f, -1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 62, 0.0f, 0.0f, -0.9499996f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 63, 0.0f, 0.0f, -1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 64, 0.0f, 0.0f, -1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 66, 0.0f, 0.0f, 1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 67, 0.0f, 0.0f, 0.9499996f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 68, 0.0f, 0.0f, 1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCelebratingLeftAndRightAnimation, 69, 0.0f, 0.0f, 1.099999f);
                // The movement ranges repeat the one-sided animations. Bones 37, 44, 51, 56, 61
                // and 66 use frames 1 to 15. Bones 19, 20 and 22 use 1 to 10 and then 10 to 18.
                // Bones 25 and 28 use only 1 to 10.
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 37, 0.0f, 0.0f, -0.25f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 44, 0.0f, 0.0f, 0.25f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 51, 0.0f, 0.0f, -0.4f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 56, 0.0f, 0.0f, 0.4f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 61, 0.0f, 0.0f, -0.2249994f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 66, 0.0f, 0.0f, 0.2249994f, 1, 15, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 19, -0.425f, 0.0f, 0.0f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 20, -0.175f, 0.05000047f, 0.7999997f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 22, -0.175f, -0.05000047f, -0.7999997f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 25, -0.2750002f, -0.05000015f, 0.1749999f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 28, -0.2750002f, 0.05000015f, -0.1749999f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 19, -0.55f, 0.0f, 0.0f, 10, 18, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 20, 0.225f, -0.1749995f, 0.9999995f, 10, 18, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCelebratingLeftAndRightAnimation, 22, 0.225f, 0.1749995f, -0.9999995f, 10, 18, false, true);

                // Bone 14 passes three keyframes on a 45-frame timeline. It starts at (0.325, 0.9,
                // 0), reaches (-0.625, 0.9, 0) by frame 15, (-0.625, -0.9, 0) by frame 30, and
                // (0.325, -0.9, 0) by frame 45. The first value dips and returns while the second
                // swaps sign. The expressions switch at frames 0, 15 and 30, from LookLeft to
                // LookUp to LookRight.
                avatarShieldAnimation = Avatar.addAvatarAnimation(45, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(avatarShieldAnimation, 0, AvatarEye.LookLeft, AvatarEyebrow.Neutral, AvatarEye.LookLeft, AvatarEyebrow.Neutral, AvatarMouth.Neutral);
                Avatar.addAvatarAnimationExpressions(avatarShieldAnimation, 15, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarMouth.Shocked);
                Avatar.addAvatarAnimationExpressions(avatarShieldAnimation, 30, AvatarEye.LookRight, AvatarEyebrow.Neutral, AvatarEye.LookRight, AvatarEyebrow.Neutral, AvatarMouth.Neutral);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarShieldAnimation, 14, 0.325f, 0.8999997f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(avatarShieldAnimation, 14, -0.6249999f, 0.8999997f, 0.0f, 1, 15, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarShieldAnimation, 14, -0.6249999f, -0.8999996f, 0.0f, 15, 30, false, false);
                Avatar.addAvatarAnimationBoneMovement(avatarShieldAnimation, 14, 0.325f, -0.8999996f, 0.0f, 30, 45, false, false);

                // Fifteen frames long. Bone 14 goes from (-0.225, 0.8, 0) to (-0.225, -0.8, 0), so
                // only its second value crosses zero.
                avatarLoseShieldAnimation = Avatar.addAvatarAnimation(15, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(avatarLoseShieldAnimation, 1, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarMouth.Sad);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLoseShieldAnimation, 14, -0.225f, 0.8f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(avatarLoseShieldAnimation, 14, -0.225f, -0.8f, 0.0f, 1, 15, false, false);

                // Adds no bone movements, only an expression and initial values. Bones 33 and 36
                // start at -1.7 with opposite second and third values. Every bone from 37 upward
                // that the driving pose sets is then listed again with zeros.
                avatarLightningAnimation = Avatar.addAvatarAnimation(20, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(avatarLightningAnimation, 0, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarEye.LookUp, AvatarEyebrow.Raised, AvatarMouth.Angry);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 14, -0.8f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 20, 0.0f, 0.0f, 1.275f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 22, 0.0f, 0.0f, -1.275f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 25, 0.0f, 0.02499973f, -0.05f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 28, 0.0f, -0.02499985f, -0.05f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 33, -1.699999f, 0.55f, 1.125f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 36, -1.699999f, -0.55f, -1.125f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 37, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 38, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 39, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 40, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 43, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 44, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 45, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 46, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 47, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 50, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 51, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 52, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 53, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 54, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 56, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 57, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 58, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 59, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 61, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 62, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 63, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 64, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 65, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 66, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 67, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 68, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarLightningAnimation, 69, 0.0f, 0.0f, 0.0f);

                // Bones 19, 20 and 22 move over frames 1 to 10 and then 10 to 20, and the two
                // boolean flags are swapped between the halves: false, true, then true, false.
                // Bone 19 sits at (-0.2, -0.225, 0.15) at frame 10 and returns at frame 20 to its
                // initial (-0.2, 0.225, -0.15).
                avatarCarSpinAnimation = Avatar.addAvatarAnimation(20, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(avatarCarSpinAnimation, 0, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarMouth.Confused);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 19, -0.2f, 0.225f, -0.15f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 20, 0.175f, -0.175f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 22, 0.175f, 0.175f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 25, 0.0f, 0.0f, -0.35f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 28, 0.0f, 0.0f, 0.35f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 33, 0.0f, 0.0f, 0.45f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarCarSpinAnimation, 36, 0.0f, 0.0f, -0.45f);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 19, -0.2f, -0.225f, 0.15f, 1, 10, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 20, -0.175f, -0.175f, 0.35f, 1, 10, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 22, 0.175f, 0.175f, 0.35f, 1, 10, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 19, -0.2f, 0.225f, -0.15f, 10, 20, true, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 20, -0.175f, -0.175f, -0.35f, 10, 20, true, false);
                Avatar.addAvatarAnimationBoneMovement(avatarCarSpinAnimation, 22, 0.175f, 0.175f, -0.35f, 10, 20, true, false);

                // Uses initial values only, with no movements. Several entries are tiny floats
                // such as 1.862645e-08 and -4.656613e-07, which are below 1e-6 in magnitude. Bones
                // 55 and 60 get 0.975 and 1.025 in their first value.
                avatarUseMagnetAnimation = Avatar.addAvatarAnimation(40, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(avatarUseMagnetAnimation, 0, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarMouth.Angry);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 1, 0.625f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 14, -0.425f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 19, -0.09999999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 20, 1.862645e-08f, -1.299999f, 0.55f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 22, 0.0f, 1.299999f, -0.55f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 25, -1.599999f, -2.868474e-07f, -4.656613e-07f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 28, -1.599999f, 1.676381e-07f, 4.656613e-07f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 33, -1.35f, -3.352761e-08f, 0.6000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 36, -1.35f, 4.842877e-08f, -0.6f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 37, 0.0f, 0.0f, -0.9749995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 38, 0.0f, 0.0f, -1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 39, 0.0f, 0.0f, -1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 40, 0.0f, 0.0f, -1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 43, -0.2f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 44, 0.0f, 0.0f, 1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 45, 0.0f, 0.0f, 1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 46, 0.0f, 0.0f, 1.074999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 47, 0.0f, 0.0f, 0.9999995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 50, -0.2f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 51, 0.0f, 0.0f, -0.9499996f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 52, 0.0f, 0.0f, -0.9999995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 53, 0.0f, 0.0f, -1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 54, 0.0f, 0.0f, -0.9999995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 55, 0.9749997f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 56, 0.0f, 0.0f, 0.9999995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 57, 0.0f, 0.0f, 1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 58, 0.0f, 0.0f, 1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 59, 0.0f, 0.0f, 1.024999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 60, 1.024999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 61, 0.0f, 0.0f, -1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 62, 0.0f, 0.0f, -1.074999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 63, 0.0f, 0.0f, -0.9999995f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 64, 0.0f, 0.0f, -1.074999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 66, 0.0f, 0.0f, 1.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 67, 0.0f, 0.0f, 1.124999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 68, 0.0f, 0.0f, 1.124999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarUseMagnetAnimation, 69, 0.0f, 0.0f, 1.024999f);

                // One frame long and without movements. Bone 0 takes 2 × TwoPi, which is 4π or two
                // full turns, and every bone the driving pose sets is listed with zeros.
                avatarInvisibleAnimation = Avatar.addAvatarAnimation(1, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(avatarInvisibleAnimation, 0, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarMouth.Shocked);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 0, 0.0f, 2.0f * MathHelper.TwoPi, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 2, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 3, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 20, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 22, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 25, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 28, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 33, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 36, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 37, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 38, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 39, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 40, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 43, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 44, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 45, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 46, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 47, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 50, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 51, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 52, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 53, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 54, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 56, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 57, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 58, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 59, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 61, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 62, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 63, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 64, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 65, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 66, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 67, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 68, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarInvisibleAnimation, 69, 0.0f, 0.0f, 0.0f);

                // Starts from the same initial values as the invisible animation. Over frames 1 to
                // 40 it moves bone 0 from 2 × TwoPi to 0, and every other listed bone to exactly
                // the driving pose's value; for example, bone 2 goes to (-1.5, -0.15, 0) and bone
                // 43 to (0.55, 0, 0). Editing the driving pose therefore needs the matching
                // entries here changed too, or this animation ends away from the pose.
                avatarVisibleAnimation = Avatar.addAvatarAnimation(40, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(avatarVisibleAnimation, 0, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarMouth.Shocked);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 0, 0.0f, 2.0f * MathHelper.TwoPi, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 2, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 3, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 20, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 22, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 25, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 28, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 33, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 36, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 37, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 38, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 39, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 40, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 43, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 44, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 45, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 46, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 47, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 50, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 51, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 52, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 53, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 54, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 56, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 57, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 58, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 59, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 61, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 62, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 63, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 64, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 65, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 66, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 67, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 68, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarVisibleAnimation, 69, 0.0f, 0.0f, 0.0f);

                // All 36 movement calls below share the range 1 to 40, matching the length of 40,
                // and the same flags: false, true.
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 0, 0.0f, 0.0f, 0.0f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 2, -1.5f, -0.15f, 0.0f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 3, -1.5f, 0.15f, 0.0f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 20, 0.0f, -0.7499994f, -0.7499999f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 22, 0.0f, 0.7499994f, 0.7499999f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 25, 0.0f, -1.774999f, 0.6249999f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 28, 0.0f, 1.774999f, -0.6249999f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 33, -0.8250002f, 0.325f, -0.375f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 36, -0.8250002f, -0.325f, 0.375f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 37, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 38, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 39, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 40, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 43, 0.55f, 0.0f, 0.0f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 44, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 45, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 46, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 47, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 50, 0.5250001f, 0.0f, 0.0f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 51, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 52, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 53, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 54, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 56, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 57, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 58, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 59, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 61, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 62, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 63, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 64, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 65, 0.0f, 0.0f, -0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 66, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 67, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 68, 0.0f, 0.0f, 0.4f, 1, 40, false, true);
                Avatar.addAvatarAnimationBoneMovement(avatarVisibleAnimation, 69, 0.0f, 0.0f, 0.4f, 1, 40, false, true);

                // Bones 14 and 19 both take (-0.3, 0, 0). No movements follow, so only the initial
                // values and the Shocked expression define this animation.
                avatarMagnetEffectAnimation = Avatar.addAvatarAnimation(20, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(avatarMagnetEffectAnimation, 0, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarEye.Shocked, AvatarEyebrow.Raised, AvatarMouth.Shocked);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarMagnetEffectAnimation, 14, -0.3f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarMagnetEffectAnimation, 19, -0.3f, 0.0f, 0.0f);

                // Bones 5 and 14 start with -0.5 in the second value and move to +0.5 over frames
                // 1 to 40, with both flags true. Bones 33 and 36 take ±1.4 in the third value, and
                // bones 25 and 28 are listed with zeros.
                avatarForcefieldAnimation = Avatar.addAvatarAnimation(40, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 5, 0.0f, -0.5000001f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 14, 0.0f, -0.5000001f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 20, 0.0f, 0.0f, 0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 22, 0.0f, 0.0f, -0.5000001f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 25, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 28, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 33, 0.0f, 0.0f, 1.399999f);
                Avatar.addAvatarAnimationInitialBoneMovement(avatarForcefieldAnimation, 36, 0.0f, 0.0f, -1.399999f);
                Avatar.addAvatarAnimationExpressions(avatarForcefieldAnimation, 0, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationBoneMovement(avatarForcefieldAnimation, 5, 0.0f, 0.5f, 0.0f, 1, 40, true, true);
                Avatar.addAvatarAnimationBoneMovement(avatarForcefieldAnimation, 14, 0.0f, 0.5f, 0.0f, 1, 40, true, true);

                // A 100-frame sequence for bone 14 alone, after an initial (0, 0.45, 0). It is
                // split into ten consecutive 10-frame ranges (1–10, 10–20, and so on up to
                // 90–100), each with its own target. The 40–50 and 90–100 ranges share the target
                // (0.125, -0.55, 0.025).
                questionMarkEffectAnimation = Avatar.addAvatarAnimation(100, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(questionMarkEffectAnimation, 0, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarMouth.Confused);
                Avatar.addAvatarAnimationInitialBoneMovement(questionMarkEffectAnimation, 14, 0.0f, 0.4500001f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.3f, -0.025f,  0.225f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, 0.09999999f, -0.175f, 0.05f, 10, 20, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.075f, 0.125f, -0.15f,20, 30, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.225f, -0.25f, 0.025f, 30, 40, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, 0.125f, -0.55f, 0.025f, 40, 50, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.4f, 0.25f, -0.225f, 50, 60, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, 0.1f, 0.575f, -0.125f, 60, 70, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.3f, 0.025f, 0.225f, 70, 80, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, -0.275f, 0.04999998f, 0.225f, 80, 90, false, false);
                Avatar.addAvatarAnimationBoneMovement(questionMarkEffectAnimation, 14, 0.125f, -0.55f, 0.025f, 90, 100, false, false);

                // Five-frame glances to each side. Bone 14 gets a second value of +1.0 for left
                // and -1.0 for right, and bone 19 gets +0.25 and -0.25. The eyes are set to
                // LookLeft or LookRight to match.
                dropItemLeftAnimation = Avatar.addAvatarAnimation(5, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(dropItemLeftAnimation, 0, AvatarEye.LookLeft, AvatarEyebrow.Raised, AvatarEye.LookLeft, AvatarEyebrow.Raised, AvatarMouth.Happy);
                Avatar.addAvatarAnimationInitialBoneMovement(dropItemLeftAnimation, 14, 0.0f, 1.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(dropItemLeftAnimation, 19, 0.0f, 0.25f, 0.0f);

                dropItemRightAnimation = Avatar.addAvatarAnimation(5, avatarDrivingPositionPose, false, false);
                Avatar.addAvatarAnimationExpressions(dropItemRightAnimation, 0, AvatarEye.LookRight, AvatarEyebrow.Raised, AvatarEye.LookRight, AvatarEyebrow.Raised, AvatarMouth.Happy);
                Avatar.addAvatarAnimationInitialBoneMovement(dropItemRightAnimation, 14, 0.0f, -1.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(dropItemRightAnimation, 19, 0.0f, -0.25f, 0.0f);

                // Eight frames per side. Left uses bones 20, 25 and 33, and right uses partners
                // 22, 28 and 36 with the second and third values negated and the first kept. For
                // example, left bone 20 starts at (-0.175, -1.95, 0.525) and right bone 22 at
                // (-0.175, 1.95, -0.525). Each bone moves over the whole 1 to 8 range.
                fireItemAnimationLeft = Avatar.addAvatarAnimation(8, avatarDrivingPositionPose, false, true);
                Avatar.addAvatarAnimationExpressions(fireItemAnimationLeft, 0, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationLeft, 20, -0.175f, -1.949999f, 0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationLeft, 25, 0.0f, -1.224999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationLeft, 33, -1.199999f, -0.1f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationLeft, 20, -0.175f, -0.4250003f, 0.525f, 1, 8, false, true);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationLeft, 25, 0.0f, -0.2749996f, 0.0f, 1, 8, false, true);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationLeft, 33, -1.599999f, 0.5000001f, 0.0f, 1, 8, false, true);

                fireItemAnimationRight = Avatar.addAvatarAnimation(8, avatarDrivingPositionPose, false, true);
                Avatar.addAvatarAnimationExpressions(fireItemAnimationRight, 0, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationRight, 22, -0.175f, 1.949999f, -0.525f);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationRight, 28, 0.0f, 1.224999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(fireItemAnimationRight, 36, -1.199999f, 0.1f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationRight, 22, -0.175f, 0.4250003f, -0.525f, 1, 8, false, true);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationRight, 28, 0.0f, 0.2749996f, 0.0f, 1, 8, false, true);
                Avatar.addAvatarAnimationBoneMovement(fireItemAnimationRight, 36, -1.599999f, -0.5000001f, 0.0f, 1, 8, false, true);


                // Uses initial values only, for the mirrored pairs 20/22 and 33/36. Bones 25 and
                // 28 are listed with zeros.
                takeHitAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(takeHitAnimation, 0, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarEye.Confused, AvatarEyebrow.Confused, AvatarMouth.Shocked);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 20, 0.0f, -1.05f, 0.45f);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 22, 0.0f, 1.05f, -0.45f);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 25, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 28, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 33, 0.0f, -0.2f, 1.249999f);
                Avatar.addAvatarAnimationInitialBoneMovement(takeHitAnimation, 36, 0.0f, 0.2f, -1.249999f);

                // Left uses bones 20, 25, 33, 37–40, 43, 51–54 and 61–64, and right uses the
                // mirrored set. The values for bones 37 to 64 are repeated in angryAnimation,
                // which lists both sides at once, so changing the hand entries here leaves that
                // copy unchanged.
                thumbsUpLeftAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(thumbsUpLeftAnimation, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 20, -0.025f, -0.6499999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 25, 0.0f, -0.9749997f, 0.3f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 33, -1.299999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 37, 0.0f, 0.0f, -1.524999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 38, 0.0f, 0.0f, -1.849999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 39, 0.0f, 0.0f, -1.999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 40, 0.0f, 0.0f, -2.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 43, -0.55f, -0.04999998f, -0.09999996f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 51, 0.0f, 0.0f, -1.624999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 52, 0.0f, 0.0f, -1.324999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 53, 0.0f, 0.0f, -1.574999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 54, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 61, 0.0f, 0.0f, -1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 62, 0.0f, 0.0f, -1.224999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 63, 0.0f, 0.0f, -1.274999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpLeftAnimation, 64, 0.0f, 0.0f, -1.424999f);

                thumbsUpRightAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(thumbsUpRightAnimation, 0, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarEye.Laughing, AvatarEyebrow.Raised, AvatarMouth.Laughing);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 22, -0.025f, 0.6499999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 28, 0.0f, 0.9749997f, -0.3f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 36, -1.299999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 44, 0.0f, 0.0f, 1.524999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 45, 0.0f, 0.0f, 1.849999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 46, 0.0f, 0.0f, 1.999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 47, 0.0f, 0.0f, 2.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 50, -0.55f, 0.04999998f, 0.09999996f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 56, 0.0f, 0.0f, 1.624999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 57, 0.0f, 0.0f, 1.324999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 58, 0.0f, 0.0f, 1.574999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 59, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 66, 0.0f, 0.0f, 1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 67, 0.0f, 0.0f, 1.224999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 68, 0.0f, 0.0f, 1.274999f);
                Avatar.addAvatarAnimationInitialBoneMovement(thumbsUpRightAnimation, 69, 0.0f, 0.0f, 1.424999f);

                // Both sides are raised with the second value's sign flipped between partners. For
                // example, bone 33 is (-1.85, 0.85, 0) and bone 36 is (-1.85, -0.85, 0), while
                // bones 25 and 28 take ∓1.15 in the second value.
                shrugAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(shrugAnimation, 0, AvatarEye.Sad, AvatarEyebrow.Sad, AvatarEye.Sad, AvatarEyebrow.Sad, AvatarMouth.Sad);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 19, -0.225f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 20, -0.9499998f, 0.7999998f, -0.7749999f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 22, -0.9499996f, -0.7999998f, 0.7499998f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 25, 0.0f, -1.149999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 28, 0.0f, 1.149999f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 33, -1.849999f, 0.8499997f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(shrugAnimation, 36, -1.849999f, -0.8499997f, 0.0f);

                // Two initial values only: bone 14 takes -0.55 and bone 19 takes -0.175, both in
                // the first value. The expression pairs Yawning eyes with the PhoneticFv mouth.
                headBackAnimation = Avatar.addAvatarAnimation(30, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(headBackAnimation, 0, AvatarEye.Yawning, AvatarEyebrow.Sad, AvatarEye.Yawning, AvatarEyebrow.Sad, AvatarMouth.PhoneticFv);
                Avatar.addAvatarAnimationInitialBoneMovement(headBackAnimation, 14, -0.55f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(headBackAnimation, 19, -0.175f, 0.0f, 0.0f);

                // Bone 19 swings once across 120 frames. It starts with a second value of -0.6,
                // reaches +0.6 at frame 60 and returns to -0.6 at frame 120, keeping a first value
                // of 0.3 throughout.
                shakeHeadAnimation = Avatar.addAvatarAnimation(120, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(shakeHeadAnimation, 0, AvatarEye.Sad, AvatarEyebrow.Sad, AvatarEye.Sad, AvatarEyebrow.Sad, AvatarMouth.Sad);
                Avatar.addAvatarAnimationInitialBoneMovement(shakeHeadAnimation, 14, 0.35f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(shakeHeadAnimation, 19, 0.3f, -0.6f, 0.0f);
                Avatar.addAvatarAnimationBoneMovement(shakeHeadAnimation, 19, 0.3f, 0.6f, 0.0f, 1, 60, true, true);
                Avatar.addAvatarAnimationBoneMovement(shakeHeadAnimation, 19, 0.3f, -0.6f, 0.0f, 60, 120, true, true);

                // The initial values repeat both thumbs-up hand sets together, then set bones 55,
                // 60, 65 and 70. The 60 frames below hold three cycles of 20 frames each.
                angryAnimation = Avatar.addAvatarAnimation(60, avatarDrivingPositionPose, true, true);
                Avatar.addAvatarAnimationExpressions(angryAnimation, 0, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarEye.Angry, AvatarEyebrow.Angry, AvatarMouth.Angry);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 14, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 20, 0.05f, -0.5000001f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 22, 0.05f, 0.5000001f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, 0.2999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, -0.2999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 33, -1.549999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 36, -1.549999f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 37, 0.0f, 0.0f, -1.524999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 38, 0.0f, 0.0f, -1.849999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 39, 0.0f, 0.0f, -1.999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 40, 0.0f, 0.0f, -2.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 43, -0.55f, -0.04999998f, -0.09999996f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 51, 0.0f, 0.0f, -1.624999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 52, 0.0f, 0.0f, -1.324999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 53, 0.0f, 0.0f, -1.574999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 54, 0.0f, 0.0f, -1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 61, 0.0f, 0.0f, -1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 62, 0.0f, 0.0f, -1.224999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 63, 0.0f, 0.0f, -1.274999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 64, 0.0f, 0.0f, -1.424999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 44, 0.0f, 0.0f, 1.524999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 45, 0.0f, 0.0f, 1.849999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 46, 0.0f, 0.0f, 1.999999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 47, 0.0f, 0.0f, 2.049999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 50, -0.55f, 0.04999998f, 0.09999996f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 56, 0.0f, 0.0f, 1.624999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 57, 0.0f, 0.0f, 1.324999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 58, 0.0f, 0.0f, 1.574999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 59, 0.0f, 0.0f, 1.474999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 66, 0.0f, 0.0f, 1.099999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 67, 0.0f, 0.0f, 1.224999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 68, 0.0f, 0.0f, 1.274999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 69, 0.0f, 0.0f, 1.424999f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 43, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 50, 0.0f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 55, 0.72f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 60, 0.72f, 0.0f, 0.0f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 65, 0.35f, 0.0f, -0.4f);
                Avatar.addAvatarAnimationInitialBoneMovement(angryAnimation, 70, 0.35f, 0.0f, 0.0f);
                // Bone 25's third value alternates between 0.675 and -0.05 every 10 frames,
                // starting from the initial 0.3. Bone 28 does the same with signs flipped. Bone
                // 14's first value alternates between 0.4 and 0. Each 20-frame pair therefore ends
                // at the low value, and frame 60 leaves bone 14 at 0.
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, 0.6749998f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, -0.05000017f, 10, 20, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, 0.6749998f, 20, 30, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, -0.05000017f, 30, 40, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, 0.6749998f, 40, 50, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 25, 0.0f, -1.624999f, -0.05000017f, 50, 60, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, -0.6749998f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, 0.05000017f, 10, 20, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, -0.6749998f, 20, 30, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, 0.05000017f, 30, 40, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, -0.6749998f, 40, 50, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 28, 0.0f, 1.624999f, 0.05000017f, 50, 60, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.4f, 0.0f, 0.0f, 1, 10, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.0f, 0.0f, 0.0f, 10, 20, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.4f, 0.0f, 0.0f, 20, 30, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.0f, 0.0f, 0.0f, 30, 40, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.4f, 0.0f, 0.0f, 40, 50, false, false);
                Avatar.addAvatarAnimationBoneMovement(angryAnimation, 14, 0.0f, 0.0f, 0.0f, 50, 60, false, false);

                // A jagged table of animation handles in three rows, holding five, two and two
                // choices. avatarRaceEndTransitionAmounts below has the same shape, so any
                // [row][choice] valid in one is valid in the other, and both need changing
                // together. The outer arrays must have at least three rows.
                avatarRaceEndAnimations[0] = new int[5];
                avatarRaceEndAnimations[0][0] = thumbsUpLeftAnimation;
                avatarRaceEndAnimations[0][1] = thumbsUpRightAnimation;
                avatarRaceEndAnimations[0][2] = avatarCelebratingLeftAnimation;
                avatarRaceEndAnimations[0][3] = avatarCelebratingRightAnimation;
                avatarRaceEndAnimations[0][4] = avatarCelebratingLeftAndRightAnimation;
                avatarRaceEndAnimations[1] = new int[2];
                avatarRaceEndAnimations[1][0] = shrugAnimation;
                avatarRaceEndAnimations[1][1] = headBackAnimation;
                avatarRaceEndAnimations[2] = new int[2];
                avatarRaceEndAnimations[2][0] = shakeHeadAnimation;
                avatarRaceEndAnimations[2][1] = angryAnimation;

                // All transition amounts are 15 except row 2, choice 0, which is 45. That is the
                // entry paired with shakeHeadAnimation, the 120-frame animation.
                avatarRaceEndTransitionAmounts[0] = new int[5];
                avatarRaceEndTransitionAmounts[0][0] = 15;
                avatarRaceEndTransitionAmounts[0][1] = 15;
                avatarRaceEndTransitionAmounts[0][2] = 15;
                avatarRaceEndTransitionAmounts[0][3] = 15;
                avatarRaceEndTransitionAmounts[0][4] = 15;
                avatarRaceEndTransitionAmounts[1] = new int[2];
                avatarRaceEndTransitionAmounts[1][0] = 15;
                avatarRaceEndTransitionAmounts[1][1] = 15;
                avatarRaceEndTransitionAmounts[2] = new int[2];
                avatarRaceEndTransitionAmounts[2][0] = 45;
                avatarRaceEndTransitionAmounts[2][1] = 15;

                // Registers three read handlers with Network, keyed by data type. Because this
                // happens inside the guarded block, each handler is registered once however many
                // cars are built. All three calls pass the same two boolean arguments.
                Network.addReadDataDelegateFunction((int)Network.DataType.CarData, receiveNetworkCarData, false, true);
                Network.addReadDataDelegateFunction((int)Network.DataType.LapData, receiveNetworkLapData, false, true);
                Network.addReadDataDelegateFunction((int)Network.DataType.RaceTimedOut, receiveRaceTimedOutData, false, true);
            }

            // Runs for every car. Each car gets its own GameModelManager entry built from the
            // shared shadow model, with lights off and the CastOnly shadow mode.
            shadowCar = GameModelManager.addModel(shadowCarModel, GameModel.Lights.Off, GameModel.ShadowMode.CastOnly);

            
            // Each car takes separate instances of the shared engine, skid and forcefield effects.
            // IsLooped is set straight after each one, because XNA throws if IsLooped is changed
            // once an instance has been played.
            carEngineSoundEffectInstance = Audio.getSoundEffectInstance(carEngineSoundEffect);
            carEngineSoundEffectInstance.IsLooped = true;

            carSkidSoundEffectInstance = Audio.getSoundEffectInstance(carSkidSoundEffect);
            carSkidSoundEffectInstance.IsLooped = true;

            forcefieldSoundEffectInstance = Audio.getSoundEffectInstance(forcefieldSoundEffect);
            forcefieldSoundEffectInstance.IsLooped = true;

            
            // Driver avatar. Car indexes 0 to 3 pass their own index, and every other value,
            // including -1 and anything from 4 up, passes -1; for example, car 2 passes 2 and car
            // 5 passes -1. The 0.175 argument is the same for both avatars, and setAvatarCarOffset
            // is passed as the callback.
            avatar = new Avatar(game,
                (index < 4) ? index : -1,
                0.175f,
                setAvatarCarOffset);
            // Adding the avatar to game.Components makes XNA's game loop update and draw it as a
            // component of its own, separate from the car.
            game.Components.Add(avatar);

            // The second avatar always passes -1 and has its own callback,
            // setNetworkAvatarCarOffset. Every construction therefore adds two avatar components
            // to the game, whatever the car's index.
            networkAvatar = new Avatar(game,
                -1,
                0.175f,
                setNetworkAvatarCarOffset);
            game.Components.Add(networkAvatar);
        }
    }
}
