/*
 * Records, stores and replays a per-track ghost lap. Each track has a GhostCarStructure that
 * holds, for every mirror/reverse combination and CC class, a best time and a list of packed
 * per-frame poses. Each structure is saved to its own file through load and save callbacks
 * registered with the title screen's storage. setNewGhostCar copies a car's recorded frames into a
 * slot and saves that track's file. resetGhostCar either arms playback, by choosing the slot and
 * enabling the component, or wipes a slot that does not match the top local score. While enabled,
 * Update unpacks one pose per race frame into the ghost model, and the constructor must run first
 * because the static methods go through the instance it stores.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace AvatarGrandPrix2
{
	public class GhostCar : GameComponent
	{
		#region Structures
		/// <summary>
		/// One saved record per track, with times and ghostCars both indexed [mirror/reverse index,
		/// CC]. A slot whose time is still sixtySeconds and whose list is empty holds no ghost.
		/// </summary>
		public struct GhostCarStructure
		{
			public int uniqueCode;
			public long[,] times;																	//mirror=1,reverse=2,both=3; CC
			public List<long>[,] ghostCars;															//mirror=1,reverse=2,both=3; CC
			public int uniqueCode2;
			
			/// <summary>
			/// The bool is ignored; it only gives the struct a constructor that fills every slot.
			/// Both codes get the same storage constant and times start at sixtySeconds. Each list
			/// is pre-sized to 3700 frames (60 * 60 + 100), so adding up to that many frames does
			/// not grow it.
			/// </summary>
			public GhostCarStructure(bool newInstance)
			{
				uniqueCode = storageUniqueCode;
				uniqueCode2 = storageUniqueCode;

				times = new long[4, 3];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 3; j++) times[i, j] = sixtySeconds;
				}

				ghostCars = new List<long>[4, 3];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 3; j++) ghostCars[i, j] = new List<long>(60 * 60 + 100);
				}
			}
		}

		#endregion

		#region Variables
		private const int storageUniqueCode = 2000007;
		/// <summary>
		/// 599,999,999 ticks at 10,000,000 ticks per second, one tick short of 60 seconds. It
		/// serves as the no-time value, and only a stored time below it counts as a real lap.
		/// </summary>
		private const int sixtySeconds = 59 * 10000000 + 9999999;

		private static int ghostCarModel;
		private static GhostCar ghostCar;
		/// <summary>
		/// Indexed by track number, and ghostCarFiles holds the matching storage handle returned by
		/// addFilename.
		/// </summary>
		public static GhostCarStructure[] ghostCars = new GhostCarStructure[TrackConstants.numberOfTracks];
		private static int[] ghostCarFiles = new int[TrackConstants.numberOfTracks];
		/// <summary>
		/// The slot that resetGhostCar chose and Update plays back; mirrorAndReverseIndex is mirror
		/// 1 plus reverse 2.
		/// </summary>
		private static int track, CC, mirrorAndReverseIndex;

		/// <summary>
		/// The ghost's position scaled for the track map, with x negated in mirror mode.
		/// </summary>
		public static Vector2 ghostCarMapPositionOffset;
		public static float ghostCarAlpha;

		#endregion

		#region Initialisation
		public GhostCar(Game game)
			: base(game)
		{
			// The static methods reach the component through this reference, so none of them can
			// be used before this constructor has run.
			ghostCar = this;
			
			ghostCarModel = GameModelManager.addModel(game.Content.Load<Model>("models\\ghostcar"), GameModel.Lights.Off, GameModel.ShadowMode.Off);
			Game1.loadProgress = 0.8425f;

			// Each track file gets its own load/save pair because the callbacks take no track
			// argument; the pair for track n reads and writes ghostCars[n].
			ghostCarFiles[0] = TitleScreen.storage.addFilename("ghostcar0.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar0, saveGhostCar0, 1);
			ghostCarFiles[1] = TitleScreen.storage.addFilename("ghostcar1.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar1, saveGhostCar1, 1);
			ghostCarFiles[2] = TitleScreen.storage.addFilename("ghostcar2.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar2, saveGhostCar2, 1);
			ghostCarFiles[3] = TitleScreen.storage.addFilename("ghostcar3.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar3, saveGhostCar3, 1);
			ghostCarFiles[4] = TitleScreen.storage.addFilename("ghostcar4.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar4, saveGhostCar4, 1);
			ghostCarFiles[5] = TitleScreen.storage.addFilename("ghostcar5.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar5, saveGhostCar5, 1);
			ghostCarFiles[6] = TitleScreen.storage.addFilename("ghostcar6.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar6, saveGhostCar6, 1);
			ghostCarFiles[7] = TitleScreen.storage.addFilename("ghostcar7.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar7, saveGhostCar7, 1);
			ghostCarFiles[8] = TitleScreen.storage.addFilename("ghostcar8.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar8, saveGhostCar8, 1);
			ghostCarFiles[9] = TitleScreen.storage.addFilename("ghostcar9.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar9, saveGhostCar9, 1);
			ghostCarFiles[10] = TitleScreen.storage.addFilename("ghostcar10.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar10, saveGhostCar10, 1);
			ghostCarFiles[11] = TitleScreen.storage.addFilename("ghostcar11.dat", storageUniqueCode, typeof(GhostCarStructure), loadGhostCar11, saveGhostCar11, 1);

			// Every track starts with empty slots.
			for (int i = 0; i < ghostCars.Length; i++) ghostCars[i] = new GhostCarStructure(true);

			// Stays off until resetGhostCar finds a ghost to play.
			Enabled = false;
			Game1.loadProgress = 0.8502f;
		}

		public void loadGhostCar0(object ghostCar)
		{
			ghostCars[0] = (GhostCarStructure)ghostCar;
		}

		/// <summary>
		/// Boxing copies the struct, but the copy still refers to the same times array and lists
		/// held in ghostCars[0]; the same holds for every save method.
		/// </summary>
		public object saveGhostCar0()
		{
			return ghostCars[0];
		}

		public void loadGhostCar1(object ghostCar)
		{
			ghostCars[1] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar1()
		{
			return ghostCars[1];
		}

		public void loadGhostCar2(object ghostCar)
		{
			ghostCars[2] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar2()
		{
			return ghostCars[2];
		}

		public void loadGhostCar3(object ghostCar)
		{
			ghostCars[3] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar3()
		{
			return ghostCars[3];
		}

		public void loadGhostCar4(object ghostCar)
		{
			ghostCars[4] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar4()
		{
			return ghostCars[4];
		}

		public void loadGhostCar5(object ghostCar)
		{
			ghostCars[5] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar5()
		{
			return ghostCars[5];
		}

		public void loadGhostCar6(object ghostCar)
		{
			ghostCars[6] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar6()
		{
			return ghostCars[6];
		}

		public void loadGhostCar7(object ghostCar)
		{
			ghostCars[7] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar7()
		{
			return ghostCars[7];
		}

		public void loadGhostCar8(object ghostCar)
		{
			ghostCars[8] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar8()
		{
			return ghostCars[8];
		}

		public void loadGhostCar9(object ghostCar)
		{
			ghostCars[9] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar9()
		{
			return ghostCars[9];
		}

		public void loadGhostCar10(object ghostCar)
		{
			ghostCars[10] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar10()
		{
			return ghostCars[10];
		}

		public void loadGhostCar11(object ghostCar)
		{
			ghostCars[11] = (GhostCarStructure)ghostCar;
		}

		public object saveGhostCar11()
		{
			return ghostCars[11];
		}
		#endregion

		#region Updating
		public override void Update(GameTime gameTime)
		{
			// Playback is keyed to the race frame counter offset by 325, so recorded frame 0 plays
			// on race frame 325, and earlier race frames give negative values that draw nothing.
			int frame = Race.frameCounter - 325;
			if (frame == 0)
			{
				// The model is shown on the first recorded frame and hidden on the frame just
				// after the last one.
				GameModelManager.activateModel(ghostCarModel);
			}
			else if (frame == ghostCars[track].ghostCars[mirrorAndReverseIndex, CC].Count)
			{
				GameModelManager.deactivateModel(ghostCarModel);
			}

			if (frame >= 0 && frame < ghostCars[track].ghostCars[mirrorAndReverseIndex, CC].Count)
			{
				// Alpha rises from 0 over the first 30 frames and falls over the last 30. Between
				// them, ghostCarAlpha keeps the last value set.
				if (frame < 30) ghostCarAlpha = UsefulStuff.transition(0, 30, frame, false, false);
				else if (frame > ghostCars[track].ghostCars[mirrorAndReverseIndex, CC].Count - 30) ghostCarAlpha = UsefulStuff.transition(ghostCars[track].ghostCars[mirrorAndReverseIndex, CC].Count,
					ghostCars[track].ghostCars[mirrorAndReverseIndex, CC].Count - 30, frame, false, false);
				GameModelManager.models[ghostCarModel].alphaForNextDrawCall = ghostCarAlpha;


				// Each frame is one long packing six fields, lowest first: pitch 7 bits, yaw 8,
				// roll 7, x 14, y 12 and z 14, 62 bits in all. Each field is taken with a modulo
				// and then divided off.
				long positionAndRotationData = ghostCars[track].ghostCars[mirrorAndReverseIndex, CC][frame];

				// Angles use steps of 2π/256, so pitch and roll span -π/2 to just under π/2, and
				// yaw spans -π to just under π; a raw yaw of 128 gives 0.
				float pitch = (positionAndRotationData % 128) * (float)(2 * Math.PI / 256) - (float)(Math.PI / 2);
				positionAndRotationData /= 128;
				float yaw = (positionAndRotationData % 256) * (float)(2 * Math.PI / 256) - (float)Math.PI;
				positionAndRotationData /= 256;
				float roll = (positionAndRotationData % 128) * (float)(2 * Math.PI / 256) - (float)(Math.PI / 2);
				positionAndRotationData /= 128;
				// Positions map into fixed ranges: x from -29 to under 22, y from -11 to under 6,
				// z from -27 to under 45. For example, a raw x of 8192 gives 8192 × 51/16384 − 29
				// = −3.5.
				float x = (positionAndRotationData % 16384) * (51 / 16384f) - 29;
				positionAndRotationData /= 16384;
				float y = (positionAndRotationData % 4096) * (17 / 4096f) - 11;
				positionAndRotationData /= 4096;
				float z = (positionAndRotationData % 16384) * (72 / 16384f) - 27;

				GameModelManager.models[ghostCarModel].rotate(pitch, yaw, roll);
				GameModelManager.models[ghostCarModel].position(x, y, z);

				ghostCarMapPositionOffset = new Vector2(x * 4.067405f * (Race.mirrorMode ? -1 : 1), z * 4.067405f);
			}

			base.Update(gameTime);
		}
		#endregion

		#region Ghost car setting
		/// <summary>
		/// The track and CC parameters shadow the static fields, so the playback slot is not
		/// changed here. The car's frames are copied up to the first -1 or the end of its array,
		/// and then the whole track file is saved.
		/// </summary>
		public static void setNewGhostCar(long time, int car, int track, int CC, bool mirror, bool reverse)
		{
			int mirrorAndReverse = (mirror ? 1 : 0) + (reverse ? 2 : 0);

			ghostCars[track].times[mirrorAndReverse, CC] = time;

			ghostCars[track].ghostCars[mirrorAndReverse, CC].Clear();
			for (int i = 0; i < Race.cars[car].ghostCar.Length; i++)
			{
				if (Race.cars[car].ghostCar[i] == -1) break;
				ghostCars[track].ghostCars[mirrorAndReverse, CC].Add(Race.cars[car].ghostCar[i]);
			}

			TitleScreen.storage.save(ghostCarFiles[track]);
		}

		public static void resetGhostCar(int track, int CC, bool mirror, bool reverse)
		{
			// When the ghost-car setting in storage is off, this returns early and leaves the slot
			// and the enabled state untouched.
			if (!TitleScreen.storageStructure.ghostCars) return;

			int mirrorAndReverse = (mirror ? 1 : 0) + (reverse ? 2 : 0);
			int onlineScoreboard = TitleScreen.getOnlineScoreboardIndex(track, CC, mirror, reverse);
			// Plays back only a real time below sixtySeconds that also equals the first entry of
			// the matching local high-score list. A stored time that is no longer that first entry
			// causes the slot to be wiped.
			if (ghostCars[track].times[mirrorAndReverse, CC] < sixtySeconds && OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboard].Count > 0 &&
				ghostCars[track].times[mirrorAndReverse, CC] == OnlineScores.onlineScoresStructure.localHighScoreScores[onlineScoreboard][0])
			{
				GhostCar.track = track; GhostCar.CC = CC; GhostCar.mirrorAndReverseIndex = mirrorAndReverse;
				ghostCar.Enabled = true;
			}
			else
			{
				// Wiping a slot does not change whether the component is enabled.
				ghostCars[track].times[mirrorAndReverse, CC] = sixtySeconds; ghostCars[track].ghostCars[mirrorAndReverse, CC].Clear();
			}
		}

		/// <summary>
		/// Hides the ghost model and stops Update from running.
		/// </summary>
		public static void disableGhostCar()
		{
			GameModelManager.deactivateModel(ghostCarModel);
			ghostCar.Enabled = false;
		}
		#endregion

		public static bool isActive()
		{
			return ghostCar.Enabled;
		}
	}
}
