/*
 * Applies powerup and collision effects to a race car and to nearby cars in Race.cars, decodes
 * opponents' network packets, and builds the car's render matrices. Effects run on per-car
 * counters such as carHit, carSpin, forcefieldEffect and invisibilityEffect, and each one also
 * starts an avatar animation: on networkAvatar in Xbox Live tournaments, otherwise on avatar. The
 * static receive methods write each decoded packet into the sender's entry in Race.cars. The flags
 * they set, such as networkCarTakingAHit, are read by magnetEffect and setCarMatrices.
 * setCarMatrices turns the current position, yaw, pitch and roll into world, wheel and steering
 * wheel matrices.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;

namespace AvatarGrandPrix2
{
    public partial class Car : DrawableGameComponent
    {
        public enum CarType { Human, CPU, NetworkPlayer, Inactive }
        public static class CarViews { public const int View1 = 0, View2 = 1, View3 = 2, View4 = 3; }

        // The car has done all its laps (or timed out): it drives itself from now on and shows its final time
        public void finishRace()
        {
            autoDriveAfterRace = true;
            // The "Total: " prefix is added only when the race has more than one lap.
            timeString = Race.timeToString(Race.totalLaps > 1 ? "Total: " : "", time, -1).ToString();
        }

        /// <summary>
        /// Maps the powerup code by range: below 100 it is cleared to 0, 100 to 999 becomes
        /// (powerup - 99) * 1000 (for example 101 becomes 2000), and 1000 or more is left
        /// unchanged.
        /// </summary>
        private void deactivatePowerup()
        {
            if (powerup < 100)
            {
                powerup = 0;
            }
            else if (powerup < 1000)
            {
                powerup = (powerup - 99) * 1000;
            }
        }

        private void cancelRunningPowerup()
        {
            // A large invisibility counter is cut to at most 40, so 350 becomes 10 and 300 becomes
            // 40; values of 40 or less are kept.
            if (invisibilityEffect > 40)
            {
                invisibilityEffect = Math.Min(360 - invisibilityEffect, 40);
            }
            forcefieldEffect = 0;
            // The hovering powerup and the shield are keyed by originalIndex, not index.
            Powerups.destroyHoveringPowerupForCar(originalIndex);
            Powerups.loseShield(originalIndex);
        }

        public Vector3 magnetLeft()
        {
            // The point lies 0.08 to the car's side, perpendicular to the heading (sinYaw, 0,
            // cosYaw), and 0.05 above the hovering powerup height; magnetRight mirrors it on the
            // other side.
            return position + new Vector3(0.08f * cosYaw, Powerups.hoveringPowerupYOffset.Y + 0.05f, -0.08f * sinYaw);
        }

        public Vector3 magnetRight()
        {
            return position + new Vector3(-0.08f * cosYaw, Powerups.hoveringPowerupYOffset.Y + 0.05f, 0.08f * sinYaw);
        }

	    public Vector3 carPositionChange()
	    {
		    // Adds an offset of 0.15 along the heading to the distance moved since lastPosition.
		    return new Vector3(sinYaw * 0.15f, 0f, cosYaw * 0.15f) + (position - lastPosition);
	    }

        public void makeCarInvisible()
	    {
		    invisibilityEffect = 360;
            createCarInvisibilitySmokeParticlesAndSoundEffect();
            GameModelManager.deactivateModel(shadowCar);
            // In Xbox Live tournaments the animation goes to networkAvatar; otherwise it goes to
            // avatar.
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                networkAvatar.startAnimation(avatarInvisibleAnimation, 40, Avatar.AvatarAnimationType.PlayImmediately);
            }
            else
            {
		        avatar.startAnimation(avatarInvisibleAnimation, 40, Avatar.AvatarAnimationType.PlayImmediately);
            }
	    }

	    private void makeCarVisible()
	    {
            createCarInvisibilitySmokeParticlesAndSoundEffect();
            // Non-human cars get no shadow back during a qualifying lap; in qualifying the car
            // index is passed, and otherwise -1.
            if (!Race.qualifyingLap || carType == CarType.Human)
            {
                GameModelManager.activateModel(shadowCar, Race.qualifyingLap ? index : -1);
            }
	    }

        private void createCarInvisibilitySmokeParticlesAndSoundEffect()
        {
            // Plays at the engine sound instance's current volume, so it follows the same loudness
            // as the engine.
            Audio.playSoundEffect(invisibilitySound, carEngineSoundEffectInstance.Volume);
            for (int i = 0; i < 5; i ++)
            {
                // Five smoke puffs carry the car's last-frame movement so they travel with it.
                ParticleEngine3D.addParticle(smokeParticle, position, 0.0015f, 0.0015f, 0.0015f, 1f, index, position - lastPosition);
            }
        }

	    public void takeHit()
	    {
            // An active shield takes the whole hit; only the shield is lost.
            if (shielded)
            {
                Powerups.loseShield(originalIndex);
                return;
            }

		    // Ignored while an earlier hit is still counting down, and for network players, whose
		    // hits arrive as the networkCarTakingAHit flag instead.
		    if (carHit > 0 || carType == CarType.NetworkPlayer) {
			    return;
		    }

		    carHit = 60;
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                // Online all three rotation rates use the same positive value; offline each axis
                // gets its own random sign.
                carHitPitchChange = carHitOrientationFrameChange;
                carHitYawChange = carHitOrientationFrameChange;
                carHitRollChange = carHitOrientationFrameChange;
            }
            else
            {
			    // Next(0, 2) gives 0 or 1, so the factor is -1 or +1.
			    carHitPitchChange = (UsefulStuff.random.Next(0, 2) * 2 - 1) * carHitOrientationFrameChange;
			    carHitYawChange = (UsefulStuff.random.Next(0, 2) * 2 - 1) * carHitOrientationFrameChange;
			    carHitRollChange = (UsefulStuff.random.Next(0, 2) * 2 - 1) * carHitOrientationFrameChange;
            }
		    // A hit stops the car dead and resets drift and boost.
		    speed = 0f;
		    currentDrift = 0;
		    speedBoost = 1f;
            // Vibration only for human drivers with vibration enabled, and not while the network
            // game is paused.
            if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
            {
                Input.setControllerVibration(index, 1f, Input.ControllerVibration.Both);
            }
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                networkAvatar.startAnimation(takeHitAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
            }
            else
            {
		        avatar.startAnimation(takeHitAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
            }
	    }

	    public void magnetEffect()
	    {
		    for (int j = 0; j < Race.carsInThisRace; j ++) {
			    float distance = Vector3.Distance(position, Race.cars[j].position);
			    // Only pulls cars that are 1 to 6 units away, not invisible beyond a counter of
			    // 30, and not currently hit either locally or over the network.
			    if (j != originalIndex && Race.cars[j].invisibilityEffect <= 30 && Race.cars[j].carHit == 0 && !Race.cars[j].networkCarTakingAHit && distance > 1f && distance < 6f) {
				    Vector3 directionOfForce = Race.cars[j].position - position;
				    directionOfForce.Normalize();
				    // directionOfForce points from this car to the other, so subtracting it moves
				    // the other car 0.075 toward this one on each call.
				    Race.cars[j].position -= directionOfForce * 0.075f;
				    // The magnet animation starts only when the delay is 0, and the delay is then
				    // set to 70.
				    if (Race.cars[j].avatarMagnetEffectAnimationDelay == 0) {
                        if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                        {
                            Race.cars[j].networkAvatar.startAnimation(Car.avatarMagnetEffectAnimation, 20, Avatar.AvatarAnimationType.PlayImmediately);
                        }
                        else
                        {
					        Race.cars[j].avatar.startAnimation(Car.avatarMagnetEffectAnimation, 20, Avatar.AvatarAnimationType.PlayImmediately);
                        }
					    Race.cars[j].avatarMagnetEffectAnimationDelay = 70;
				    }					
				    // affectedByMagnet is set only on ticks where the global loop counter is a
				    // multiple of 5.
				    if (Game1.globalAnimationLoopCounter % 5L == 0L) {
					    Race.cars[j].affectedByMagnet = true;
				    }
			    }
		    }
            if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
            {
                Input.setControllerVibration(index, 0.1f, Input.ControllerVibration.Both);
            }
	    }

	    public void activateForcefield()
	    {
		    forcefieldEffect = 60;
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                networkAvatar.startAnimation(avatarForcefieldAnimation, 10, Avatar.AvatarAnimationType.PlayImmediately);
            }
            else
            {
		        avatar.startAnimation(avatarForcefieldAnimation, 10, Avatar.AvatarAnimationType.PlayImmediately);
            }
	    }

	    private void applyForcefieldEffect()
	    {
		    // The angle combines the car's yaw, a turn that grows with the forcefield counter, and
		    // a quarter turn per loop tick (counter mod 4). As a result, successive particles land
		    // at four rotating points on a ring of radius 0.3.
		    float particleYaw = yaw + forcefieldEffect % 60 * Car.carHitOrientationFrameChange + Game1.globalAnimationLoopCounter % 4L * MathHelper.PiOver2;
		    Vector3 particleOffset = new Vector3((float)(Math.Sin(particleYaw) * 0.3), 0f, (float)(Math.Cos(particleYaw) * 0.3));
		    ParticleEngine3D.addParticle(forcefieldParticle, position + particleOffset, 0f, 0f, 0f, 1f, index, position - lastPosition);
            for (int j = 0; j < Race.carsInThisRace; j++) {
			    // Any visible car within 2 units is spun; spinCar itself skips cars that are
			    // already spinning or immune.
			    if (j != originalIndex && Race.cars[j].invisibilityEffect < 30 && Vector3.Distance(position, Race.cars[j].position) < 2f) {
                    Race.cars[j].spinCar();
			    }
		    }
		    // The forcefield counts down by one per call, starting at 60 from activateForcefield.
		    forcefieldEffect --;
            if (carType == CarType.Human && TitleScreen.storageStructure.controllerVibration && !Race.networkPaused)
            {
                Input.setControllerVibration(index, 0.1f, Input.ControllerVibration.Both);
            }
	    }

        private void spinCar()
	    {
		    // Has no effect while a spin is running, while spinImmunity is nonzero, or on network
		    // players.
		    if (carSpin == 0 && spinImmunity == 0 && carType != CarType.NetworkPlayer) {
			    carSpin = 30;
                if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
                {
                    networkAvatar.startAnimation(avatarCarSpinAnimation, 5, Avatar.AvatarAnimationType.PlayImmediately);
                }
                else
                {
        		    avatar.startAnimation(avatarCarSpinAnimation, 5, Avatar.AvatarAnimationType.PlayImmediately);
                }
			    // afterCarSpin is reset for the new spin.
			    afterCarSpin = 0;
		    }
	    }

        private void setAvatarCarOffset()
        {
		    Vector3 leftHand;
		    Vector3 rightHand;
		    leftHand = avatar.getBoneWorldRelativeToRoot(62, Car.avatarDrivingPositionPose).Translation;            
            rightHand = avatar.getBoneWorldRelativeToRoot(67, Car.avatarDrivingPositionPose).Translation;
		    // Shifts the avatar so the midpoint between its two hand bones sits at
		    // fixedAvatarCarOffset.
		    avatarCarOffset = Matrix.CreateTranslation(fixedAvatarCarOffset - (leftHand + rightHand) / 2f);
		    // The steering wheel is scaled to the hand spacing divided by 0.0175; for example,
		    // hands 0.35 apart give a scale of 20.
		    avatarSteeringWheelScale = Matrix.CreateScale(Vector3.Distance(leftHand, rightHand) / (0.025f * 0.7f));
        }

        /// <summary>
        /// Same calculation as setAvatarCarOffset, but for networkAvatar; setCarMatrices uses this
        /// scale in Xbox Live tournaments.
        /// </summary>
        private void setNetworkAvatarCarOffset()
        {
            Vector3 leftHand;
            Vector3 rightHand;
            leftHand = networkAvatar.getBoneWorldRelativeToRoot(62, Car.avatarDrivingPositionPose).Translation;
            rightHand = networkAvatar.getBoneWorldRelativeToRoot(67, Car.avatarDrivingPositionPose).Translation;
            networkAvatarCarOffset = Matrix.CreateTranslation(fixedAvatarCarOffset - (leftHand + rightHand) / 2f);
            networkAvatarSteeringWheelScale = Matrix.CreateScale(Vector3.Distance(leftHand, rightHand) / (0.025f * 0.7f));
        }

        public void celebrateMineOrQuestionMarkOrRocketHit()
	    {
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                // There is a 1-in-100 chance of the two-sided celebration; otherwise left and
                // right are equally likely.
                if (UsefulStuff.random.Next(100) == 0)
                {
                    networkAvatar.startAnimation(Car.avatarCelebratingLeftAndRightAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);                    
                }
                else if (UsefulStuff.random.Next(2) == 0)
                {
                    networkAvatar.startAnimation(Car.avatarCelebratingLeftAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);
                }
                else
                {
                    networkAvatar.startAnimation(Car.avatarCelebratingRightAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);
                }
            }
            else
            {
                if (UsefulStuff.random.Next(100) == 0)
                {
                    avatar.startAnimation(Car.avatarCelebratingLeftAndRightAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);
                }
                else if (UsefulStuff.random.Next(2) == 0)
                {
                    avatar.startAnimation(Car.avatarCelebratingLeftAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);
                }
                else
                {
                    avatar.startAnimation(Car.avatarCelebratingRightAnimation, 12, Avatar.AvatarAnimationType.PlayImmediately);
                }
            }
		}

		public void activateShield()
		{
			// Stays set until takeHit consumes it through Powerups.loseShield.
			shielded = true;
            if (Tournament.tournamentType == Tournament.TournamentType.XBoxLive)
            {
                networkAvatar.startAnimation(Car.avatarShieldAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
            }
            else
            {
			    avatar.startAnimation(Car.avatarShieldAnimation, 15, Avatar.AvatarAnimationType.PlayImmediately);
            }
		}

        private static void receiveNetworkCarData(PacketReader packetReader, int senderIndex)
        {
            // Packets from an unknown sender return at once, with nothing read.
            if (senderIndex == -1)
            {
                return;
            }

            // The old position is kept so position minus lastPosition gives the movement per
            // packet, which drives spark velocity here and particles elsewhere.
            Race.cars[senderIndex].lastPosition = Race.cars[senderIndex].position;

            Race.cars[senderIndex].position.X = packetReader.ReadSingle();
            Race.cars[senderIndex].position.Y = packetReader.ReadSingle();
            Race.cars[senderIndex].position.Z = packetReader.ReadSingle();

            // Each angle byte b maps to b / 256 * 2π - π, giving the range [-π, π); for example,
            // 128 gives 0 and 0 gives -π.
            Race.cars[senderIndex].pitch = packetReader.ReadByte() / 256f * MathHelper.TwoPi - MathHelper.Pi;
            Race.cars[senderIndex].yaw = packetReader.ReadByte() / 256f * MathHelper.TwoPi - MathHelper.Pi;
            Race.cars[senderIndex].networkDriftYaw = packetReader.ReadByte() / 256f * MathHelper.TwoPi - MathHelper.Pi;
            // The cached sine and cosine include the drift yaw, so the heading-based helpers
            // follow the drifted direction.
            Race.cars[senderIndex].sinYaw = (float)Math.Sin(Race.cars[senderIndex].yaw + Race.cars[senderIndex].networkDriftYaw);
            Race.cars[senderIndex].cosYaw = (float)Math.Cos(Race.cars[senderIndex].yaw + Race.cars[senderIndex].networkDriftYaw);
            Race.cars[senderIndex].roll = packetReader.ReadByte() / 256f * MathHelper.TwoPi - MathHelper.Pi;

            byte speedRevving = packetReader.ReadByte();
            // Values 0 to 128 encode speed linearly from -2 to +2 times terminal velocity, so 64
            // means stopped. Higher values encode revving while stationary: (b - 160) / 64,
            // clamped to 0 to 1, so 160 or below gives 0 and 224 or above gives 1.
            if (speedRevving <= 128)
            {
                Race.cars[senderIndex].speed = speedRevving / 128f * terminalVelocity[Race.CC] * 4f - terminalVelocity[Race.CC] * 2f;
                Race.cars[senderIndex].revving = 0f;
            }
            else
            {
                Race.cars[senderIndex].revving = MathHelper.Clamp((speedRevving - 160) / 64f, 0f, 1f);
                Race.cars[senderIndex].speed = 0f;
            }

            // The byte maps to a turning amount from -maximumTurningAmount up to just under
            // +maximumTurningAmount.
            Race.cars[senderIndex].turningAmount = packetReader.ReadByte() / 256f * maximumTurningAmount * 2f - maximumTurningAmount;
            Race.cars[senderIndex].trackCollisionIndex = packetReader.ReadInt16();
            // Flag bits are removed from the top down: 8 is taking a hit, 4 is spinning, 2 is
            // sparks and 1 is skidding; for example, 13 means hit, spinning and skidding.
            byte otherData = packetReader.ReadByte();
            if (otherData >= 8)
            {
                Race.cars[senderIndex].networkCarTakingAHit = true;
                otherData -= 8;
            }
            else
            {
                Race.cars[senderIndex].networkCarTakingAHit = false;
            }
            if (otherData >= 4)
            {
                Race.cars[senderIndex].networkCarSpinning = true;
                otherData -= 4;
            }
            else
            {
                Race.cars[senderIndex].networkCarSpinning = false;
            }
            if (otherData >= 2)
            {
		        // Sparks come from wheels 2 and 3, the ones setCarMatrices does not steer, at a
		        // quarter of the per-packet movement.
		        for (int j = 2; j < 4; j ++) {
			        ParticleEngine3D.addParticle(sparkParticle, Race.cars[senderIndex].wheelWorldsWithoutRotation[j].Translation, 0.025f, 0.0125f, 0.0125f, 1f, -1, (Race.cars[senderIndex].position - Race.cars[senderIndex].lastPosition) / 4f);
		        }
                otherData -= 2;
            }
            Race.cars[senderIndex].networkCarSkidding = (otherData >= 1);

            // Records that fresh data for this car arrived this frame.
            Race.cars[senderIndex].networkDataReceivedLastFrame = true;
        }

        private static void receiveNetworkLapData(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1)
            {
                return;
            }

            byte lap = packetReader.ReadByte();
            // An out-of-range lap still has its Int64 read and thrown away, so the reader stays
            // aligned for any data that follows.
            if (lap > 1 && lap - 2 >= Race.cars[senderIndex].lapTimes.Length)
            {
                packetReader.ReadInt64();
                return;
            }
            Race.cars[senderIndex].lap = lap;
            // Laps 0 and 1 carry no time. Lap n stores the time of lap n - 1 at index n - 2; for
            // example, lap 2 fills lapTimes[0].
            if (Race.cars[senderIndex].lap > 1)
            {
                Race.cars[senderIndex].lapTimes[Race.cars[senderIndex].lap - 2] = packetReader.ReadInt64();
                Race.cars[senderIndex].completedLapsTime += Race.cars[senderIndex].lapTimes[Race.cars[senderIndex].lap - 2];
                if (Race.cars[senderIndex].lap > Race.totalLaps)
                {
                    Race.cars[senderIndex].time = Race.cars[senderIndex].completedLapsTime;
                    Race.cars[senderIndex].finishRace();
                    // A winningRaceTime of -1 counts as not yet set; otherwise the smallest
                    // finishing time is kept.
                    if (Race.winningRaceTime == -1L || Race.winningRaceTime > Race.cars[senderIndex].time)
                    {
                        Race.winningRaceTime = Race.cars[senderIndex].time;
                    }
                }
            }
        }

        private static void receiveRaceTimedOutData(PacketReader packetReader, int senderIndex)
        {
            if (senderIndex == -1)
            {
                return;
            }

            Race.cars[senderIndex].time = packetReader.ReadInt64();
            // The code falls as time rises; for example, a time of 1000 gives 9000000000000000 -
            // 10000.
            Race.cars[senderIndex].racePositionCode = (-Race.cars[senderIndex].time) * 10L + 9000000000000000L;
        }

        public void setCarMatrices()
        {
            // Spin rotation is about the vertical axis, proportional to the remaining carSpin
            // count, and is the identity when the car is not spinning.
            Matrix spinMatrix = (carSpin > 0) ? Matrix.CreateFromYawPitchRoll(carSpinOrientationFrameChange * (float)carSpin, 0f, 0f) : Matrix.Identity;

            world = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(position);

            for (int i = 0; i < 4; i++)
            {
                // Places each wheel by its offset in car space before any height correction.
                wheelWorldsWithoutRotation[i] = wheelOffsetMatrices[i] * world;

                if (carHit == 0 && !networkCarTakingAHit)
                {
                    // When the car isn't hit, each wheel is shifted along its own up axis by the
                    // gap between its world height and wheelHeights[i] plus wheelHeight. During a
                    // network hit wheelHeightMatrix is applied instead, and during a local hit no
                    // correction is made.
                    wheelWorldsWithoutRotation[i] = Matrix.CreateTranslation(0f, wheelHeights[i] - wheelWorldsWithoutRotation[i].Translation.Y + wheelHeight, 0f) * wheelWorldsWithoutRotation[i];
                }
                else if (networkCarTakingAHit)
                {
                    wheelWorldsWithoutRotation[i] = wheelHeightMatrix * wheelWorldsWithoutRotation[i];
                }

                if (carSpin > 0)
                {
                    // The spin-including wheel matrices are written only while a spin runs.
                    wheelWorldsWithoutRotationOrCarSpin[i] = spinMatrix * wheelWorldsWithoutRotation[i];
                }

                // Only the front wheels (indices 0 and 1) turn with frontWheelYaw; all four roll
                // by wheelPitch.
                wheelWorlds[i] = Matrix.CreateFromYawPitchRoll((i < 2) ? frontWheelYaw : 0f, wheelPitch, 0f) * wheelWorldsWithoutRotation[i];
            }
            // The steering wheel turns six times the front wheel angle, in the opposite direction,
            // and uses the scale of whichever avatar this tournament type animates.
            steeringWheelWorldMatrix = ((Tournament.tournamentType == Tournament.TournamentType.XBoxLive) ? networkAvatarSteeringWheelScale : avatarSteeringWheelScale) * Matrix.CreateRotationZ(-frontWheelYaw * 6f) * steeringWheelOffset * world;
        }
    }
}
