#region File Description
//-----------------------------------------------------------------------------
// Car.UpdateCar.cs
//
// This class represents a car in the race. It is responsible for actually
// moving the car, and has code for all the gameplay behaviors of the car,
// such as spinning, powerups, and so on. It is capable of using the real-
// time input capabilities of an Xbox 360 controller.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace AvatarGrandPrix2
{
    /// <summary>
    /// A drawable game component that represents a car in our game.
    /// </summary>
    public partial class Car : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region New car logic function

        /// <summary>
        /// This is where most of the action happens; this one function is responsible
        /// for updating every car in our game.
        /// It turns the car, varies acceleration, updates the engine sound
        /// appropriately, calculates which car is in which place and all of the
        /// AI intelligence which controls how the CPU cars respond, and so on.
        /// </summary>
        /// <param name="manualCall">Is the function being manually called?</param>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public void updateCar(bool manualCall, GameTime gameTime)
        {
            // Steering input for this frame, in the range -1 to 1. It stays 0 for CPU and network
            // cars, and for a human who is hit, spinning or paused, because only the human racing
            // branch assigns it.
            float analogueStick = 0.0f;

            // Defaults for cars whose branch does not set them. The speed integration below only
            // runs once the race has started, so the true default has no effect during the
            // countdown.
            bool accelerating = true, braking = false;

            // Network cars skip all local timing, lap, hit and spin bookkeeping, because their
            // state comes from received packets and from the dead reckoning further down.
            if (carType != CarType.NetworkPlayer)
            {
                // Between frames yaw holds the base heading. The drawn body faces yaw +
                // driftAmount/100 - yawTransition. That offset is added here, taken off again at
                // the first wheel sample, put back after the wheel loop, and the drift part is
                // removed at the end, so the base heading is what carries over to the next frame.
                yaw += driftAmount / 100.0f - yawTransition;

                // The race clock runs only while the car is still racing. It adds game-time ticks
                // (100 ns units) once the race has started. lastTime keeps the previous value so a
                // lap crossing can be placed between two frames.
                if (lap <= Race.totalLaps && endOfRaceCounter == 0)
                {
                    lastTime = time;
                    if (Race.raceStarted)
                        time += gameTime.ElapsedGameTime.Ticks;
                }
                else
                {
                    // Once the car has finished, endOfRaceCounter drives the orbiting camera and
                    // the avatar reactions. The first increment always happens, and after that the
                    // counter pauses while a hit is playing.
                    if (endOfRaceCounter == 0 || carHit == 0)
                        endOfRaceCounter++;
                    // The first finishing time, or any faster one, becomes the winning time. That
                    // value arms the time cap for cars still racing. Qualifying laps never set it.
                    if (Race.winningRaceTime < 0 || time < Race.winningRaceTime)
                    {
                        if (!Race.qualifyingLap)
                            Race.winningRaceTime = time;
                    }
                    // A negative value means unset, so only the first human finishing time of a
                    // track-record attempt is kept.
                    if (Race.trackRecordAttempt && Race.potentialGhostCarTime < 0 && carType == CarType.Human)
                        Race.potentialGhostCarTime = time;
                }
                // Wheelspin after a poor start counts down to 0. While it is positive,
                // acceleration is halved and skid marks are drawn.
                if (startLineWheelspin > 0)
                    startLineWheelspin--;
                
                // Delay counter that counts down to 0 here and is read elsewhere.
                if (avatarMagnetEffectAnimationDelay > 0)
                    avatarMagnetEffectAnimationDelay--;
                
                // affectedByMagnet is a one-frame flag. It is consumed here, emitting one blue
                // spark that drifts with half of the car's movement.
                if (affectedByMagnet)
                {
                    ParticleEngine3D.addParticle(blueSparkParticle, position, 0.05f, 0.05f, 0.05f, 1.0f, -1, carPositionChange() / 2.0f);
                    affectedByMagnet = false;
                }
                // During the race lapFadeCounter climbs to 30. On finishing, a value below 30 is
                // mirrored about 30 (for example 20 becomes 40), so the fade continues toward 60
                // from the matching point instead of jumping.
                if (lap > Race.totalLaps && lapFadeCounter < 30)
                    lapFadeCounter = 60 - lapFadeCounter;
                if ((lap > 0 && lapFadeCounter < 30) || (lap > Race.totalLaps && lapFadeCounter < 60))
                    lapFadeCounter++;

                // Player one pressing Start, after every human has been finished for at least 60
                // frames, sets the shared counter to -60.
                if (!manualCall && index == 0 && Race.allHumanCarsFinishedCounter >= 60 && Input.stateStart(true, 0))
                    Race.allHumanCarsFinishedCounter = -60;
                // After the race a human can browse per-lap views with the shoulder buttons, but
                // only when there are more than 3 laps. Right starts a 15-frame transition that
                // advances the lap at its end. Left steps back at once, adding totalLaps-1 modulo
                // totalLaps (with 5 laps, lap 0 becomes 4), and then runs the transition back to
                // 0.
                if (!manualCall && carType == CarType.Human && autoDriveAfterRace && Race.totalLaps > 3)
                {
                    if (endOfRaceLapViewTransition == 0)
                    {
                        if (Input.stateRightShoulder(false, index))
                            endOfRaceLapViewTransition = 1;
                        else if (Input.stateLeftShoulder(false, index))
                        {
                            endOfRaceLapViewTransition = -1;
                            endOfRaceLapView = (endOfRaceLapView + (Race.totalLaps - 1)) % Race.totalLaps;
                        }
                    }
                    else
                        endOfRaceLapViewTransition += Math.Sign(endOfRaceLapViewTransition);
                    // A transition reaching ±15 ends it. Only the rightward direction changes the
                    // lap at this point, because the leftward step was already applied when the
                    // button was pressed.
                    if (endOfRaceLapViewTransition >= 15)
                    {
                        endOfRaceLapView = (endOfRaceLapView + 1) % Race.totalLaps;
                        endOfRaceLapViewTransition = 0;
                    }
                    else if (endOfRaceLapViewTransition <= -15)
                        endOfRaceLapViewTransition = 0;
                }
                
                // While carHit counts down, fixed per-frame increments tumble the car's pitch, yaw
                // and roll.
                if (carHit > 0)
                {
                    carHit--;
                    pitch += carHitPitchChange;
                    yaw += carHitYawChange;
                    roll += carHitRollChange;
                }
                if (spinImmunity > 0)
                    spinImmunity--;
                // A spin turns yaw by a fixed step every frame and makes the pad rumble. When the
                // spin ends, 60 frames of spin immunity follow. afterCarSpin counts frames since
                // the last spin, and the pitch and camera blending below use it.
                if (carSpin > 0)
                {
                    carSpin--;
                    yaw += carSpinOrientationFrameChange;
                    if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
                        Input.setControllerVibration(index, 0.1f, Input.ControllerVibration.Both);
                    if (carSpin == 0)
                        spinImmunity = 60;
                }
                else
                    afterCarSpin++;
            }

            // Powerup and effect timers only advance on regular calls. A manual call clears the
            // timed effects instead.
            if (!manualCall)
            {
                if (powerupComeOutOfScreen > 0)
                    powerupComeOutOfScreen--;
                // powerup works as a counter. Values 1 to 59 count up during the selection roll.
                // At 60 a powerup is assigned. Values 100 to 999 are a held powerup that can be
                // deployed. Values from 1000 count up and drop to 0 once the last two digits reach
                // 30, for example 1000 becomes 1030 after 30 frames and is then cleared.
                if ((powerup > 0 && powerup < 60) || powerup >= 1000)
                    powerup++;
                if (powerup == 60)
                {
                    // The intro forces a scripted powerup type, and -1 is passed otherwise.
                    // powerupComeOutOfScreen starts a 20-frame countdown.
                    Powerups.assignPowerup(originalIndex, Intro.playingIntro ? Intro.getForcedPowerupType() : -1);
                    powerupComeOutOfScreen = 20;
                }
                else if (powerup >= 1000 && (powerup % 100) == 30)
                    powerup = 0;
                if (questionMarkEffect > 0)
                {
                    questionMarkEffect--;
                    if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
                        Input.setControllerVibration(index, 0.1f, Input.ControllerVibration.Both);
                }
                // Invisibility counts down. At 39 the reappear animation starts, at 30 the car is
                // drawn again, and at 0 the shadow comes back. In qualifying only the human's
                // shadow is restored, and it is passed the car index.
                if (invisibilityEffect > 0)
                {
                    invisibilityEffect--;
                    if (invisibilityEffect == 39)
                    {
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            networkAvatar.startAnimation(avatarVisibleAnimation, 2, Avatar.AvatarAnimationType.PlayImmediately);
                        else
                            avatar.startAnimation(avatarVisibleAnimation, 2, Avatar.AvatarAnimationType.PlayImmediately);
                    }
                    if (invisibilityEffect == 30)
                        makeCarVisible();
                    else if (invisibilityEffect == 0)
                    {
                        if (!Race.qualifyingLap || carType == CarType.Human)
                            GameModelManager.activateModel(shadowCar, Race.qualifyingLap ? index : -1);
                    }
                }
                // Lightning puts two particles on opposite sides of a circle of radius 0.3 that
                // turns once every 15 frames of the countdown. Both particles move with the car's
                // last displacement so they keep pace with it.
                if (lightningEffect > 0)
                {
                    float lightningSpark = (float)(Math.Sin((lightningEffect / 15.0f) * MathHelper.TwoPi) * (0.1f + 0.2f));
                    float lightningSpark2 = (float)(Math.Cos((lightningEffect / 15.0f) * MathHelper.TwoPi) * (0.1f + 0.2f));
                    Vector3 lightningMovement = position - lastPosition;
                    ParticleEngine3D.addParticle(Car.lightningParticle, position + new Vector3(lightningSpark, 0.25f, lightningSpark2), 0.05f, 0.005f, 0.05f, 1.0f, -1, lightningMovement);
                    ParticleEngine3D.addParticle(Car.lightningParticle, position + new Vector3(-lightningSpark, 0.25f, -lightningSpark2), 0.05f, 0.005f, 0.05f, 1.0f, -1, lightningMovement);
                    lightningEffect--;
                }
                // While the forcefield runs, its sound volume follows the engine volume. It is
                // muted if applyForcefieldEffect has just run the effect down to 0.
                if (forcefieldEffect > 0)
                {
                    applyForcefieldEffect();
                    forcefieldSoundEffectInstance.Volume = forcefieldEffect == 0 ? 0.0f : carEngineSoundEffectInstance.Volume;
                }
                if (lapChangeCounter > 0)
                    lapChangeCounter--;
            }
            else
            {
                // A manual call cancels every timed effect so that no effect keeps running across
                // it.
                questionMarkEffect = invisibilityEffect = lightningEffect = forcefieldEffect = 0;
            }
            
            // Human control only applies while racing. After the race, autoDriveAfterRace sends a
            // human car through the CPU branch.
            if (carType == CarType.Human && !autoDriveAfterRace)
            {
                // Once frame 200 is reached, the left shoulder cycles through the three camera
                // angles 0, 1 and 2.
                if (Race.frameCounter >= 200 && !autoDriveAfterRace && Input.stateLeftShoulder(true, index) && !Race.networkPaused)
                    cameraAngle = (cameraAngle + 1) % 3;
                // Before the start, the player revs the engine. The target comes from the A button
                // or from the right trigger, depending on the gamer profile's
                // AccelerateWithButtons setting, and is 0 while hit, spinning or paused.
                if (!Race.raceStarted)
                {
                    float targetRevving = (carHit > 0 || carSpin > 0 || Race.networkPaused ? 0.0f : (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])].GameDefaults.AccelerateWithButtons ? (Input.stateA(false, index) ? 1 : 0) : Input.amountRightTrigger(index)));
                    int i;
                    // The two loops share the counter i, so revving can rise by at most 20 steps
                    // of 0.005 (0.1) per frame. It can only fall with the steps the first loop
                    // left unused below 10, at most 0.05 per frame.
                    for (i = 0; i < 20 && revving < targetRevving; i++)
                        revving += 0.005f;
                    for (; i < 10 && revving > targetRevving; i++)
                        revving -= 0.005f;
                    revving = MathHelper.Clamp(revving, 0.0f, 1.0f);
                    // maxRevsFrame records the frame on which revving first passed 0.9, and is
                    // reset to -1 whenever revving drops back to 0.9 or below.
                    if (maxRevsFrame == -1 && revving > 0.90f)
                        maxRevsFrame = Race.frameCounter;
                    else if (revving <= 0.90f)
                        maxRevsFrame = -1;
                }
                else
                {
                    // Accelerate and brake come from buttons or from triggers pressed past
                    // halfway, depending on the profile. Both are false while hit, spinning or
                    // paused.
                    accelerating = (carHit <= 0 && carSpin <= 0 && !Race.networkPaused &&
                        (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])].GameDefaults.AccelerateWithButtons ? Input.stateA(false, index) : Input.amountRightTrigger(index) > 0.5f));
                    braking = (carHit <= 0 && carSpin <= 0 && !Race.networkPaused &&
                        (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])].GameDefaults.BrakeWithButtons ? Input.stateB(false, index) : Input.amountLeftTrigger(index) > 0.5f));
                    if (carHit == 0 && carSpin == 0 && !Race.networkPaused)
                    {
                        // Steering comes from the first source that gives a value: the left stick,
                        // then the right stick, then the d-pad at full lock.
                        analogueStick = Input.amountLeftThumbstickX(index);
                        if (analogueStick == 0)
                        {
                            analogueStick = Input.amountRightThumbstickX(index);
                        }

                        if (analogueStick == 0)
                        {
                            if (Input.stateDPadLeft(false, index))
                            {
                                analogueStick = -1.0f;
                            }
                            else if (Input.stateDPadRight(false, index))
                            {
                                analogueStick = 1.0f;
                            }
                        }


                    }
                    else
                        analogueStick = 0;
                    // Mirror mode flips the track, so steering is negated to match.
                    analogueStick *= (Race.mirrorMode ? -1 : 1);
                    // A drift starts when accelerate and brake are both held at half terminal
                    // speed or more, with the stick at least half over and no drift already
                    // running. Its direction is the sign of the stick. A drift ends when the brake
                    // is released or speed falls below half. Holding both outside a drift counts
                    // as accelerating only.
                    if (accelerating && braking && speed >= terminalVelocity[Race.CC] / 2.0f && Math.Abs(analogueStick) >= 0.5f && currentDrift == 0)
                        currentDrift = Math.Sign(analogueStick);
                    else
                    {
                        if (currentDrift != 0 && (!braking || speed < terminalVelocity[Race.CC] / 2.0f))
                            currentDrift = 0;
                        else if (accelerating && braking)
                            braking = false;
                    }
                    // Drift target example: drifting right with the stick at 1 gives (1 + 1.5) *
                    // 24 = 60. With the stick at -0.5 it gives 24. So the stick adjusts the
                    // drift's strength without reversing it.
                    float targetDriftAmount;
                    if (currentDrift == 1)
                        targetDriftAmount = (analogueStick + 1.5f) * 24.0f;
                    else if (currentDrift == -1)
                        targetDriftAmount = (analogueStick - 1.5f) * 24.0f;
                    else
                    {
                        targetDriftAmount = 0.0f;
                        // Outside a drift, the stick adds to turningAmount a little each frame
                        // (full lock adds 1/650). The clamp and decay below limit the total.
                        turningAmount -= analogueStick / 650.0f;
                    }
                    // driftAmount moves 10% of the way toward its target each frame.
                    driftAmount = driftAmount * 0.9f + targetDriftAmount * 0.1f;
                    // While drifting, turning follows the drift amount directly. For example, a
                    // driftAmount of 60 gives turningAmount = -60 * 45/80000 = -0.03375.
                    if (currentDrift != 0)
                        turningAmount = -driftAmount * (45.0f / 80000.0f);

                    // A held powerup (100 to 999) is fired on a fresh press of the right trigger
                    // or A, whichever accelerate does not use, as long as the car is not hit and
                    // the game is not paused.
                    if (powerup >= 100 & powerup < 1000 && carHit == 0
                        && (Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])].GameDefaults.AccelerateWithButtons ? Input.stateRightTrigger(true, index) : Input.stateA(true, index)) && !Race.networkPaused)
                    {
                        Powerups.deployPowerup(originalIndex);
                        deactivatePowerup();
                    }
                }
            }
            else if (carType != CarType.NetworkPlayer) //The rest of this method is CPU
            {
                // CPU revving is read from a per-frame table. The frame index is capped at the
                // table's last entry, so the table's final value holds for any later countdown
                // frame.
                if (!Race.raceStarted)
                {
                    revving = CPURevving[(int)Math.Min(Race.frameCounter, CPURevving.Length - 1)];
                    if (maxRevsFrame == -1 && revving > 0.90f)
                        maxRevsFrame = Race.frameCounter;
                    else if (revving <= 0.90f)
                        maxRevsFrame = -1;
                }
                else
                {
                    // After the race, the CPU's offset from the racing line decays 2.5% per frame
                    // and snaps to 0 once it is smaller than one random step. During the race it
                    // does a random walk, clamped to ±CPUOffLineRange.
                    if (autoDriveAfterRace && CPUOffLineAmount != 0.0f)
                    {
                        CPUOffLineAmount *= 0.975f;
                        if (Math.Abs(CPUOffLineAmount) < CPUOffLineRandomChange)
                            CPUOffLineAmount = 0.0f;
                    }
                    else if (!autoDriveAfterRace && !Intro.playingIntro)
                        CPUOffLineAmount = MathHelper.Clamp(CPUOffLineAmount + (float)(((UsefulStuff.random.NextDouble() * 2.0) - 1.0) * CPUOffLineRandomChange), -CPUOffLineRange, CPUOffLineRange);
                    // A CPU car only accelerates when it is neither hit nor spinning. The checks
                    // below can still turn acceleration off.
                    accelerating = (carHit == 0 && carSpin == 0);
                    // The CPU looks ahead by moving its position 1.5 units along its heading and
                    // sampling the track there. The real position and collision index are put back
                    // afterwards, so only the sampled values carry over.
                    float currentPositionX = position.X, currentPositionZ = position.Z;
                    int originalTrackCollisionIndex = trackCollisionIndex;
                    if (!autoDriveAfterRace)
                    {
                        position.X += (float)(Math.Sin(yaw) * 1.5f);
                        position.Z += (float)(Math.Cos(yaw) * 1.5f);
                        getTrackCollisionIndex(new Vector2(position.X, position.Z), true);
                        // A look-ahead point off the track makes the CPU lift off if it is above a
                        // tenth of terminal speed. The sample then falls back to the current
                        // position.
                        if (trackCollisionIndex == -1)
                        {
                            if (speed > terminalVelocity[Race.CC] / 10.0f)
                                accelerating = false;
                            trackCollisionIndex = originalTrackCollisionIndex;
                            position.X = currentPositionX;
                            position.Z = currentPositionZ;
                        }
                    }
                    // This fills distanceFromCentre and onRightSideOfTrack, from the look-ahead
                    // point when it was on the track and from the current position otherwise. The
                    // steering below reads both.
                    setHeightAndDistanceFromCentreAndTrackAngle(new Vector2(position.X, position.Z), true);
                    position.X = currentPositionX;
                    position.Z = currentPositionZ;
                    trackCollisionIndex = originalTrackCollisionIndex;
                    if (carSpin == 0 && carHit == 0)
                    {
                        // The target heading is the interpolated track angle for this block of 10
                        // collision entries, plus the line offset. Beyond 0.2 from the centre it
                        // adds a quarter of that distance, with its sign set by which side the car
                        // is on.
                        float targetYaw = (Race.reverseMode ? TrackConstants.trackAnglesInterpolatedReverse[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesInterpolated[Race.track][trackCollisionIndex / 10]) + CPUOffLineAmount;
                        if (distanceFromCentre > 0.2f)
                            targetYaw += (distanceFromCentre / 4.0f) * (onRightSideOfTrack ? 1 : -1);
                        bool powerupChangeTargetYaw = false;
                        if (!autoDriveAfterRace && invisibilityEffect <= 30)
                        {
                            // Checks powerup rows 1 and 2, three entries each, in states 1 to 899.
                            // When the car is closing on one within 2.1 units, an offset of up to
                            // 0.6 is added to targetYaw, signed by that item's side. The size of
                            // the offset depends on the distance through UsefulStuff.transition.
                            for (int i = 1; i <= 2; i++)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    if (Powerups.powerupsState[i, j] > 0 && Powerups.powerupsState[i, j] < 900)
                                    {
                                        float distance = Vector3.Distance(position, Powerups.powerupPositions[i, j]);
                                        // The second distance is measured from where the car will
                                        // be after one more frame at its current speed. A smaller
                                        // value there means the car is approaching the item.
                                        float oldDistance = Vector3.Distance(position + new Vector3(sinYaw * speed, 0.0f, cosYaw * speed), Powerups.powerupPositions[i, j]);
                                        if (distance > oldDistance && distance < 2.1f)
                                        {
                                            targetYaw += UsefulStuff.transition(2099, 0, (int)(distance * 1000), false, false, 0.6f) * (Powerups.powerupOnRightSideOfTrack[i, j] ? 1 : -1);
                                            powerupChangeTargetYaw = true;
                                        }
                                    }
                                }
                            }
                        }
                        // When the heading error is above 0.2 rad and speed is above 60% of
                        // terminal, the CPU lifts off for the corner, unless the error comes from
                        // steering around a powerup.
                        float changeInYaw = angleDifference(yaw, targetYaw);
                        if (!powerupChangeTargetYaw && Math.Abs(changeInYaw) > 0.2f && speed > terminalVelocity[Race.CC] * 0.6f && !autoDriveAfterRace && speed > terminalVelocity[Race.CC] / 10)
                            accelerating = false;
                        // The question-mark effect flips the CPU's current turning in 1 frame out
                        // of 5 on average.
                        if (questionMarkEffect > 0 && UsefulStuff.random.Next(5) == 1)
                            turningAmount = -turningAmount;
                        // The turn added per frame is 1/40 of the heading error, capped at 0.006.
                        // For example, an error of 0.1 adds 0.0025.
                        float amountToTurn = Math.Min(0.15f / 25.0f, Math.Abs(changeInYaw / 40.0f));
                        if (changeInYaw > 0.0f)
                            turningAmount += amountToTurn;
                        else
                            turningAmount -= amountToTurn;
                        // 0.016875 is the turning that matches a driftAmount of 30, since 30 *
                        // 45/80000 = 0.016875. After 15 frames beyond it at half terminal speed or
                        // more, the CPU starts drifting against its turn and eases driftAmount
                        // toward the matching value.
                        if (Math.Abs(turningAmount) > 0.016875f && speed >= terminalVelocity[Race.CC] / 2)
                        {
                            if (framesAtMaximumTurning >= 15)
                            {
                                currentDrift = -Math.Sign(turningAmount);
                                driftAmount = (-turningAmount / (45.0f / 80000.0f)) * 0.1f + driftAmount * 0.9f;
                            }
                            else
                                framesAtMaximumTurning++;
                        }
                        else
                        {
                            // Below the threshold, drift fades out at 10% per frame and the
                            // counter restarts.
                            driftAmount *= 0.9f;
                            currentDrift = 0;
                            framesAtMaximumTurning = 0;
                        }
                    }
                    // A CPU that is not accelerating brakes, unless it is hit, spinning or driving
                    // after the race.
                    braking = (carHit == 0 && carSpin == 0 && !autoDriveAfterRace && !accelerating);
                    // CPUSpeed is a fraction of the drift-adjusted terminal velocity. Above it the
                    // car coasts.
                    if (speed > getTerminalVelocityAfterDrift() * CPUSpeed)
                        accelerating = false;
                    // Every 100 frames, at a frame offset of index*10, CPUSpeed takes a random
                    // step of up to ±CPUSpeedChange/2, clamped between CPUSpeedMinimum and 0.999.
                    // A value of 1 or more is never changed.
                    if (Race.raceStarted && carType == CarType.CPU && Game1.globalAnimationLoopCounter % 100 == index * 10 && CPUSpeed < 1)
                    {
                        CPUSpeed += (float)((UsefulStuff.random.NextDouble() * CPUSpeedChange) - (CPUSpeedChange / 2));
                        CPUSpeed = MathHelper.Clamp(CPUSpeed, CPUSpeedMinimum, 0.999f);
                    }
                    if (!manualCall && carHit == 0 && carSpin == 0 && !autoDriveAfterRace)
                    {
                        if ((!manualCall && powerup >= 100 && powerup < 1000))
                        {
                            bool deployPowerup;
                            if (Intro.playingIntro)
                                deployPowerup = Intro.usePowerup(index);
                            else
                            {
                                // Insane powerup mode raises every chance of deployment. Code 100
                                // is used when nearly straight (|turning| below 0.005, or 0.01 in
                                // insane mode). Codes 101 and 102 have a 1 in 300 chance per frame
                                // (1 in 60). Codes 107 and 109 have 1 in 125 (1 in 25). && binds
                                // tighter than ||, so each clause is checked on its own.
                                bool insane = Race.powerups == Race.PowerupModes.Insane;
                                if (powerup == 100 && Math.Abs(turningAmount) < (insane ? 0.01f : 0.005f) || (powerup == 101 || powerup == 102) && UsefulStuff.random.Next(insane ? 60 : 300) == 1 || ((powerup == 107 || powerup == 109) && UsefulStuff.random.Next(insane ? 25 : 125) == 1))
                                    deployPowerup = true;
                                else
                                    deployPowerup = false;
                                // Targeted codes look at each other visible car. Each car has a 1
                                // in 100 chance (1 in 50) per frame to be weighed. It then
                                // triggers on a random 1 in 10 (1 in 4), or on range: 103 and 105
                                // for a car ahead at 1 to 4 units, 104 within 1.5, 106 ahead at 1
                                // to 10, 108 within 2.5.
                                if (powerup == 103 || powerup == 104 || powerup == 105 || powerup == 106 || powerup == 108)
                                {
                                    for (int i = 0; i < Race.carsInThisRace; i++)
                                    {
                                        if (i != index && Race.cars[i].invisibilityEffect < 30)
                                        {
                                            if (UsefulStuff.random.Next(insane ? 50 : 100) == 1)
                                            {
                                                float distance = Vector3.Distance(position, Race.cars[i].position);
                                                if (UsefulStuff.random.Next(insane ? 4 : 10) == 1 || ((powerup == 103 || powerup == 105) && racePosition > Race.cars[i].racePosition && distance > 1.0f && distance < 4.0f) || (powerup == 104 && distance < 1.5f) || (powerup == 106 && racePosition > Race.cars[i].racePosition && distance > 1.0f && distance < 10.0f) || (powerup == 108 && distance < 2.5f))
                                                    deployPowerup = true;
                                            }
                                            if (deployPowerup)
                                                break;
                                        }
                                    }
                                }
                            }
                            if (deployPowerup)
                            {
                                Powerups.deployPowerup(index);
                                deactivatePowerup();
                            }
                        }
                    }

                    // After the race the CPU brakes for brakeFrames frames, then cruises. It lifts
                    // off above a quarter of class 2's terminal velocity and brakes above a third.
                    if (autoDriveAfterRace)
                    {
                        if (brakeFrames > 0)
                        {
                            braking = true;
                            brakeFrames--;
                        }
                        else
                        {
                            if (speed > terminalVelocity[2] / 4)
                                accelerating = false;
                            if (speed > terminalVelocity[2] / 3)
                                braking = true;
                        }
                    }
                }
            }

            // Pitch and roll come from the heights sampled at the four wheels on the previous
            // call. Example: the back 0.1 higher than the front over a wheelbase of 1.0 gives
            // atan(0.1), about 0.0997 rad.
            if (carType != CarType.NetworkPlayer && carHit == 0 && !networkCarTakingAHit && !manualCall)
            {
                float frontHeight = (wheelHeights[0] + wheelHeights[1]) / 2.0f;
                float backHeight = (wheelHeights[2] + wheelHeights[3]) / 2.0f;
                float leftHeight = (wheelHeights[0] + wheelHeights[2]) / 2.0f;
                float rightHeight = (wheelHeights[1] + wheelHeights[3]) / 2.0f;
                pitch = (float)Math.Atan((backHeight - frontHeight) / wheelBase);
                roll = (float)Math.Atan((leftHeight - rightHeight) / axleTrack);
                // pitchBeforeSpin only follows pitch from 20 frames after a spin, so the camera
                // blend has a settled value to start from.
                if (carSpin == 0 && afterCarSpin >= 20)
                    pitchBeforeSpin = pitch;
            }
            
            if (carType != CarType.NetworkPlayer && Race.raceStarted)
            {
                // Turning is clamped only outside a drift. When a drift of 60 frames or more ends,
                // it pays a boost through integer division: 60 to 69 frames give 1.25, 70 give
                // 1.375, and 100 or more give the capped 1.75.
                if (currentDrift == 0)
                {
                    if (turningAmount > maximumTurningAmount)
                        turningAmount = maximumTurningAmount;
                    else if (turningAmount < -maximumTurningAmount)
                        turningAmount = -maximumTurningAmount;
                    if (driftFrames >= 60)
                        speedBoost = (Math.Min((driftFrames - 60) / 10, 4)) / 8.0f + 1.25f;
                    driftFrames = 0;
                }
                else
                    driftFrames++;
                // Turning takes full effect from a quarter of terminal speed, so a stationary car
                // cannot rotate. It then decays 5% per frame.
                yaw += turningAmount * Math.Min(speed / terminalVelocity[Race.CC] * 4.0f, 1.0f);
                turningAmount *= 0.95f;
                // A boost multiplies acceleration and doubles it as well. For example, a boost of
                // 1.5 gives 3 times normal acceleration. Start-line wheelspin halves it.
                if (accelerating)
                    speed += acceleration * speedBoost * (speedBoost > 1.0f ? 2 : 1) / (startLineWheelspin > 0 ? 2 : 1);
                // Braking is ignored while drifting, because the brake button is being used to
                // hold the drift.
                if (braking && currentDrift == 0)
                    speed -= brakingDeceleration;
                // Friction is applied as a multiplier, and pitch/50 adjusts it, so the car loses
                // speed more slowly on a nose-down slope and faster on a nose-up one.
                speed *= deceleration + pitch / 50;
                float terminalVelocityAfterDrift = getTerminalVelocityAfterDrift();
                // Clamps speed to the drift-adjusted top speed, and to terminalReverseVelocity
                // while braking in reverse.
                if (speed > terminalVelocityAfterDrift)
                    speed = terminalVelocityAfterDrift;
                if (braking && speed < terminalReverseVelocity)
                    speed = terminalReverseVelocity;
                // When coasting, speeds under 0.005 snap to 0, and reversing speed decays 10% per
                // frame unless boosted.
                if (!accelerating && !braking)
                {
                    if (Math.Abs(speed) < 0.005f)
                        speed = 0;
                    else if (speed < 0 && speedBoost <= 1.0f)
                        speed *= 0.9f;
                }
                // The boost decays 0.01 per frame down to 1.0, so 1.75 lasts 75 frames.
                if (speedBoost > 1.0f)
                    speedBoost -= 0.01f;
                if (speedBoost < 1.0f)
                    speedBoost = 1.0f;
                // Movement uses yaw plus the remaining spin offset, so a spinning car travels
                // along its twisted direction. yaw itself is then put back.
                lastPosition = position;
                float originalYaw = yaw;
                yaw += carSpin * carSpinOrientationFrameChange;
                sinYaw = (float)Math.Sin(yaw);
                cosYaw = (float)Math.Cos(yaw);
                yaw = originalYaw;
                position.X += sinYaw * speed;
                position.Z += cosYaw * speed;
                // moveTransition is a sideways push set by a wall bounce during a drift. It is
                // dropped as soon as the drift ends. Otherwise it is applied, shrinks 10% per
                // frame, and is cleared below a length of 0.001.
                if (moveTransition != Vector2.Zero)
                {
                    if (currentDrift == 0)
                        moveTransition = Vector2.Zero;
                    else
                    {
                        position.X += moveTransition.X;
                        position.Z += moveTransition.Y;
                        moveTransition.X *= 0.9f;
                        moveTransition.Y *= 0.9f;
                        if (moveTransition.Length() < 0.001f)
                            moveTransition = Vector2.Zero;
                    }
                }
            }
            // Wheel rotation per frame is four times speed, capped at 0.2 rad, and wrapped so the
            // angle stays bounded.
            wheelPitch = MathHelper.WrapAngle(wheelPitch + Math.Min(speed * 4.0f, 0.2f));
            // The front wheels stay straight for the first 660 frames of the intro. Otherwise they
            // show the turning amount scaled by 7.5.
            frontWheelYaw = (Intro.playingIntro && Intro.animationLoopCounter < 660 ? 0 : turningAmount * 7.5f);
            // Network cars are advanced by dead reckoning on frames with no new packet. A spin or
            // hit rotates them in place; otherwise they move along yaw plus the received drift
            // angle at the last received speed and turning.
            if (carType == CarType.NetworkPlayer)
            {
                if (networkDataReceivedLastFrame)
                    networkDataReceivedLastFrame = false;
                else
                {
                    lastPosition = position;
                    if (networkCarSpinning)
                        yaw += carSpinOrientationFrameChange;
                    if (networkCarTakingAHit)
                    {
                        pitch += carHitOrientationFrameChange;
                        yaw += carHitOrientationFrameChange;
                        roll += carHitOrientationFrameChange;
                    }
                    else
                    {
                        yaw += turningAmount * Math.Min(speed / terminalVelocity[Race.CC] * 4.0f, 1.0f);
                        sinYaw = (float)Math.Sin(yaw + networkDriftYaw);
                        cosYaw = (float)Math.Cos(yaw + networkDriftYaw);
                        position.X += sinYaw * speed;
                        position.Z += cosYaw * speed;
                    }
                }
                // From frame 325, each network car is checked on the frame where the loop counter
                // modulo 10 equals its originalIndex. Once found disconnected, the counter goes
                // above 0 and stays there.
                if (Race.frameCounter > 325)
                {
                    int originalNetworkCarConnectedToNetwork = networkCarConnectedToNetwork;
                    if (networkCarConnectedToNetwork == 0 && Game1.globalAnimationLoopCounter % 10 == originalIndex && !Network.fixedPlayerStillConnected(originalIndex))
                        networkCarConnectedToNetwork = 1;
                    if (networkCarConnectedToNetwork > 0)
                    {
                        // This runs only on the frame the disconnect is first seen. The car loses
                        // its powerup and shadow, is kept invisible, and, once a winning time
                        // exists, receives a capped finishing time.
                        if (originalNetworkCarConnectedToNetwork == 0)
                        {
                            deactivatePowerup();
                            cancelRunningPowerup();
                            GameModelManager.deactivateModel(shadowCar);
                        }
                        invisibilityEffect = 160;
                        if (Race.winningRaceTime > 0 && time <= 0)
                            time = (Race.winningRaceTime / 10000) * 10000 + (((((long)MathHelper.Clamp((float)Race.totalLaps, 1, 6)) * 100000000) + racePosition));
                        networkCarConnectedToNetwork++;
                    }
                }
            }
            // Minimap offset, with X flipped in mirror mode.
            if (Race.raceStarted)
                carMapPositionOffset = new Vector2(position.X * 4.067405f * (Race.mirrorMode ? -1 : 1), position.Z * 4.067405f);
            // Per-side rumble from kerb contact, built up over the wheel samples below.
            float leftDeltaWheelsOnGrass = 0.0f;
            float rightDeltaWheelsOnGrass = 0.0f;
            int pointIndex = 0;
            // The track is sampled at five points: the car centre, then front-left, front-right,
            // back-left and back-right. A manual call samples the centre only.
            while (pointIndex < (manualCall ? 1 : 5))
            {
                Vector2 wheelPosition;
                if (pointIndex == 0)
                    wheelPosition = new Vector2(position.X, position.Z);
                else if (pointIndex == 1)
                {
                    // Before the first wheel, the drift offset is removed from yaw, so the wheels
                    // are placed around the base heading.
                    if (carType != CarType.NetworkPlayer)
                        yaw -= driftAmount / 100.0f - yawTransition;
                    Vector2 wheelPositionChange = UsefulStuff.rotateVector(frontLeftWheelOffset, yaw);
                    wheelPosition = new Vector2(position.X + wheelPositionChange.X, position.Z + wheelPositionChange.Y);
                }
                else if (pointIndex == 2)
                {
                    Vector2 wheelPositionChange = UsefulStuff.rotateVector(frontRightWheelOffset, yaw);
                    wheelPosition = new Vector2(position.X + wheelPositionChange.X, position.Z + wheelPositionChange.Y);
                }
                else if (pointIndex == 3)
                {
                    Vector2 wheelPositionChange = UsefulStuff.rotateVector(backLeftWheelOffset, yaw);
                    wheelPosition = new Vector2(position.X + wheelPositionChange.X, position.Z + wheelPositionChange.Y);
                }
                else
                {
                    Vector2 wheelPositionChange = UsefulStuff.rotateVector(backRightWheelOffset, yaw);
                    wheelPosition = new Vector2(position.X + wheelPositionChange.X, position.Z + wheelPositionChange.Y);
                }
                // A wheel sample must not move the car's collision index, so the index is put back
                // after every non-centre point.
                int backupTrackCollisionIndex = trackCollisionIndex;
                getTrackCollisionIndex(wheelPosition, false);
                if (trackCollisionIndex != -1)
                {
                    // Only the centre sample passes true, which updates the full track state. The
                    // wheel samples are used for their heights.
                    setHeightAndDistanceFromCentreAndTrackAngle(wheelPosition, pointIndex == 0);
                    
                    if (pointIndex == 0)
                    {
                        // The centre height plus a 60-frame hop arc while carHit runs.
                        if (!networkCarTakingAHit)
                            position.Y = height + UsefulStuff.doubleTransition(0, 60, carHit, true, 0.75f);
                        // Time cap: once a winner exists, a car still racing past the winning time
                        // plus 10 s per lap (laps clamped to 1 to 6) is finished with the capped
                        // time. In a Live race the time goes out reliably in message 6.
                        if (carType != CarType.NetworkPlayer && Race.winningRaceTime > 0 && endOfRaceCounter == 0 && lap <= Race.totalLaps && time > Race.winningRaceTime + (((long)MathHelper.Clamp((float)Race.totalLaps, 1, 6)) * 100000000))
                        {
                            time = (Race.winningRaceTime / 10000) * 10000 + (((((long)MathHelper.Clamp((float)Race.totalLaps, 1, 6)) * 100000000) + racePosition));
                            endOfRaceCounter++;
                            finishRace();
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            {
                                Network.packetWriter.Write((byte)6);
                                Network.packetWriter.Write(time);
                                Network.sendData(SendDataOptions.Reliable);
                            }
                        }
                        if (carHit == 0 && !networkCarTakingAHit)
                        {
                            // The bounce distance is 0.65 plus 0.065 per radian between the
                            // drifted facing and the track direction. For example, 0.5 rad gives
                            // 0.6825, so an angled car bounces earlier.
                            float distanceFromEdgeForBounce = 0.65f + Math.Abs(angleDifference(yaw - (driftAmount / 100.0f - yawTransition), Race.reverseMode ? TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10])) * 0.065f;
                            if (distanceFromEdge < distanceFromEdgeForBounce)
                            {
                                speedBoost = 1.0f;
                                // The push is perpendicular to the track direction (cos, -sin),
                                // 1.5 times the overlap, with its sign set by the side. Each pass
                                // multiplies the step by a doubling multiplier, so the cumulative
                                // push grows 1, 2, 8, 64 times. The loop ends only when
                                // distanceFromEdge is back above the bounce distance.
                                float actualPositionChange = (distanceFromEdgeForBounce - distanceFromEdge);
                                float positionChange = actualPositionChange * (onRightSideOfTrack ? 1.5f : -1.5f);
                                int multiplier = 1;
                                Vector3 currentPosition = position;
                                while (distanceFromEdge < distanceFromEdgeForBounce)
                                {
                                    positionChange *= multiplier;
                                    if (Race.reverseMode)
                                    {
                                        position.X += (float)Math.Cos(TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10]) * positionChange;
                                        position.Z -= (float)Math.Sin(TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10]) * positionChange;
                                    }
                                    else
                                    {
                                        position.X += (float)Math.Cos(TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10]) * positionChange;
                                        position.Z -= (float)Math.Sin(TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10]) * positionChange;
                                    }

                                    Vector2 newWheelPosition = new Vector2(position.X, position.Z);
                                    // Each pass samples the track again at the new centre, so
                                    // distanceFromEdge and trackCollisionIndex follow the pushed
                                    // position.
                                    getTrackCollisionIndex(newWheelPosition, false);
                                    setHeightAndDistanceFromCentreAndTrackAngle(newWheelPosition, true);
                                    multiplier *= 2;
                                }
                                
                                if (carType != CarType.NetworkPlayer)
                                {
                                    // Without a drift, the car is turned along the wall. The angle
                                    // is measured against the track direction, or against the
                                    // reverse table when the car faces more than 3/8 of a turn
                                    // away. It is at least 1/16 of a turn.
                                    if (currentDrift == 0)
                                    {
                                        float angleDifferenceAfter = MathHelper.WrapAngle((Race.reverseMode ? TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10]) - yaw + driftAmount / 100.0f);
                                        if (Math.Abs(angleDifferenceAfter) > threeEighthsTurn)
                                            angleDifferenceAfter = MathHelper.WrapAngle((Race.reverseMode ? TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10]) - yaw + driftAmount / 100.0f);
                                        if (Math.Abs(angleDifferenceAfter) < sixteenthTurn)
                                            angleDifferenceAfter = Math.Sign(angleDifferenceAfter) * sixteenthTurn;
                                        // Speed loses the fraction angle/pi. At the minimum of
                                        // 1/16 turn (pi/8) that is 12.5%. The turn applied to yaw
                                        // is 2.5% larger, and more again with drift (driftAmount
                                        // 45 gives 1.5 times), and yawTransition receives the
                                        // opposite amount.
                                        speed *= 1.0f - Math.Abs(angleDifferenceAfter) / MathHelper.Pi;
                                        float driftSpeedModifier = Math.Abs(driftAmount) / 90.0f + 1.0f;
                                        yaw = MathHelper.WrapAngle(yaw + angleDifferenceAfter * 1.025f * driftSpeedModifier);
                                        yawTransition -= (angleDifferenceAfter * 1.025f * driftSpeedModifier);
                                    }
                                    else
                                    {
                                        // While drifting, the car is not turned. Its momentum is
                                        // instead set as a push along the bounce direction, with
                                        // length equal to terminal velocity, which decays in the
                                        // movement step. Speed is cut by 25%.
                                        moveTransition.X = position.X - currentPosition.X;
                                        moveTransition.Y = position.Z - currentPosition.Z;
                                        moveTransition.Normalize();
                                        moveTransition *= terminalVelocity[Race.CC];
                                        speed *= 0.75f;
                                    }
                                }

                                // A strong half-power rumble on a wall hit for humans with
                                // vibration enabled and the game not paused.
                                if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
                                    Input.setControllerVibration(index, 0.5f, Input.ControllerVibration.Both);
                            }
                        }
                        // yawTransition decays by 12.5% on every frame that the centre sample is
                        // on the track.
                        yawTransition *= 0.875f;
                        // A centre on the kerb adds 0.125 rumble to both sides. Each wheel adds
                        // 0.0625 to its own side (odd points 1 and 3 are the left wheels). Every
                        // kerb contact costs 0.25% of speed.
                        if (onKerb)
                        {
                            leftDeltaWheelsOnGrass += 0.125f;
                            rightDeltaWheelsOnGrass += 0.125f;
                            speed *= 0.9975f;
                        }
                    }
                    else
                    {
                        // The four wheel heights are stored in the order front-left, front-right,
                        // back-left, back-right, which is the order the pitch and roll averages
                        // expect.
                        wheelHeights[pointIndex - 1] = height;
                        if (onKerb)
                        {
                            if ((pointIndex % 2) == 1)
                                leftDeltaWheelsOnGrass += 0.0625f;
                            else
                                rightDeltaWheelsOnGrass += 0.0625f;
                            speed *= 0.9975f;
                        }
                    }
                }
                if (pointIndex != 0)
                    trackCollisionIndex = backupTrackCollisionIndex;
                // Rumble is set again after each point, so the values from the last point
                // processed are the ones that stay, scaled by the fraction of terminal speed.
                if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
                {
                    float speedModifier = speed / terminalVelocity[Race.CC];
                    Input.setControllerVibration(index, leftDeltaWheelsOnGrass * speedModifier, Input.ControllerVibration.Left);
                    Input.setControllerVibration(index, rightDeltaWheelsOnGrass * speedModifier, Input.ControllerVibration.Right);
                }
                pointIndex++;
            }
            // The drift offset goes back on after the wheel loop. A manual call never removed it,
            // so it is skipped then.
            if (carType != CarType.NetworkPlayer && !manualCall)
                yaw += driftAmount / 100.0f - yawTransition;
            // The first 150 collision entries form three 50-entry checkpoints, counted from the
            // end of the table in reverse mode. Entering checkpoint 0 straight after checkpoint 2
            // counts as crossing the line. At index 0 a position test on Z is also needed.
            if (carType != CarType.NetworkPlayer && lap <= Race.totalLaps)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (trackCollisionIndex != 0 || (!Race.reverseMode && position.Z > 8.0f) || (Race.reverseMode && position.Z < 0.0f))
                    {
                        if ((!Race.reverseMode && trackCollisionIndex >= i * 50 && trackCollisionIndex < (i + 1) * 50)
                            || (Race.reverseMode && trackCollisionIndex < TrackConstants.trackCollision[Race.track].Length - i * 50 && trackCollisionIndex >= TrackConstants.trackCollision[Race.track].Length - (i + 1) * 50)
                            || (Race.reverseMode && trackCollisionIndex == 0))
                        {
                            if (lastCheckpoint == 2 && i == 0)
                            {
                                if (lap > 0)
                                {
                                    // Lap times are placed between frames. Example: lastTime 1000,
                                    // time 1100, last Z 7.5 and Z 8.5 put the crossing halfway, at
                                    // 1050. The laps already completed are then subtracted.
                                    float zChange = position.Z - lastPosition.Z;
                                    if (zChange != 0.0f)
                                        lapTimes[lap - 1] = (long)((time - lastTime) * ((((Race.reverseMode ? 0 : 8) - lastPosition.Z) / zChange))) + lastTime - completedLapsTime;
                                    else
                                        lapTimes[lap - 1] = time - completedLapsTime;
                                    if (carType == CarType.Human)
                                        lapTimesStrings[lap - 1] = (Race.timeToString("Lap " + lap + ": ", lapTimes[lap - 1], -1)).ToString();
                                    completedLapsTime += lapTimes[lap - 1];
                                }
                                // A test drive only counts the first crossing, so its lap count
                                // never goes past 1.
                                if (Tournament.tournamentType != Tournament.TournamentType.TestDrive || lap == 0)
                                {
                                    lap++;
                                    // In a Live race, message 5 carries the new lap number and,
                                    // from lap 2 onward, the lap just completed.
                                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                                    {
                                        Network.packetWriter.Write((byte)5);
                                        Network.packetWriter.Write((byte)lap);
                                        if (lap > 1)
                                            Network.packetWriter.Write(lapTimes[lap - 2]);
                                        Network.sendData(SendDataOptions.Reliable);
                                    }
                                }
                                // On finishing, the race time becomes the sum of the interpolated
                                // lap times, in place of the frame-based clock.
                                if (lap > Race.totalLaps)
                                {
                                    time = 0;
                                    for (int j = 0; j < lapTimes.Length; j++)
                                        time += lapTimes[j];
                                    finishRace();
                                }
                                else
                                    lapChangeCounter = 30;
                            }
                            lastCheckpoint = i;
                            break;
                        }
                    }
                }
            }
            if (lap <= Race.totalLaps && endOfRaceCounter == 0)
            {
                // A car past checkpoint 2 that is near the line but not yet over it on Z is
                // counted as a lap ahead, so its position does not drop just before the line.
                int checkpointsPassed = (((!Race.reverseMode && trackCollisionIndex < 100 && position.Z < 8.0f) || (Race.reverseMode && (trackCollisionIndex > TrackConstants.trackCollision[Race.track].Length - 100 || trackCollisionIndex == 0) && position.Z > 0.0f)) && (lastCheckpoint == 2) ? lap + 1 : lap);
                long originalRacePositionCode = racePositionCode;
                // The position code is laps * 1e14 + (index * 1e9 + quad fraction * 1e4). Example:
                // lap 2, index 345, halfway through the quad gives 200345000005000. Reverse mode
                // negates the in-lap part so that falling indices rank higher. Once a network car
                // has a time, its code is left as it is.
                if (carType != CarType.NetworkPlayer || time <= 0)
                    racePositionCode = checkpointsPassed * 100000000000000 + (((Race.reverseMode && trackCollisionIndex == 0) ? TrackConstants.trackCollision[Race.track].Length : trackCollisionIndex) * 1000000000L + (long)(percentageThroughQuad * 10000.0f)) * (Race.reverseMode ? -1 : 1);
                if (carType == CarType.Human)
                {
                    // The wrong-way flag is set when progress goes backwards for the direction of
                    // travel while the car faces at least 90 degrees off the track. It is cleared
                    // on forward progress. The counter ramps between 0 and 20.
                    if (((originalRacePositionCode > racePositionCode) && (speed > 0.0f)) || ((originalRacePositionCode < racePositionCode) && (speed < 0.0f)))
                    {
                        if (Math.Abs(angleDifference(Race.reverseMode ? TrackConstants.trackAnglesActualReverse[Race.track][trackCollisionIndex / 10] : TrackConstants.trackAnglesActual[Race.track][trackCollisionIndex / 10], yaw)) >= MathHelper.PiOver2)
                            lastMovementDrivingWrongWay = true;
                    }
                    else if (((originalRacePositionCode < racePositionCode) && (speed > 0.0f)) || ((originalRacePositionCode > racePositionCode) && (speed < 0.0f)))
                        lastMovementDrivingWrongWay = false;
                    if (lastMovementDrivingWrongWay && drivingWrongWayCounter < 20 && carSpin == 0)
                        drivingWrongWayCounter++;
                    else if (!lastMovementDrivingWrongWay && drivingWrongWayCounter > 0)
                        drivingWrongWayCounter--;
                }
            }
            else
            {
                // A finished car's code is 9e15 - time*10, so earlier finishers rank higher. For
                // example, time 300000000 gives 9e15 - 3e9.
                racePositionCode = -(time * 10) + 9000000000000000;
                if (drivingWrongWayCounter > 0)
                    drivingWrongWayCounter--;
            }
            if (carType != CarType.NetworkPlayer)
            {
                // The camera uses the facing plus yawTransition and the spin offset. After the
                // race it also adds a full orbit for every 300 frames of endOfRaceCounter.
                yaw += yawTransition;
                float originalYaw = yaw;
                yaw += carSpin * carSpinOrientationFrameChange;
                sinYaw = (float)Math.Sin(yaw + endOfRaceCounter / 300.0f * MathHelper.TwoPi);
                cosYaw = (float)Math.Cos(yaw + endOfRaceCounter / 300.0f * MathHelper.TwoPi);
                yaw = originalYaw;
            }
            if (!manualCall && carType == CarType.Human)
            {
                if (carHit == 0)
                {
                    // The camera sits behind along the heading by the per-angle distance, or on
                    // the opposite side while the look-back input is held.
                    float offsetHorizontal;
                    if (autoDriveAfterRace || Race.frameCounter <= 325 || Race.networkPaused || !(Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])] != null && Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[index])].GameDefaults.BrakeWithButtons ? Input.amountLeftTrigger(index) > 0.5f : Input.stateB(false, index)))
                        offsetHorizontal = -cameraPositionXZMultiplier[cameraAngle];
                    else
                        offsetHorizontal = cameraPositionXZMultiplier[cameraAngle];

                    float offsetZ = offsetHorizontal;
                    // For 20 frames after a spin, the camera pitch blends from pitchBeforeSpin to
                    // the current pitch, so the spin's pitch is not passed on to the view.
                    float backupPitch = (afterCarSpin == 0 ? pitchBeforeSpin : (afterCarSpin < 20 ? UsefulStuff.transition(0, 20, afterCarSpin, false, false, (pitch - pitchBeforeSpin)) + pitchBeforeSpin : pitch));
                    // The height is the per-angle offset, lowered over the first 60 frames after
                    // the race and moved by a slow 600-frame wave, and offset by pitch times the
                    // distance so that it follows slopes.
                    cameraPosition = position + new Vector3(sinYaw * offsetZ, cameraPositionYOffset[cameraAngle] - UsefulStuff.transition(60, 0, endOfRaceCounter, true, true, 1) + UsefulStuff.wave(300, endOfRaceCounter % 600, 0.75f, 1) - (backupPitch) * offsetZ, cosYaw * offsetZ);
                    cameraTarget = position + cameraTargetOffset[cameraAngle];
                    // For the first 200 frames, the camera flies in from the track's start view.
                    // With two cameras the 400-step blend starts at 200, otherwise it runs at
                    // double speed.
                    if (Race.frameCounter < 200)
                    {
                        cameraPosition = UsefulStuff.positionTransition(0, 400, Camera.activeCameras == 2 ? Race.frameCounter + 200 : Race.frameCounter * 2, true, true,
                            TrackConstants.initialTrackCameraPositions[Race.track].X, TrackConstants.initialTrackCameraPositions[Race.track].Y, TrackConstants.initialTrackCameraPositions[Race.track].Z,
                            cameraPosition.X, cameraPosition.Y, cameraPosition.Z);
                        cameraTarget = UsefulStuff.positionTransition(0, 400, Camera.activeCameras == 2 ? Race.frameCounter + 200 : Race.frameCounter * 2, true, true,
                            TrackConstants.initialTrackCameraTargets[Race.track].X, TrackConstants.initialTrackCameraTargets[Race.track].Y, TrackConstants.initialTrackCameraTargets[Race.track].Z,
                            cameraTarget.X, cameraTarget.Y, cameraTarget.Z);
                    }
                    // The up vector is read from a table indexed by questionMarkEffect, so the
                    // table must have an entry for every value that effect can take.
                    Game1.cameras[index].setView(
                        cameraPosition,
                        cameraTarget,
                        questionMarkEffectUpVector[questionMarkEffect]);
                }
                else
                {
                    // While hit, the last camera position is kept and lifted by the hop arc,
                    // unless the race is over.
                    Vector3 offset = (endOfRaceCounter > 0 ? Vector3.Zero : new Vector3(0.0f, UsefulStuff.doubleTransition(0, 60, carHit, true, 0.75f), 0.0f));
                    Game1.cameras[index].setView(
                        cameraPosition + offset,
                        cameraTarget + offset,
                        questionMarkEffectUpVector[questionMarkEffect]);
                }
            }
            if (carType != CarType.NetworkPlayer)
            {
                // The drift offset is removed, so that sinYaw and cosYaw hold the base heading for
                // the next frame's movement and for the CPU powerup look-ahead.
                yaw -= driftAmount / 100.0f;
                sinYaw = (float)Math.Sin(yaw);
                cosYaw = (float)Math.Cos(yaw);
            }

            // The matrices are built only after pitch, yaw, roll and position are final for this
            // frame.
            if (!manualCall)
                setCarMatrices();
            // A ghost frame is recorded for every frame from frame 325 until 60 frames after
            // finishing or until the buffer is full. The bits are packed as follows: pitch in the
            // low 7 bits, yaw as 8 bits from bit 7, roll from bit 15, X as 14 bits from bit 22
            // over -29 to 22, Y as 12 bits from bit 36, and Z as 14 bits from bit 48 over -27 to
            // 45.
            if (!manualCall && carType == CarType.Human && Race.trackRecordAttempt && Race.frameCounter >= 325 && endOfRaceCounter < 60 && Race.frameCounter - 325 < ghostCar.Length)
            {
                ghostCar[Race.frameCounter - 325] = (long)((pitch + MathHelper.PiOver2) * 128.0f / MathHelper.Pi) 
                    + (long)((MathHelper.WrapAngle(yaw - driftAmount / 100.0f) + MathHelper.Pi) * 255.0f / MathHelper.TwoPi) * 128 
                    + (long)((roll + MathHelper.PiOver2) * 128.0f / MathHelper.Pi) * 32768 
                    + (long)((position.X + 29.0f) * 16384.0f / 51.0f) * 4194304 
                    + (long)((position.Y + 11.03f) * 4096 / 17.0f) * 68719476736 
                    + (long)((position.Z + 27.0f) * 16384.0f / 72.0f) * 281474976710656;
            }

            // Skid flags for this frame. The state packet sends them as bits.
            bool wheelSkid;
            bool speedBoostSkid = false;
            if (!manualCall)
            {
                // Skid marks appear when driftAmount is at least 12, during wheelspin, or while
                // spinning. skid() returns true when the skid should count as a boost skid.
                if (carType != CarType.NetworkPlayer && (Math.Abs(driftAmount) >= 24.0f / 2.0f || startLineWheelspin > 0 || carSpin > 0))
                {
                    speedBoostSkid = skid();
                    wheelSkid = true;
                }
                else
                    wheelSkid = false;
                if (carType == CarType.NetworkPlayer && networkCarSkidding)
                    skid();
                // While boosted, sparks come from wheels 2 and 3. They appear every frame above
                // 1.5, every second frame above 1.25, and every third frame otherwise.
                if (carType != CarType.NetworkPlayer && speedBoost > 1.0f && invisibilityEffect <= 30)
                {
                    if (!Race.qualifyingLap || carType == CarType.Human)
                    {
                        for (int i = 2; i < 4; i++)
                        {
                            if (Game1.globalAnimationLoopCounter % (speedBoost > 1.5f ? 1 : (speedBoost > 1.25f ? 2 : 3)) == 0)
                            {
                                ParticleEngine3D.addParticle(
                                    sparkParticle,
                                    wheelWorldsWithoutRotation[i].Translation,
                                    0.025f,
                                    0.0125f,
                                    0.0125f,
                                    1.0f,
                                    index,
                                    (position - lastPosition) / 4.0f);
                                speedBoostSkid = true;
                            }
                        }
                    }
                }

                // The shadow copy is placed one light-direction step opposite the light, with the
                // car's orientation.
                GameModelManager.models[shadowCar].position(position - TrackConstants.trackLightDirection[Race.track]);
                GameModelManager.models[shadowCar].rotate(pitch, yaw, roll);

                // Live races drive the network avatar, and other modes the local one. The avatar
                // is posed on the car, turned half a turn, with pitch and roll negated.
                if ((Tournament.tournamentType == Tournament.TournamentType.XBoxLive && networkAvatar.isActive()) || (Tournament.tournamentType != Tournament.TournamentType.XBoxLive && avatar.isActive()))
                {
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        networkAvatar.world = networkAvatarCarOffset
                            * Matrix.CreateFromYawPitchRoll(yaw + (float)Math.PI, -pitch, -roll)
                            * Matrix.CreateTranslation(position);
                    else
                        avatar.world = avatarCarOffset
                            * Matrix.CreateFromYawPitchRoll(yaw + (float)Math.PI, -pitch, -roll)
                            * Matrix.CreateTranslation(position);
                    // The steering pose's weight is |turning| / maximum, and its direction follows
                    // the sign of the turn.
                    if (turningAmount != 0.0f)
                    {
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                            networkAvatar.setMovement(turningAmount < 0.0f ? avatarSteeringRightMovement : avatarSteeringLeftMovement, Math.Abs(turningAmount) / maximumTurningAmount);
                        else
                            avatar.setMovement(turningAmount < 0.0f ? avatarSteeringRightMovement : avatarSteeringLeftMovement, Math.Abs(turningAmount) / maximumTurningAmount);
                    }
                    // Below a fifth of terminal speed the head-back pose drops 0.05 per frame.
                    // Otherwise it eases 10% per frame toward (boost - 1) / 0.75, so a boost of
                    // 1.75 aims at 1. Values under 0.05 snap to 0.
                    if (speed < terminalVelocity[Race.CC] / 5.0f)
                        speedBoostAvatarMoveHeadBack -= 0.05f;
                    else
                        speedBoostAvatarMoveHeadBack += (((speedBoost - 1.0f) / (2.0f - 1.25f) - speedBoostAvatarMoveHeadBack) / 10.0f);
                    if (speedBoostAvatarMoveHeadBack < 0.05f)
                        speedBoostAvatarMoveHeadBack = 0.0f;
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                    {
                        networkAvatar.setMovement(avatarSpeedBoostingMovement, speedBoostAvatarMoveHeadBack);
                        // The drift pose weight is driftAmount / 120, so a full drift of 60 gives
                        // 0.5.
                        networkAvatar.setMovement(avatarDriftingMovement, driftAmount / (24.0f / 2.0f * 10.0f));
                    }
                    else
                    {
                        avatar.setMovement(avatarSpeedBoostingMovement, speedBoostAvatarMoveHeadBack);
                        avatar.setMovement(avatarDriftingMovement, driftAmount / (24.0f / 2.0f * 10.0f));
                    }
                    // A look at a rival is considered only when no head turn is running. Random
                    // picks from 60, or a cycle of 8 in the intro, make a match rare.
                    if (!Race.qualifyingLap && Race.carsInThisRace > 1 && speed > terminalVelocity[Race.CC] / 2.0f && headTurn == 0.0f && lap > 0 && invisibilityEffect < 30)
                    {
                        int otherCarIndex = (Intro.playingIntro ? (int)(Game1.globalAnimationLoopCounter % 8) : UsefulStuff.random.Next(60));
                        // The rival must be within 2.5 units on each axis, fast, racing, visible
                        // and on the other side. The head turns toward that side, by pi/4 if the
                        // rival is behind or 1/16 of a turn if it is ahead, plus up to ±0.2.
                        if (otherCarIndex != originalIndex && otherCarIndex < Race.carsInThisRace && Race.cars[otherCarIndex].lap > 0
                            && Race.cars[otherCarIndex].speed > terminalVelocity[Race.CC] / 2.0f && Race.cars[otherCarIndex].invisibilityEffect < 30 &&
                            Math.Abs(Race.cars[otherCarIndex].position.X - position.X) < 2.5f && Math.Abs(Race.cars[otherCarIndex].position.Y - position.Y) < 2.5f
                            && Math.Abs(Race.cars[otherCarIndex].position.Z - position.Z) < 2.5f && Race.cars[otherCarIndex].onRightSideOfTrack != onRightSideOfTrack)
                            targetHeadTurn = ((Race.cars[otherCarIndex].racePosition > racePosition ? MathHelper.PiOver4 : sixteenthTurn) * (Race.cars[otherCarIndex].onRightSideOfTrack ? -1 : 1) + (float)((UsefulStuff.random.NextDouble() * 0.4) - 0.2));
                    }
                    // The head eases 7.5% per frame toward its target. The target clears once it
                    // is reached, so the head then returns to 0 and stops there.
                    if (headTurn != 0.0f || targetHeadTurn != 0.0f)
                    {
                        headTurn += (targetHeadTurn - headTurn) * 0.075f;
                        if (Math.Abs(targetHeadTurn - headTurn) < 0.025f)
                            targetHeadTurn = 0.0f;
                        if (Math.Abs(headTurn) < 0.025f)
                            headTurn = 0.0f;
                    }
                    if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        networkAvatar.setMovement(avatarHeadTurningMovement, headTurn);
                    else
                        avatar.setMovement(avatarHeadTurningMovement, headTurn);
                    // After finishing, a reaction animation plays at frame 130 of every 300. In a
                    // time trial, group 0 is used if the target time was beaten and group 2
                    // otherwise. In other modes the group comes from a table indexed by car count
                    // and finishing position.
                    if (!Race.qualifyingLap && (endOfRaceCounter % 300) == 130)
                    {
                        if (Tournament.tournamentType == Tournament.TournamentType.TimeTrial)
                        {
                            int group = (time <= TrackConstants.timeTrialTargets[Race.CC, Race.reverseMode ? 1 : 0, Race.track] ? 0 : 2);
                            int toPlay = UsefulStuff.random.Next(avatarRaceEndAnimations[group].Length);
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                                networkAvatar.startAnimation(avatarRaceEndAnimations[group][toPlay], avatarRaceEndTransitionAmounts[group][toPlay], Avatar.AvatarAnimationType.PlayImmediately);
                            else
                                avatar.startAnimation(avatarRaceEndAnimations[group][toPlay], avatarRaceEndTransitionAmounts[group][toPlay], Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
                            int toPlay = UsefulStuff.random.Next(avatarRaceEndAnimations[avatarRaceReaction[Race.carsInThisRace - 1][racePosition]].Length);
                            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                                networkAvatar.startAnimation(avatarRaceEndAnimations[avatarRaceReaction[Race.carsInThisRace - 1][racePosition]][toPlay], avatarRaceEndTransitionAmounts[avatarRaceReaction[Race.carsInThisRace - 1][racePosition]][toPlay], Avatar.AvatarAnimationType.PlayImmediately);
                            else
                                avatar.startAnimation(avatarRaceEndAnimations[avatarRaceReaction[Race.carsInThisRace - 1][racePosition]][toPlay], avatarRaceEndTransitionAmounts[avatarRaceReaction[Race.carsInThisRace - 1][racePosition]][toPlay], Avatar.AvatarAnimationType.PlayImmediately);
                        }
                    }
                }
                // Invisibility animates the avatar's scale and height while vanishing (above 320)
                // and reappearing (below 40). In between it is hidden with scale 0, and with no
                // effect the scale is 1.
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    if (invisibilityEffect > 0 && invisibilityEffect < 40)
                    {
                        networkAvatar.scale = 1.25f - Math.Abs(UsefulStuff.transition(0, 40, invisibilityEffect, true, true, 1.5f) - 0.25f);
                        networkAvatar.world = networkAvatar.world * Matrix.CreateTranslation(0.0f, UsefulStuff.transition(0, 40, invisibilityEffect, true, true, 0.3f), 0.0f);
                    }
                    else if (invisibilityEffect > 320)
                    {
                        networkAvatar.scale = 1.25f - Math.Abs(UsefulStuff.transition(320, 360, invisibilityEffect, true, true, 1.5f) - 1.25f);
                        networkAvatar.world = networkAvatar.world * Matrix.CreateTranslation(0.0f, UsefulStuff.transition(360, 320, invisibilityEffect, true, true, 0.3f), 0.0f);
                    }
                    else
                        networkAvatar.scale = (invisibilityEffect > 0 ? 0 : 1);
                }
                else
                {
                    if (invisibilityEffect > 0 && invisibilityEffect < 40)
                    {
                        avatar.scale = 1.25f - Math.Abs(UsefulStuff.transition(0, 40, invisibilityEffect, true, true, 1.5f) - 0.25f);
                        avatar.world = avatar.world * Matrix.CreateTranslation(0.0f, UsefulStuff.transition(0, 40, invisibilityEffect, true, true, 0.3f), 0.0f);
                    }
                    else if (invisibilityEffect > 320)
                    {
                        avatar.scale = 1.25f - Math.Abs(UsefulStuff.transition(320, 360, invisibilityEffect, true, true, 1.5f) - 1.25f);
                        avatar.world = avatar.world * Matrix.CreateTranslation(0.0f, UsefulStuff.transition(360, 320, invisibilityEffect, true, true, 0.3f), 0.0f);
                    }
                    else
                        avatar.scale = (invisibilityEffect > 0 ? 0 : 1);
                }
                // Engine pitch during the race is |speed| over class 2's top speed, clamped 0 to
                // 2, minus 1, which gives -1 to 1. Before the start it is revving * 1.25 - 1. CPU
                // engines are left unchanged in qualifying.
                if (carType != CarType.CPU || !Race.qualifyingLap)
                {
                    carEngineSoundEffectInstance.Pitch = (Race.raceStarted ? MathHelper.Clamp(Math.Abs(speed) / terminalVelocity[2], 0.0f, 2.0f) - 1.0f : revving * 1.25f - 1.0f);
                }
                // A human in a Live race sends a state packet every 4 frames after frame 90.
                // Angles are quantised to a byte as (wrapped + pi) * 256 / 2pi, so 0 rad becomes
                // 128.
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive && carType == CarType.Human && Game1.globalAnimationLoopCounter % 4 == 0 && Race.frameCounter > 90)
                {
                    Network.packetWriter.Write((byte)4);
                    Network.packetWriter.Write(position.X);
                    Network.packetWriter.Write(position.Y);
                    Network.packetWriter.Write(position.Z);
                    Network.packetWriter.Write((byte)(MathHelper.Clamp((MathHelper.WrapAngle(pitch) + MathHelper.Pi) * 256.0f / MathHelper.TwoPi, 0.0f, 255.0f)));
                    Network.packetWriter.Write((byte)(MathHelper.Clamp((MathHelper.WrapAngle(yaw) + MathHelper.Pi) * 256.0f / MathHelper.TwoPi, 0.0f, 255.0f)));
                    Network.packetWriter.Write((byte)(MathHelper.Clamp((MathHelper.WrapAngle(driftAmount / 100.0f - yawTransition) + MathHelper.Pi) * 256.0f / MathHelper.TwoPi, 0.0f, 255.0f)));
                    Network.packetWriter.Write((byte)(MathHelper.Clamp((MathHelper.WrapAngle(roll) + MathHelper.Pi) * 256.0f / MathHelper.TwoPi, 0.0f, 255.0f)));
                    // Before frame 325 the speed byte carries revving as 160 to 224. After that it
                    // maps speed from -2 to 2 times terminal onto 0 to 128. Turning is packed
                    // relative to the maximum.
                    if (Race.frameCounter < 325)
                        Network.packetWriter.Write((byte)MathHelper.Clamp(revving * 64.0f + 160.0f, 0.0f, 255.0f));
                    else
                        Network.packetWriter.Write((byte)MathHelper.Clamp((speed + terminalVelocity[Race.CC] * 2.0f) / (terminalVelocity[Race.CC] * 4.0f) * 128.0f, 0.0f, 255.0f));
                    Network.packetWriter.Write((byte)MathHelper.Clamp((turningAmount + maximumTurningAmount) / 0.045f * 256.0f, 0.0f, 255.0f));
                    Network.packetWriter.Write((short)trackCollisionIndex);
                    // The flags byte holds wheel skid (1), boost skid (2), spinning (4) and hit
                    // (8).
                    Network.packetWriter.Write((byte)((wheelSkid ? 1 : 0) + (speedBoostSkid ? 2 : 0) + (carSpin > 0 ? 4 : 0) + (carHit > 0 ? 8 : 0)));
                    Network.sendData(SendDataOptions.InOrder);
                    // Once the remaining-time expression reaches 0 and no end-of-race countdown is
                    // running, a wait counter advances with each packet. At 600/5 = 120, every car
                    // still without a time gets the capped time.
                    if (((long)MathHelper.Clamp((float)Race.totalLaps, 1, 6) * 100000000 - Race.oneNetworkCarFinished * 166667 + 10000000 - 1) / 10000000 <= 0 && Race.allHumanCarsFinishedCounter == 0)
                        networkWaitingForOtherCars++;
                    if (networkWaitingForOtherCars == 600 / 5)
                    {
                        for (int i = 0; i < Race.carsInThisRace; i++)
                        {
                            if (Race.cars[i].time <= 0)
                                Race.cars[i].time = (Race.winningRaceTime / 10000) * 10000 + (((((long)MathHelper.Clamp((float)Race.totalLaps, 1, 6)) * 100000000) + Race.cars[i].racePosition));
                        }
                    }
                }
            }
        }

        #endregion
    }
}
