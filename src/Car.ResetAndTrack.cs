/*
 * Puts a car back on its starting grid and lays out its on-screen race displays, runs the
 * per-frame update while a race is live, and answers track-geometry queries against the track's
 * collision records. Update skips all car logic unless a race is running and unpaused, and
 * otherwise hands off to updateCar. getTrackCollisionIndex must run before
 * setHeightAndDistanceFromCentreAndTrackAngle. The first stores the record index of the quad that
 * holds a point in trackCollisionIndex, and the second reads that index to interpolate height,
 * kerb and lateral distances. Each collision record is 10 floats; a quad spans one record and the
 * next one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace AvatarGrandPrix2
{
    public partial class Car : DrawableGameComponent
    {
        public Matrix[] wheelWorlds;
        public Matrix[] wheelWorldsWithoutRotation;
        Matrix[] wheelWorldsWithoutRotationOrCarSpin;
        /// <summary>
        /// One entry per lap, zeroed by resetCar; for human cars the matching lapTimesStrings
        /// entries are restored from originalLapTimesStrings at the same time.
        /// </summary>
        public long[] lapTimes;
        string[] lapTimesStrings;
        public float[] wheelHeights;
        /// <summary>
        /// Per-frame rev level in the 0 to 1 range, built at random by resetCar for CPU cars only;
        /// it must hold at least 289 entries, since the start ramp can reach index 288.
        /// </summary>
        float[] CPURevving;
        public float cosYaw;
        Vector3 cameraPosition;
        Vector3 cameraTarget;
        Matrix avatarSteeringWheelScale;
        Matrix networkAvatarSteeringWheelScale;
        /// <summary>
        /// Every entry is set to -1 by resetCar.
        /// </summary>
        public long[] ghostCar;
        public Vector2 carMapPositionOffset;

        public override void Update(GameTime gameTime)
        {
            // Any one of these conditions stops the car's own logic for the frame: not in game, an
            // inactive car, allHumanCarsFinishedCounter at -1, or paused holding anything other
            // than -1; the base component update still runs.
            if (Game1.gameState != Game1.GameState.InGame || carType == CarType.Inactive || Race.allHumanCarsFinishedCounter == -1 || Race.paused != -1)
            {
                base.Update(gameTime);
                return;
            }

            if (carType != CarType.Inactive)
            {
                updateCar(false, gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Returns the car to race-start state: grid position and heading, HUD layout for human
        /// players, lap and timing data, effects, network flags and avatar, a random rev profile
        /// for CPU cars, and silent sound instances. CPUSpeed, CPUSpeedChange and CPUSpeedMinimum
        /// are only stored here.
        /// </summary>
        public void resetCar(int gridPosition, float CPUSpeed, float CPUSpeedChange, float CPUSpeedMinimum, CarType carType, int cameraAngle)
        {
            this.carType = carType;
            this.cameraAngle = cameraAngle;

            // Even grid slots sit at x = 0.3 and odd slots at x = -0.3, one unit apart along z.
            // Forward, slot 0 is at (0.3, 0, 7.2) and slot 3 at (-0.3, 0, 4.2). Reverse mode
            // mirrors x and counts z up from 0.8, so slot 3 is at (0.3, 0, 3.8); the yaw of Pi set
            // below turns the car round to match.
            if (Race.reverseMode)
            {
                position = new Vector3((gridPosition % 2 == 0 ? 0.3f : -0.3f) * -1, 0, gridPosition + 0.8f);
            }
            else
            {
                position = new Vector3((gridPosition % 2 == 0 ? 0.3f : -0.3f), 0, 7.2f - gridPosition);
            }

            // Only human cars get HUD positions, laid out on a 1280 by 720 screen and pulled in by
            // the stored left and top screen offsets. The branch depends on how many cameras are
            // active: one full screen, two stacked halves chosen by index, or a quarter-screen
            // grid.
            if (carType == CarType.Human)
            {
                if (Camera.activeCameras == 1)
                {
                    racePositionPosition = new Vector2(TitleScreen.storageStructure.leftScreenOffset, TitleScreen.storageStructure.topScreenOffset) + racePositionCentre / 2;
                    endRacePositionPosition = new Vector2(240, TitleScreen.storageStructure.topScreenOffset + 90) + racePositionCentre;
                    racePositionScale = 0.5f;
                    endRacePositionScale = 1;
                    powerupPosition = new Vector2(1280 - TitleScreen.storageStructure.leftScreenOffset - 148, TitleScreen.storageStructure.topScreenOffset + 7);
                    powerupIconPosition = powerupPosition + new Vector2(11, 11) + powerupIconCentre;
                    powerupScale = 1;
                    powerupNameX = (int)powerupPosition.X - 1000000 - 575;
                    powerupNameY = (int)powerupPosition.Y + 120;
                    lapPositionX = -1000000 + 1;
                    lapPositionY = TitleScreen.storageStructure.topScreenOffset - 1000000 - 343;
                    timePositionX = 640 - (int)(Text.fonts[0].MeasureString("0:00.000").X / 2);
                    timePositionY = 720 - TitleScreen.storageStructure.topScreenOffset - 39;
                    // With a qualifying lap or a single-car race, the end-of-race info shares the
                    // lap display's X position.
                    endRaceInfoX = Race.qualifyingLap || Race.carsInThisRace == 1 ? lapPositionX : -1000000 + 201;
                    endRaceInfoY = TitleScreen.storageStructure.topScreenOffset + 161;
                    endRaceInfoFontSize = 1;
                    // Centres the wrong-way image on the full screen and raises it 15 pixels.
                    wrongWayPosition = new Vector2((1280 - wrongWayImage.Width) / 2, (720 - wrongWayImage.Height) / 2 - 15);
                    wrongWayScale = 1;
                    wrongWayTextX = lapPositionX;
                    wrongWayTextY = (int)wrongWayPosition.Y + 128;
                    wrongWayFontSize = 1;
                    startRaceGamerPictureScale = 2;
                    startRaceGamerPicture = new Vector2(640, 340);
                    startRaceGamerTagFontSize = 1;
                    startRaceGamerTagX = -1000000 + 1;
                    startRaceGamerTagY = (int)startRaceGamerPicture.Y - 1000000 - 274;
                    // The 150 by 150 minimap sits 8 pixels in from the left offset and 158 pixels
                    // above the bottom offset.
                    mapViewport = new Viewport(TitleScreen.storageStructure.leftScreenOffset + 8, 720 - TitleScreen.storageStructure.topScreenOffset - 158, 150, 150);
                }
                else if (Camera.activeCameras == 2)
                {
                    // In split screen, index 0 takes the top half, which starts at the top offset,
                    // and any other index takes the bottom half, which starts at y = 360.
                    racePositionPosition = new Vector2(TitleScreen.storageStructure.leftScreenOffset, index == 0 ? TitleScreen.storageStructure.topScreenOffset : 720 - 360) + racePositionCentre / 2;
                    endRacePositionPosition = new Vector2(350, index == 0 ? TitleScreen.storageStructure.topScreenOffset + 50 : 720 - 360 + 50) + racePositionCentre * 0.625f;
                    racePositionScale = 0.5f;
                    endRacePositionScale = 0.625f;
                    powerupPosition = new Vector2(1280 - TitleScreen.storageStructure.leftScreenOffset - 148, index == 0 ? TitleScreen.storageStructure.topScreenOffset + 7 : 720 - 360 + 7);
                    powerupIconPosition = powerupPosition + new Vector2(11, 11) + powerupIconCentre;
                    powerupScale = 1;
                    powerupNameX = (int)powerupPosition.X - 1000000 - 575;
                    powerupNameY = (int)powerupPosition.Y + 120;
                    lapPositionX = -1000000 + 1;
                    lapPositionY = index == 0 ? TitleScreen.storageStructure.topScreenOffset - 1000000 - 343 : -1000000 + 16;
                    timePositionX = 640 - (int)(Text.fonts[0].MeasureString("0:00.000").X / 2);
                    timePositionY = index == 0 ? 720 - 399 : 720 - TitleScreen.storageStructure.topScreenOffset - 39;
                    endRaceInfoX = Race.qualifyingLap ? lapPositionX : -1000000 + 151;
                    endRaceInfoY = index == 0 ? TitleScreen.storageStructure.topScreenOffset + 100 : 460;
                    endRaceInfoFontSize = 0;
                    // The image is drawn at half scale, so its half-size is used. Each result is
                    // the midpoint between the half's top-left corner and the image's centred
                    // position, which puts it roughly in the middle of that half.
                    wrongWayPosition = new Vector2((1280 - wrongWayImage.Width / 2) / 2, index == 0 ? (TitleScreen.storageStructure.topScreenOffset + 360 - wrongWayImage.Height / 2) / 2 : (720 - TitleScreen.storageStructure.topScreenOffset + 360 - wrongWayImage.Height / 2) / 2);
                    wrongWayScale = 0.5f;
                    wrongWayTextX = lapPositionX;
                    wrongWayTextY = (int)wrongWayPosition.Y + 64;
                    wrongWayFontSize = 0;
                    startRaceGamerPictureScale = 2;
                    startRaceGamerPicture = new Vector2(640, index == 0 ? (TitleScreen.storageStructure.topScreenOffset + 360) / 2 - 19 : 720 - (TitleScreen.storageStructure.topScreenOffset + 360) / 2 - 19);
                    startRaceGamerTagFontSize = 1;
                    startRaceGamerTagX = -1000000 + 1;
                    startRaceGamerTagY = (int)startRaceGamerPicture.Y - 1000000 - 274;
                    mapViewport = new Viewport(TitleScreen.storageStructure.leftScreenOffset + 8, index == 0 ? 720 - 360 - 158 : 720 - TitleScreen.storageStructure.topScreenOffset - 158, 150, 150);
                }
                else
                {
                    racePositionPosition = new Vector2(index % 2 == 0 ? TitleScreen.storageStructure.leftScreenOffset : 640, index <= 1 ? TitleScreen.storageStructure.topScreenOffset : 720 - 360) + racePositionCentre * 0.4f;
                    endRacePositionPosition = new Vector2(index % 2 == 0 ? TitleScreen.storageStructure.leftScreenOffset + 110 : 750, index <= 1 ? TitleScreen.storageStructure.topScreenOffset + 55 : 720 - 360 + 55) + racePositionCentre * 0.5f;
                    racePositionScale = 0.4f;
                    endRacePositionScale = 0.5f;
                    // The powerup box uses the opposite test from the other items: odd indices are
                    // measured from the right screen edge, while even indices go to the fixed x =
                    // 512.
                    powerupPosition = new Vector2(index % 2 == 1 ? 1280 - TitleScreen.storageStructure.leftScreenOffset - 128 : 512, index <= 1 ? TitleScreen.storageStructure.topScreenOffset + 7 : 720 - 360 + 7);
                    powerupIconPosition = powerupPosition + new Vector2(8.25f, 8.25f) + powerupIconCentre * 0.75f;
                    powerupScale = 0.75f;
                    powerupNameX = (int)powerupPosition.X - 1000000 - 594;
                    powerupNameY = (int)powerupPosition.Y + 88;
                    lapPositionX = index % 2 == 0 ? (TitleScreen.storageStructure.leftScreenOffset + 640) / 2 - 1000000 - 639 : (1280 - TitleScreen.storageStructure.leftScreenOffset + 640) / 2 - 1000000 - 639;
                    lapPositionY = index <= 1 ? TitleScreen.storageStructure.topScreenOffset - 1000000 - 348 : -1000000 + 11;
                    // The clock is centred in its quadrant by taking the quadrant's horizontal
                    // midpoint and subtracting half the measured width of a sample time string in
                    // font 0.
                    timePositionX = index % 2 == 0 ? (TitleScreen.storageStructure.leftScreenOffset + 640) / 2 - (int)(Text.fonts[0].MeasureString("0:00.000").X / 2) : (1280 - TitleScreen.storageStructure.leftScreenOffset + 640) / 2 - (int)(Text.fonts[0].MeasureString("0:00.000").X / 2);
                    timePositionY = index <= 1 ? 720 - 399 + 5 : 720 - TitleScreen.storageStructure.topScreenOffset - 39 + 5;
                    endRaceInfoX = Race.qualifyingLap ? lapPositionX : lapPositionX + 120;
                    endRaceInfoY = index <= 1 ? TitleScreen.storageStructure.topScreenOffset + 100 : 460;
                    endRaceInfoFontSize = 0;
                    wrongWayPosition = new Vector2(index % 2 == 0 ? (TitleScreen.storageStructure.leftScreenOffset + 640 - wrongWayImage.Width / 2) / 2 : (1280 - TitleScreen.storageStructure.leftScreenOffset + 640 - wrongWayImage.Width / 2) / 2, index <= 1 ? (TitleScreen.storageStructure.topScreenOffset + 360 - wrongWayImage.Height / 2) / 2 : (720 - TitleScreen.storageStructure.topScreenOffset + 360 - wrongWayImage.Height / 2) / 2);
                    wrongWayScale = 0.5f;
                    wrongWayTextX = lapPositionX;
                    wrongWayTextY = (int)wrongWayPosition.Y + 64;
                    wrongWayFontSize = 0;
                    startRaceGamerPictureScale = 2;
                    startRaceGamerPicture = new Vector2(index % 2 == 0 ? (TitleScreen.storageStructure.leftScreenOffset + 640) / 2 : 1280 - (TitleScreen.storageStructure.leftScreenOffset + 640) / 2, index <= 1 ? (TitleScreen.storageStructure.topScreenOffset + 360) / 2 - 19 : 720 - (TitleScreen.storageStructure.topScreenOffset + 360) / 2 - 19);
                    startRaceGamerTagFontSize = 1;
                    startRaceGamerTagX = (int)startRaceGamerPicture.X - 1000000 - 639;
                    startRaceGamerTagY = (int)startRaceGamerPicture.Y - 1000000 - 274;
                    mapViewport = new Viewport(index % 2 == 0 ? TitleScreen.storageStructure.leftScreenOffset + 8 : 648, index <= 1 ? 720 - 360 - 158 : 720 - TitleScreen.storageStructure.topScreenOffset - 158, 150, 150);
                }
            }

            // The map frame starts 3 pixels above and to the left of mapViewport. This runs for
            // every car, so a non-human car uses whatever viewport it already holds.
            mapBoxPosition = new Vector2(mapViewport.X - 3, mapViewport.Y - 3);

            lastPosition = position;
            pitch = 0;
            yaw = Race.reverseMode ? MathHelper.Pi : 0;
            roll = 0;

            autoDriveAfterRace = false;

            // The lap-times array keeps its length between races; only its contents are cleared,
            // and the display strings are restored only for human cars.
            for (int i = 0; i < lapTimes.Length; i++)
            {
                lapTimes[i] = 0;
                if (carType == CarType.Human)
                {
                    lapTimesStrings[i] = originalLapTimesStrings[i];
                }
            }
            lap = 0;
            lastCheckpoint = 2;
            time = 0;
            racePositionTransition = 0;
            // All three race-position fields start at the grid slot, so no position change is seen
            // on the first frame.
            racePosition = gridPosition;
            previousRacePosition = gridPosition;
            newRacePosition = gridPosition;
            lastTime = 0;
            yawTransition = 0;
            trackCollisionIndex = 0;
            currentDrift = 0;
            driftAmount = 0;
            driftFrames = 0;
            speedBoost = 1;
            speed = 0;
            endOfRaceCounter = 0;

            powerup = 0;
            turningAmount = 0;

            // In a qualifying lap only human cars get a shadow model, keyed by the car's index. In
            // other races every car gets one, with -1 passed.
            if (!Race.qualifyingLap || carType == CarType.Human)
            {
                GameModelManager.activateModel(shadowCar, Race.qualifyingLap ? index : -1);
            }
            
            questionMarkEffect = 0;
            invisibilityEffect = 0;
            lightningEffect = 0;
            forcefieldEffect = 0;
            revving = 0;
            maxRevsFrame = -1;
            startLineWheelspin = 0;
            brakeFrames = 0;
            lastMovementDrivingWrongWay = false;
            carHit = 0;
            carSpin = 0;
            shielded = false;
            lapFadeCounter = 0;
            endOfRaceLapViewTransition = 0;
            endOfRaceLapView = 0;
            completedLapsTime = 0;
            spinImmunity = 0;
            this.CPUSpeed = CPUSpeed;
            this.CPUSpeedChange = CPUSpeedChange;
            this.CPUSpeedMinimum = CPUSpeedMinimum;
            powerupComeOutOfScreen = 0;
            speedBoostAvatarMoveHeadBack = 0;
            avatarMagnetEffectAnimationDelay = 0;
            CPUOffLineAmount = 0;
            lapChangeCounter = 0;
            targetHeadTurn = 0;
            headTurn = 0;
            for (int i = 0; i < ghostCar.Length; i++)
            {
                ghostCar[i] = -1;
            }
            insanePowerupDelayCounter = 0;
            // Taken after pitch was reset to 0 above, so it also starts at 0.
            pitchBeforeSpin = pitch;
            afterCarSpin = 0;
            carMapPositionOffset = new Vector2(9999);
            moveTransition = Vector2.Zero;
            affectedByMagnet = false;

            networkCarSkidding = false;
            networkDataReceivedLastFrame = true;
            networkDriftYaw = 0;
            networkWaitingForOtherCars = 0;
            networkCarSpinning = false;
            networkCarTakingAHit = false;
            networkCarConnectedToNetwork = 0;

            // An Xbox Live tournament uses the network avatar and passes -1. Otherwise the local
            // avatar follows the same qualifying rule as the shadow model.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                networkAvatar.activate(null, null, -1);
                networkAvatar.setPose(avatarDrivingPositionPose);
            }
            else if (!Race.qualifyingLap || carType == CarType.Human)
            {
                avatar.activate(null, null, Race.qualifyingLap ? index : -1);
                avatar.setPose(avatarDrivingPositionPose);
            }

            // Builds the CPU start-line rev profile frame by frame. Random bumps come first, then
            // a linear climb over the 12 frames before a random turning point, then full revs from
            // that point on. Overlapping bumps add together, which is why a clamp runs last.
            if (carType == CarType.CPU)
            {
                // Random.Next excludes its upper bound, so the turning point lies between 230 and
                // 289, with between 15 and 19 bumps below.
                int turningPoint = UsefulStuff.random.Next(230, 290);
                for (int i = 0; i < CPURevving.Length; i++)
                {
                    CPURevving[i] = 0;
                }
                for (int bumps = UsefulStuff.random.Next(15, 20), i = 0; i < bumps; i++)
                {
                    // Each bump has a peak from 0.5 to 1.0 at a frame between 50 and turningPoint
                    // - 21. It rises over peak*10 frames before that frame and falls over peak*20
                    // frames after it. For a peak of 0.8 at frame 100, frames 92 to 99 climb from
                    // 0.0 to 0.7 and frames 100 to 115 fall from 0.8 to 0.05.
                    float bumpSize = (float)(UsefulStuff.random.NextDouble() * 0.5) + 0.5f;
                    int bumpFrame = UsefulStuff.random.Next(50, turningPoint - 20);
                    for (int j = bumpFrame - (int)(bumpSize * 10); j < bumpFrame; j++)
                    {
                        CPURevving[j] += bumpSize - (bumpFrame - j) / 10f;
                    }
                    for (int j = bumpFrame; j < bumpFrame + (int)(bumpSize * 20); j++)
                    {
                        CPURevving[j] += bumpSize - (j - bumpFrame) / 20f;
                    }
                }
                // Overwrites any bump values just before the turning point with a ramp from 0 up
                // to about 0.917 (11 * 0.08333).
                for (int i = turningPoint - 12; i < turningPoint; i++)
                {
                    CPURevving[i] = (i - (turningPoint - 12)) * 0.08333f;
                }
                for (int i = turningPoint; i < CPURevving.Length; i++)
                {
                    CPURevving[i] = 1;
                }
                for (int i = 0; i < CPURevving.Length; i++)
                {
                    CPURevving[i] = MathHelper.Clamp(CPURevving[i], 0, 1);
                }
            }

            // Each instance is started at zero volume.
            carEngineSoundEffectInstance.Volume = 0;
            carEngineSoundEffectInstance.Play();
            carSkidSoundEffectInstance.Volume = 0;
            carSkidSoundEffectInstance.Play();
            forcefieldSoundEffectInstance.Volume = 0;
            forcefieldSoundEffectInstance.Play();
        }

        /// <summary>
        /// The terminal velocity for the current engine class grows by one unit per 5000 of
        /// absolute drift, and the total is scaled by speedBoost. For example, a base of 1, a drift
        /// of -2500 and a boost of 1.5 give (1 + 0.5) * 1.5 = 2.25.
        /// </summary>
        float getTerminalVelocityAfterDrift()
        {
            return (terminalVelocity[Race.CC] + Math.Abs(driftAmount) / 5000) * speedBoost;
        }

        /// <summary>
        /// Looks for the quad that contains testPosition, searching outward from the last known
        /// record. If no quad within 20 quads either way contains the point, trackCollisionIndex
        /// becomes -1, and the method throws unless allowOffTrack is set.
        /// </summary>
        public void getTrackCollisionIndex(Vector2 testPosition, bool allowOffTrack)
        {
            // The search order follows the race direction. At offset 0 the inner loop runs once.
            // At each later offset it runs twice: ahead then behind going forward, or behind then
            // ahead in reverse mode.
            int fromWhichEnd = Race.reverseMode ? -1 : 1;
            for (int quadOffset = 0; quadOffset <= 20; quadOffset++)
            {
                int startCheckingForward = fromWhichEnd;
                while (startCheckingForward != (quadOffset == 0 ? -fromWhichEnd : -fromWhichEnd * 3))
                {
                    // Records are 10 floats apart, so an offset of k quads moves 10 * k. The ring
                    // holds Length - 10 entries because the last quad also reads the 10 floats
                    // after its own record, and a single add or subtract wraps the lap. For
                    // example, with Length 1010 and index 5, stepping 20 back gives -15, then 985.
                    int currentTrackCollisionIndex = trackCollisionIndex + quadOffset * startCheckingForward * 10;
                    if (currentTrackCollisionIndex < 0)
                    {
                        currentTrackCollisionIndex += TrackConstants.trackCollision[Race.track].Length - 10;
                    }
                    else if (currentTrackCollisionIndex >= TrackConstants.trackCollision[Race.track].Length - 10)
                    {
                        currentTrackCollisionIndex -= TrackConstants.trackCollision[Race.track].Length - 10;
                    }
                    // Corners are the x and z pairs at offsets 0/2 and 3/5 of this record and
                    // 10/12 and 13/15 of the next; offsets 1, 4, 11 and 14 hold the matching
                    // heights.
                    if (UsefulStuff.pointIn2DQuad(
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 0],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 2],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 3],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 5],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 10],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 12],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 13],
                        TrackConstants.trackCollision[Race.track][currentTrackCollisionIndex + 15],
                        testPosition.X, testPosition.Y))
                    {
                        // The match is kept as the start point for the next search.
                        trackCollisionIndex = currentTrackCollisionIndex;
                        return;
                    }
                    startCheckingForward -= fromWhichEnd * 2;
                }
            }
            trackCollisionIndex = -1;

            if (!allowOffTrack)
            {
                throw new Exception("BS: Track collision off track!");
            }
        }

        /// <summary>
        /// Bilinear blend of four corner heights. Point1 and point3 are mixed by the first fraction
        /// and weighted by the second; point2 and point4 are mixed the same way and weighted by 1
        /// minus the second. For example, heights 0, 4, 2, 6 with fractions 0.5 and 0.25 give 1 *
        /// 0.25 + 5 * 0.75 = 4.
        /// </summary>
        static float heightInTrackQuad(float point1Y, float point2Y, float point3Y, float point4Y, float percentageForwardBackward, float percentageLeftRight)
        {
            return (point1Y * (1 - percentageForwardBackward) + point3Y * percentageForwardBackward) * percentageLeftRight +
                (point2Y * (1 - percentageForwardBackward) + point4Y * percentageForwardBackward) * (1 - percentageLeftRight);
        }

        /// <summary>
        /// Needs trackCollisionIndex from a successful getTrackCollisionIndex. Projects
        /// testPosition onto the quad's two cross edges along the centre-line direction, and uses
        /// the split between those edges to interpolate edge widths, kerb rise and height. Wheels
        /// only get height and onKerb; the car also gets distance and side fields.
        /// </summary>
        public void setHeightAndDistanceFromCentreAndTrackAngle(Vector2 testPosition, bool carNotWheels)
        {
            // Record n * 10 pairs with centre point n, so the quad runs from centre point n to n +
            // 1.
            int centrePointIndexInt = trackCollisionIndex / 10;
            Vector2 forwardsVector = TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt + 1] - TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt];
            // Both intersections treat the lines as unbounded. Each is the point where a line
            // through testPosition, parallel to the centre segment, crosses the quad's first or
            // second cross edge.
            Vector2 centrePointForwardsLine = getLineIntersection(testPosition.X, testPosition.Y, testPosition.X - forwardsVector.X, testPosition.Y - forwardsVector.Y,
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 0], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 2], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 3], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 5]);
            Vector2 centrePointBackwardsLine = getLineIntersection(testPosition.X, testPosition.Y, testPosition.X + forwardsVector.X, testPosition.Y + forwardsVector.Y,
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 10], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 12], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 13], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 15]);
            float dist1 = Vector2.Distance(centrePointForwardsLine, testPosition);
            float dist2 = Vector2.Distance(centrePointBackwardsLine, testPosition);
            // The fraction is 0 on the first edge and 1 on the second. For example, 3 units to the
            // first edge and 1 to the second give 0.75. If both distances are 0 the result is 0/0,
            // which is NaN and is replaced by the midpoint.
            float percentageBetweenForwardLine = dist1 / (dist1 + dist2);
            if (float.IsNaN(percentageBetweenForwardLine))
            {
                percentageBetweenForwardLine = 0.5f;
            }
            // Tests whether the point lies in the half of the quad between the corners at offsets
            // 0/2 and the drivable centre line. The second test below uses the plain centre points
            // and only sets the sign of the lateral distance.
            bool pointInsideFirstHalf = UsefulStuff.pointIn2DQuad(
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 0], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 2], TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt].X, TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt].Y,
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 10], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 12], TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt + 1].X, TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt + 1].Y,
                testPosition.X, testPosition.Y);
            bool pointInsideEitherHalf = UsefulStuff.pointIn2DQuad(
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 0], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 2], TrackConstants.centrePoints[Race.track][centrePointIndexInt].X, TrackConstants.centrePoints[Race.track][centrePointIndexInt].Y,
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 10], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 12], TrackConstants.centrePoints[Race.track][centrePointIndexInt + 1].X, TrackConstants.centrePoints[Race.track][centrePointIndexInt + 1].Y,
                testPosition.X, testPosition.Y);
            float percentageBetweenBackwardsLine = 1 - percentageBetweenForwardLine;
            // Offsets 6 to 9 of each record hold the drivable left and right limits and the left
            // and right edge distances. Each is blended from this record and the next by the
            // forward fraction.
            float drivableLeft = TrackConstants.trackCollision[Race.track][trackCollisionIndex + 6] * percentageBetweenBackwardsLine + TrackConstants.trackCollision[Race.track][trackCollisionIndex + 16] * percentageBetweenForwardLine;
            float drivableRight = TrackConstants.trackCollision[Race.track][trackCollisionIndex + 7] * percentageBetweenBackwardsLine + TrackConstants.trackCollision[Race.track][trackCollisionIndex + 17] * percentageBetweenForwardLine;
            float leftEdgeDist = TrackConstants.trackCollision[Race.track][trackCollisionIndex + 8] * percentageBetweenBackwardsLine + TrackConstants.trackCollision[Race.track][trackCollisionIndex + 18] * percentageBetweenForwardLine;
            float rightEdgeDist = TrackConstants.trackCollision[Race.track][trackCollisionIndex + 9] * percentageBetweenBackwardsLine + TrackConstants.trackCollision[Race.track][trackCollisionIndex + 19] * percentageBetweenForwardLine;
            // Turns the signed distance from the centre line into a 0 to 1 fraction across the
            // track. For example, with left and right edge distances of 4, a distance of +2 gives
            // (2 + 4) / 8 = 0.75, 0 gives 0.5 and -4 gives 0. A value of 1 puts full weight on the
            // heights at offsets 1 and 11.
            float percentageForwardBackward = ((Vector2.Distance(centrePointForwardsLine, TrackConstants.centrePoints[Race.track][centrePointIndexInt]) * percentageBetweenBackwardsLine +
                Vector2.Distance(centrePointBackwardsLine, TrackConstants.centrePoints[Race.track][centrePointIndexInt + 1]) * percentageBetweenForwardLine) * (pointInsideEitherHalf ? 1 : -1)
                + (leftEdgeDist + rightEdgeDist) / 2) / (leftEdgeDist + rightEdgeDist);
            float distanceFromDrivableCentre = Vector2.Distance(centrePointForwardsLine, TrackConstants.originalTrackCentrePoints[Race.track][centrePointIndexInt]) * percentageBetweenBackwardsLine +
                Vector2.Distance(centrePointBackwardsLine, TrackConstants.originalTrackCentrePoints[Race.track][centrePointIndexInt + 1]) * percentageBetweenForwardLine; // Have to use actual rather than drivable as adjustments could make it seem off kerb
            // The kerb limit used is the drivable left limit on the first-half side and the
            // drivable right limit on the other.
            onKerb = pointInsideFirstHalf ? distanceFromDrivableCentre > drivableLeft : distanceFromDrivableCentre > drivableRight;

            // Adds the kerb rise to the blended track height. The distance past the drivable limit
            // is capped at kerbWidth and scaled by kerbRatio; for example, 0.5 past the limit with
            // kerbWidth 1 adds 0.5 * kerbRatio.
            height = heightInTrackQuad(
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 1], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 4],
                TrackConstants.trackCollision[Race.track][trackCollisionIndex + 11], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 14],
                percentageBetweenForwardLine, percentageForwardBackward) + (pointInsideFirstHalf
                ? MathHelper.Clamp(distanceFromDrivableCentre - drivableLeft, 0, kerbWidth) : MathHelper.Clamp(distanceFromDrivableCentre - drivableRight, 0, kerbWidth)) * kerbRatio;

            if (carNotWheels)
            {
                percentageThroughQuad = percentageBetweenForwardLine;
                // Only CPU cars and cars driving themselves after the race get distanceFromCentre
                // refreshed here; other cars keep their previous value.
                if (carType == Car.CarType.CPU || autoDriveAfterRace)
                {
                    distanceFromCentre = Vector2.Distance(centrePointForwardsLine, TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt]) * (1 - percentageThroughQuad) +
                        Vector2.Distance(centrePointBackwardsLine, TrackConstants.drivableCentrePoints[Race.track][centrePointIndexInt + 1]) * percentageThroughQuad;
                }
                // Distance to the track edge on the car's side, blended along the quad in the same
                // way as the other values: the corners at offsets 0/2 and 10/12 on the first-half
                // side, and 3/5 and 13/15 otherwise.
                distanceFromEdge = pointInsideFirstHalf ? Vector2.Distance(centrePointForwardsLine,
                    new Vector2(TrackConstants.trackCollision[Race.track][trackCollisionIndex + 0], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 2])) * (1 - percentageThroughQuad)
                    + Vector2.Distance(centrePointBackwardsLine,
                    new Vector2(TrackConstants.trackCollision[Race.track][trackCollisionIndex + 10], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 12])) * percentageThroughQuad
                    : Vector2.Distance(centrePointForwardsLine,
                    new Vector2(TrackConstants.trackCollision[Race.track][trackCollisionIndex + 3], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 5])) * (1 - percentageThroughQuad)
                    + Vector2.Distance(centrePointBackwardsLine,
                    new Vector2(TrackConstants.trackCollision[Race.track][trackCollisionIndex + 13], TrackConstants.trackCollision[Race.track][trackCollisionIndex + 15])) * percentageThroughQuad;
                // Reverse mode flips which half counts as the right-hand side.
                onRightSideOfTrack = Race.reverseMode ? !pointInsideFirstHalf : pointInsideFirstHalf;
            }
        }

        static Vector2 getLineIntersection(float line1X1, float line1Y1, float line1X2, float line1Y2, float line2X1, float line2Y1, float line2X2, float line2Y2)
        {
            float t =
                ((line2X2 - line2X1) * (line1Y1 - line2Y1) - (line2Y2 - line2Y1) * (line1X1 - line2X1)) /
                ((line2Y2 - line2Y1) * (line1X2 - line1X1) - (line2X2 - line2X1) * (line1Y2 - line1Y1));
            return new Vector2
            (
                t * (line1X2 - line1X1) + line1X1,
                t * (line1Y2 - line1Y1) + line1Y1
            );
        }
    }
}
