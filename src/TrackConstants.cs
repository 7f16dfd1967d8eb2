// The twelve tracks: names, models, lighting, cameras, powerup boxes, time trial targets, the in-race
// map, and the collision strips and angle tables the cars drive on. Everything but the names is read
// from Content/tracks.txt (its header describes the format) or computed from it when the game loads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix2
{
	public static class TrackConstants
	{
		public const int numberOfTracks = 12;

		// Names (read by static initialisers, so they are set here rather than loaded)
		public static readonly string[] trackNames = new string[numberOfTracks] { "Beach", "Castle", "City", "Company", "Desert", "Volcano", "Holiday Resort", "Mountain", "Mountain 2", "Night Race", "Training", "Temple" };

		// Models (indices into GameModelManager.models; -1 where a track has no such model)
		public static int[] trackModels = new int[numberOfTracks];
		public static int[] trackAfterShadowsModels = new int[numberOfTracks];
		public static int[] trackSkyModels = new int[numberOfTracks];
		public static bool[] trackHasAfterShadowsModel = new bool[numberOfTracks];
		public static bool[] trackHasSkyModel = new bool[numberOfTracks];

		// Lighting: the direction the light travels (unit length; a car's shadow caster sits one step back
		// along it) and the orthographic light view that covers the whole track for the shadow map
		public static bool[] trackHasShadows = new bool[numberOfTracks];
		public static Vector3[] trackLightDirection = new Vector3[numberOfTracks];
		static Vector3[] shadowLightPositions = new Vector3[numberOfTracks];
		static Vector3[] shadowLightTargets = new Vector3[numberOfTracks];
		static float[] shadowOrthographicWidths = new float[numberOfTracks];
		const float shadowLightDistance = 50;

		// Cameras: overhead view behind the title screen, and where the camera starts before it swoops
		// down behind the player's car at the start of a race
		public static Vector3[] trackOverheadCameraPositions = new Vector3[numberOfTracks];
		public static Vector3[] trackOverheadCameraTargets = new Vector3[numberOfTracks];
		public static Vector3[] initialTrackCameraPositions = new Vector3[numberOfTracks];
		public static Vector3[] initialTrackCameraTargets = new Vector3[numberOfTracks];

		// Time trial targets in ticks, [CC, reverse ? 1 : 0, track]
		public static long[, ,] timeTrialTargets = new long[3, 2, numberOfTracks];

		// Powerup boxes (world positions; the road height is the box's height so cars drive through them)
		public const int maximumPowerupBoxes = 18;
		public static Vector3[][] powerupPositions = new Vector3[numberOfTracks][];

		// Collision strip: one cross-section of the road per centre point, ten floats each:
		//   0-2 X, height, Z of the road's edge on the right of the direction of travel (normal mode)
		//   3-5 X, height, Z of the edge on the left
		//   6-7 how far from the centre line the drivable road reaches on the right and on the left
		//       (beyond is kerb, up to the edge)
		//   8-9 distance from the centre line to the right and to the left edge
		// Quad n lies between cross-sections n and n + 1 (a car's trackCollisionIndex is 10 * n). The last
		// cross-section repeats the first, so the strip is a closed loop. Quad 0 is the starting grid: it
		// runs along +z from the start line at the origin to z = 8.
		public const int collisionStride = 10;
		const float kerbWidth = 0.6f;
		public static float[][] trackCollision = new float[numberOfTracks][];
		public static Vector2[][] centrePoints = new Vector2[numberOfTracks][];
		public static Vector2[][] drivableCentrePoints = new Vector2[numberOfTracks][];
		public static Vector2[][] originalTrackCentrePoints = new Vector2[numberOfTracks][];

		// Yaw (0 = +z, increasing towards +x) along each quad, [track][trackCollisionIndex / 10]: the
		// direction of the quad itself, and that direction smoothed over about a unit either side
		public static float[][] trackAnglesActual = new float[numberOfTracks][];
		public static float[][] trackAnglesActualReverse = new float[numberOfTracks][];
		public static float[][] trackAnglesInterpolated = new float[numberOfTracks][];
		public static float[][] trackAnglesInterpolatedReverse = new float[numberOfTracks][];

		// In-race map. Each track's map is a 300x300 section of images\maps, drawn around the player's car
		// in a 150x150 viewport framed by images\mapbox, at mapScale pixels per world unit (the scale the
		// cars use for carMapPositionOffset); world +x is to the left and +z up, the origin at the centre.
		public const float mapScale = 4.067405f;
		public static Texture2D mapsImage;
		public static Texture2D mapIconsImage;
		public static Texture2D mapBoxImage;
		public static readonly Vector2 mapDrawPosition = new Vector2(75, 75);
		public static readonly Vector2 mapDrawingCentre = new Vector2(150, 150);
		public static Rectangle[] mapDrawingSection = new Rectangle[numberOfTracks];
		public static readonly Rectangle startFinishIconDrawingSection = new Rectangle(0, 0, 16, 16);
		public static readonly Rectangle powerupIconDrawingSection = new Rectangle(16, 0, 16, 16);
		public static readonly Rectangle carIconDrawingSection = new Rectangle(32, 0, 16, 16);
		public static readonly Vector2 startFinishIconDrawingCentre = new Vector2(8, 8);
		public static readonly Vector2 powerupIconDrawingCentre = new Vector2(8, 8);
		public static readonly Vector2 carIconDrawingCentre = new Vector2(8, 8);
		public static Vector2[][] mapPowerUpPositions = new Vector2[numberOfTracks][];
		public static Vector2[][] mapPowerUpPositionsMirror = new Vector2[numberOfTracks][];

		// Curve sampling: samples per control point segment when measuring the centre line
		const int samplesPerSegment = 100;

		/// <summary>
		/// One track as read from the file. The nullable fields stay null until their line is read,
		/// so checkTrack can find any that are missing.
		/// </summary>
		class TrackDescription
		{
			public string name;
			public bool? sky, afterShadows, shadows;
			public Vector3? light, overheadPosition, overheadTarget, startPosition, startTarget;
			public double quadLength;
			public double[,] timeTrial = new double[3, 2];
			public bool[] timeTrialRead = new bool[3];
			public List<double[]> boxes = new List<double[]>();
			public List<double[]> points = new List<double[]>(); // x, height, z, width
		}

		/// <summary>
		/// The whole file is read and checked first, so a bad file fails with its line number
		/// before any content is loaded.
		/// </summary>
		public static void initialiseTrackConstants(Game1 game)
		{
			List<TrackDescription> tracks;
			using (Stream stream = TitleContainer.OpenStream(Path.Combine(game.Content.RootDirectory, "tracks.txt")))
			using (StreamReader reader = new StreamReader(stream))
			{
				tracks = readTracks(reader);
			}

			mapsImage = game.Content.Load<Texture2D>(@"images\maps");
			mapIconsImage = game.Content.Load<Texture2D>(@"images\mapicons");
			mapBoxImage = game.Content.Load<Texture2D>(@"images\mapbox");

			for (int track = 0; track < numberOfTracks; track++)
			{
				TrackDescription description = tracks[track];

				buildTrack(track, description);

				// checkTrack has already required every one of these, so Value cannot throw here.
				trackHasSkyModel[track] = description.sky.Value;
				trackHasAfterShadowsModel[track] = description.afterShadows.Value;
				trackHasShadows[track] = description.shadows.Value;
				trackOverheadCameraPositions[track] = description.overheadPosition.Value;
				trackOverheadCameraTargets[track] = description.overheadTarget.Value;
				initialTrackCameraPositions[track] = description.startPosition.Value;
				initialTrackCameraTargets[track] = description.startTarget.Value;
				for (int CC = 0; CC < 3; CC++)
				{
					for (int reverse = 0; reverse < 2; reverse++)
					{
						// Seconds become ticks at ten million per second: 45.5 s gives
						// 455,000,000.
						timeTrialTargets[CC, reverse, track] = (long)Math.Round(description.timeTrial[CC, reverse] * TimeSpan.TicksPerSecond);
					}
				}
				// The maps image holds six 300x300 sections per row: track 7 uses the one at (300,
				// 300).
				mapDrawingSection[track] = new Rectangle((track % 6) * 300, (track / 6) * 300, 300, 300);

				trackModels[track] = GameModelManager.addModel(game.Content.Load<Model>(@"models\tracks\track" + track), GameModel.Lights.Three, GameModel.ShadowMode.CastDrawAndRender);
				trackAfterShadowsModels[track] = trackHasAfterShadowsModel[track] ?
					GameModelManager.addModel(game.Content.Load<Model>(@"models\tracks\trackaftershadows" + track), GameModel.Lights.Off, GameModel.ShadowMode.AfterShadows) : -1;
				trackSkyModels[track] = trackHasSkyModel[track] ?
					GameModelManager.addModel(game.Content.Load<Model>(@"models\tracks\sky" + track), GameModel.Lights.Off, GameModel.ShadowMode.Off) : -1;

				// Reaches 0.448 after the last track.
				Game1.loadProgress = 0.448f * (track + 1) / numberOfTracks;
			}
		}

		public static void turnShadowsOnForTrack(int track)
		{
			if (trackHasShadows[track])
			{
				GameModelManager.turnShadowsOn(shadowLightPositions[track], shadowLightTargets[track], Camera.ProjectionMode.Orthographic, shadowOrthographicWidths[track]);
			}
			else
			{
				GameModelManager.turnShadowsOff();
			}
		}

		#region Reading tracks.txt
		/// <summary>
		/// Parses the file into twelve descriptions and throws InvalidDataException naming the line
		/// of any error.
		/// </summary>
		static List<TrackDescription> readTracks(TextReader reader)
		{
			List<TrackDescription> tracks = new List<TrackDescription>();
			TrackDescription current = null;
			string line;
			int lineNumber = 0;

			while ((line = reader.ReadLine()) != null)
			{
				lineNumber++;
				// Everything after '#' on a line is ignored, and blank lines are skipped.
				int comment = line.IndexOf('#');
				if (comment >= 0)
				{
					line = line.Substring(0, comment);
				}
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}

				string keyword = words[0];
				// Outside a track block the only accepted line is "track <number> <name>".
				if (current == null)
				{
					if (keyword != "track" || words.Length < 3)
					{
						throw badLine(lineNumber, "expected \"track <number> <name>\"");
					}
					// Tracks must come in order from 0 to 11, and a thirteenth is rejected.
					if (readInt(words[1], lineNumber) != tracks.Count || tracks.Count == numberOfTracks)
					{
						throw badLine(lineNumber, "tracks must be numbered 0 to " + (numberOfTracks - 1) + " in order");
					}
					current = new TrackDescription();
					// The name's words are rejoined with single spaces, so "Holiday Resort"
					// matches however it is spaced in the file.
					current.name = string.Join(" ", words, 2, words.Length - 2);
					if (current.name != trackNames[tracks.Count])
					{
						throw badLine(lineNumber, "track " + tracks.Count + " is " + trackNames[tracks.Count]);
					}
					continue;
				}

				// Repeating a setting overwrites it, while point and boxes lines add up.
				switch (keyword)
				{
					case "sky":
						current.sky = readSwitch(words, "yes", "no", lineNumber);
						break;
					case "aftershadows":
						current.afterShadows = readSwitch(words, "yes", "no", lineNumber);
						break;
					case "shadows":
						current.shadows = readSwitch(words, "on", "off", lineNumber);
						break;
					case "light":
						double[] light = readNumbers(words, 3, lineNumber);
						current.light = new Vector3((float)light[0], (float)light[1], (float)light[2]);
						break;
					case "overheadcamera":
					case "startcamera":
						double[] camera = readNumbers(words, 6, lineNumber);
						Vector3 position = new Vector3((float)camera[0], (float)camera[1], (float)camera[2]);
						Vector3 target = new Vector3((float)camera[3], (float)camera[4], (float)camera[5]);
						if (keyword == "overheadcamera")
						{
							current.overheadPosition = position;
							current.overheadTarget = target;
						}
						else
						{
							current.startPosition = position;
							current.startTarget = target;
						}
						break;
					case "quadlength":
						// quadLength stays 0 until this line is read, which is how checkTrack
						// finds it missing.
						current.quadLength = readNumbers(words, 1, lineNumber)[0];
						if (current.quadLength < 0.1)
						{
							throw badLine(lineNumber, "quad length too small");
						}
						break;
					case "timetrial":
						// CC becomes the index 0 to 2 used by timeTrialTargets.
						int CC = words.Length > 1 ? Array.IndexOf(new string[] { "50cc", "100cc", "150cc" }, words[1]) : -1;
						if (CC < 0 || words.Length != 4)
						{
							throw badLine(lineNumber, "expected \"timetrial <50cc|100cc|150cc> <normal seconds> <reverse seconds>\"");
						}
						current.timeTrial[CC, 0] = readDouble(words[2], lineNumber);
						current.timeTrial[CC, 1] = readDouble(words[3], lineNumber);
						current.timeTrialRead[CC] = true;
						break;
					case "boxes":
						if (words.Length < 3)
						{
							throw badLine(lineNumber, "expected \"boxes <distance> <offset> ...\"");
						}
						// The first number is a distance along the lap; each further number is a
						// sideways offset that makes one box at that distance.
						double[] row = readNumbers(words, words.Length - 1, lineNumber);
						for (int i = 1; i < row.Length; i++)
						{
							current.boxes.Add(new double[] { row[0], row[i] });
						}
						break;
					case "point":
						double[] point = readNumbers(words, 4, lineNumber);
						if (point[3] < 2)
						{
							throw badLine(lineNumber, "road narrower than 2");
						}
						// The file gives x, z, height, width; they are stored as x, height, z,
						// width.
						current.points.Add(new double[] { point[0], point[2], point[1], point[3] });
						break;
					case "end":
						checkTrack(current, tracks.Count, lineNumber);
						tracks.Add(current);
						current = null;
						break;
					default:
						throw badLine(lineNumber, "unknown keyword \"" + keyword + "\"");
				}
			}

			if (current != null || tracks.Count != numberOfTracks)
			{
				throw new InvalidDataException("tracks.txt: expected " + numberOfTracks + " tracks, each ending with \"end\"");
			}
			return tracks;
		}

		/// <summary>
		/// Runs at each "end", so its errors report that line.
		/// </summary>
		static void checkTrack(TrackDescription track, int index, int lineNumber)
		{
			if (track.sky == null || track.afterShadows == null || track.shadows == null || track.light == null || track.overheadPosition == null ||
				track.startPosition == null || track.quadLength == 0 || !track.timeTrialRead[0] || !track.timeTrialRead[1] || !track.timeTrialRead[2])
			{
				throw badLine(lineNumber, "track " + index + " needs sky, aftershadows, shadows, light, overheadcamera, startcamera, quadlength and three timetrial lines");
			}
			Vector3 light = track.light.Value;
			// The light needs a downward part but must stay at least about 2.6 degrees from
			// vertical. The shadow view is built with Vector3.Up as its up vector, and a vertical
			// view direction would make that look-at degenerate.
			if (light.Y >= 0 || Math.Abs(light.Y) > 0.999f * light.Length())
			{
				throw badLine(lineNumber, "track " + index + ": the light must point down, but not straight down");
			}
			// The grid must start at the origin and run 8 along +z at height 0, matching quad 0 of
			// the strip.
			if (track.points.Count < 4 || track.points[0][0] != 0 || track.points[0][1] != 0 || track.points[0][2] != 0 || track.points[1][0] != 0 || track.points[1][1] != 0 || track.points[1][2] != 8)
			{
				throw badLine(lineNumber, "track " + index + ": the first two points must be the start line (0 0, height 0) and the end of the grid (0 8, height 0), then at least two more");
			}
			if (track.boxes.Count > maximumPowerupBoxes)
			{
				throw badLine(lineNumber, "track " + index + ": more than " + maximumPowerupBoxes + " powerup boxes");
			}
		}

		static bool readSwitch(string[] words, string on, string off, int lineNumber)
		{
			if (words.Length == 2 && (words[1] == on || words[1] == off))
			{
				return words[1] == on;
			}
			throw badLine(lineNumber, "expected \"" + words[0] + " " + on + "\" or \"" + words[0] + " " + off + "\"");
		}

		static double[] readNumbers(string[] words, int count, int lineNumber)
		{
			if (words.Length != count + 1)
			{
				throw badLine(lineNumber, "\"" + words[0] + "\" takes " + count + " numbers");
			}
			double[] numbers = new double[count];
			for (int i = 0; i < count; i++)
			{
				numbers[i] = readDouble(words[i + 1], lineNumber);
			}
			return numbers;
		}

		static double readDouble(string word, int lineNumber)
		{
			double value;
			// Invariant culture, so a decimal point parses the same on any machine.
			if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				throw badLine(lineNumber, "\"" + word + "\" is not a number");
			}
			return value;
		}

		static int readInt(string word, int lineNumber)
		{
			int value;
			if (!int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				throw badLine(lineNumber, "\"" + word + "\" is not a whole number");
			}
			return value;
		}

		static Exception badLine(int lineNumber, string message)
		{
			return new InvalidDataException("tracks.txt line " + lineNumber + ": " + message);
		}
		#endregion

		#region Building a track
		// The centre line is a closed centripetal Catmull-Rom curve through the points (x, height, z).
		// The grid (first point to second) is one quad; the rest of the loop is cut into quads of equal
		// length, as near to the track's quad length as divides the loop evenly.
		static void buildTrack(int track, TrackDescription description)
		{
			List<double[]> points = description.points;
			int segments = points.Count;

			// Measure the loop after the grid
			List<double[]> distances = new List<double[]>();
			double loopLength = 0;
			// Segment 0 is the grid. Segments 1 to segments - 1 make the rest of the loop, the
			// last joining back to the first point. distances[j] holds the running length at each
			// sample of segment j + 1.
			for (int segment = 1; segment < segments; segment++)
			{
				double[] cumulative = new double[samplesPerSegment + 1];
				double[] previous = curvePoint(points, segment, 0);
				cumulative[0] = loopLength;
				for (int i = 1; i <= samplesPerSegment; i++)
				{
					double[] next = curvePoint(points, segment, (double)i / samplesPerSegment);
					// Length counts x and z only; changes in height do not add to it.
					loopLength += Math.Sqrt((next[0] - previous[0]) * (next[0] - previous[0]) + (next[2] - previous[2]) * (next[2] - previous[2]));
					cumulative[i] = loopLength;
					previous = next;
				}
				distances.Add(cumulative);
			}

			// Centre points (x, height, z) and road widths; the last repeats the first
			int quads = Math.Max(1, (int)Math.Round(loopLength / description.quadLength)) + 1;
			double[][] centre = new double[quads + 1][];
			double[] width = new double[quads + 1];
			centre[0] = curvePoint(points, 0, 0);
			width[0] = points[0][3];
			centre[1] = curvePoint(points, 1, 0);
			width[1] = points[1][3];
			int currentSegment = 0;
			// centre[1] is the end of the grid, at distance 0 along the loop, and centre[quads]
			// closes the loop. So only the points in between are placed here, loopLength / (quads
			// - 1) apart.
			for (int k = 1; k < quads - 1; k++)
			{
				double distance = loopLength * k / (quads - 1);
				// distance always stays below loopLength, so this never runs past the last
				// segment.
				while (distances[currentSegment][samplesPerSegment] < distance)
				{
					currentSegment++;
				}
				double[] cumulative = distances[currentSegment];
				int i = 0;
				// Stops one short so cumulative[i + 1] stays in range; the position within that
				// sample gap is then interpolated linearly to get u.
				while (i < samplesPerSegment - 1 && cumulative[i + 1] < distance)
				{
					i++;
				}
				double u = (i + (distance - cumulative[i]) / (cumulative[i + 1] - cumulative[i])) / samplesPerSegment;
				centre[k + 1] = curvePoint(points, currentSegment + 1, u);
				// Width eases between the two control points' widths with a smoothstep, so it
				// changes slowly near each point. The modulo takes the last segment's far width
				// from the first point.
				double smooth = u * u * (3 - 2 * u);
				width[k + 1] = points[currentSegment + 1][3] + (points[(currentSegment + 2) % segments][3] - points[currentSegment + 1][3]) * smooth;
			}
			centre[quads] = centre[0];
			width[quads] = width[0];

			// Left normals (towards +x when heading along +z), halfway between the directions either side
			Vector2[] left = new Vector2[quads + 1];
			for (int i = 0; i <= quads; i++)
			{
				// centre[quads] equals centre[0], so the neighbours wrap to quads - 1 and 1
				// instead of the duplicate.
				double[] previous = centre[i == 0 ? quads - 1 : i - 1];
				double[] next = centre[i == quads ? 1 : i + 1];
				Vector2 direction = Vector2.Normalize(new Vector2((float)(centre[i][0] - previous[0]), (float)(centre[i][2] - previous[2])))
					+ Vector2.Normalize(new Vector2((float)(next[0] - centre[i][0]), (float)(next[2] - centre[i][2])));
				direction.Normalize();
				// Turning the heading (x, z) into (z, -x) gives the left side: heading along +z
				// points it to +x.
				left[i] = new Vector2(direction.Y, -direction.X);
			}

			// Collision strip and centre lines
			float[] collision = new float[(quads + 1) * collisionStride];
			centrePoints[track] = new Vector2[quads + 1];
			drivableCentrePoints[track] = new Vector2[quads + 1];
			originalTrackCentrePoints[track] = new Vector2[quads + 1];
			float minimumX = float.MaxValue, maximumX = float.MinValue, minimumZ = float.MaxValue, maximumZ = float.MinValue, totalHeight = 0;
			for (int i = 0; i <= quads; i++)
			{
				Vector2 point = new Vector2((float)centre[i][0], (float)centre[i][2]);
				float height = (float)centre[i][1];
				float halfWidth = (float)width[i] / 2;
				Vector2 rightEdge = point - left[i] * halfWidth;
				Vector2 leftEdge = point + left[i] * halfWidth;
				int row = i * collisionStride;
				collision[row + 0] = rightEdge.X;
				collision[row + 1] = height;
				collision[row + 2] = rightEdge.Y;
				collision[row + 3] = leftEdge.X;
				collision[row + 4] = height;
				collision[row + 5] = leftEdge.Y;
				// Drivable reach is half the width less the kerb: a road 8 wide gives 3.4 drivable
				// and 4 to the edge on each side.
				collision[row + 6] = halfWidth - kerbWidth;
				collision[row + 7] = halfWidth - kerbWidth;
				collision[row + 8] = halfWidth;
				collision[row + 9] = halfWidth;

				originalTrackCentrePoints[track][i] = point;
				centrePoints[track][i] = (rightEdge + leftEdge) / 2;
				// Both reaches are equal here, so this offset is zero.
				drivableCentrePoints[track][i] = point + left[i] * ((collision[row + 7] - collision[row + 6]) / 2);

				minimumX = Math.Min(minimumX, Math.Min(rightEdge.X, leftEdge.X));
				maximumX = Math.Max(maximumX, Math.Max(rightEdge.X, leftEdge.X));
				minimumZ = Math.Min(minimumZ, Math.Min(rightEdge.Y, leftEdge.Y));
				maximumZ = Math.Max(maximumZ, Math.Max(rightEdge.Y, leftEdge.Y));
				// The repeated last cross-section is left out so the mean height counts each point
				// once.
				if (i < quads)
				{
					totalHeight += height;
				}
			}
			trackCollision[track] = collision;

			// Angles
			int smoothing = Math.Max(1, (int)Math.Round(1 / description.quadLength));
			trackAnglesActual[track] = new float[quads + 1];
			trackAnglesActualReverse[track] = new float[quads + 1];
			trackAnglesInterpolated[track] = new float[quads + 1];
			trackAnglesInterpolatedReverse[track] = new float[quads + 1];
			for (int i = 0; i <= quads; i++)
			{
				// The extra entry at quads wraps to quad 0, so the last angle equals the first.
				int quad = i % quads;
				double[] from = centre[quad], to = centre[quad + 1];
				// Atan2(dx, dz) gives 0 along +z and pi/2 along +x.
				trackAnglesActual[track][i] = (float)Math.Atan2(to[0] - from[0], to[2] - from[2]);
				from = centre[(quad - smoothing + quads) % quads];
				// Indices wrap modulo quads, which works because centre[quads] repeats centre[0].
				to = centre[(quad + 1 + smoothing) % quads];
				trackAnglesInterpolated[track][i] = (float)Math.Atan2(to[0] - from[0], to[2] - from[2]);
				// Reverse running faces the other way; the result is wrapped back into -pi to pi.
				trackAnglesActualReverse[track][i] = MathHelper.WrapAngle(trackAnglesActual[track][i] + MathHelper.Pi);
				trackAnglesInterpolatedReverse[track][i] = MathHelper.WrapAngle(trackAnglesInterpolated[track][i] + MathHelper.Pi);
			}

			// Powerup boxes: a distance along the centre line from the start line, and an offset to the left
			double[] lapDistance = new double[quads + 1];
			// Running distance from the start line, grid included; lapDistance[quads] is a full
			// lap.
			for (int i = 1; i <= quads; i++)
			{
				lapDistance[i] = lapDistance[i - 1] + Math.Sqrt((centre[i][0] - centre[i - 1][0]) * (centre[i][0] - centre[i - 1][0]) + (centre[i][2] - centre[i - 1][2]) * (centre[i][2] - centre[i - 1][2]));
			}
			int boxes = description.boxes.Count;
			powerupPositions[track] = new Vector3[boxes];
			mapPowerUpPositions[track] = new Vector2[boxes];
			mapPowerUpPositionsMirror[track] = new Vector2[boxes];
			for (int box = 0; box < boxes; box++)
			{
				double distance = description.boxes[box][0];
				float offset = (float)description.boxes[box][1];
				// Valid distances run from 0 up to, but not including, one full lap.
				if (distance < 0 || distance >= lapDistance[quads])
				{
					throw new InvalidDataException("tracks.txt: " + trackNames[track] + " has a powerup box " + distance + " along a lap of " + lapDistance[quads]);
				}
				int i = 0;
				// distance is below a full lap, so this always stops on the quad holding it.
				while (lapDistance[i + 1] <= distance)
				{
					i++;
				}
				float through = (float)((distance - lapDistance[i]) / (lapDistance[i + 1] - lapDistance[i]));
				float halfWidth = (float)(width[i] + (width[i + 1] - width[i]) * through) / 2;
				// The box's whole collision circle must fit between the road's edges at that
				// point.
				if (Math.Abs(offset) > halfWidth - Powerups.collisionRadius)
				{
					throw new InvalidDataException("tracks.txt: " + trackNames[track] + " has a powerup box off the road");
				}
				Vector2 side = Vector2.Normalize(Vector2.Lerp(left[i], left[i + 1], through));
				Vector2 position = Vector2.Lerp(originalTrackCentrePoints[track][i], originalTrackCentrePoints[track][i + 1], through) + side * offset;
				float height = MathHelper.Lerp((float)centre[i][1], (float)centre[i + 1][1], through);
				powerupPositions[track][box] = new Vector3(position.X, height, position.Y);
				mapPowerUpPositions[track][box] = new Vector2(position.X, position.Y) * mapScale;
				// The mirrored map flips x about the origin.
				mapPowerUpPositionsMirror[track][box] = new Vector2(-position.X, position.Y) * mapScale;
			}

			// Light, and a light view from far back along it that sees the whole road
			Vector3 light = Vector3.Normalize(description.light.Value);
			trackLightDirection[track] = light;
			// Aimed at the middle of the road's bounding box in x and z, at the mean road height.
			Vector3 lightTarget = new Vector3((minimumX + maximumX) / 2, totalHeight / quads, (minimumZ + maximumZ) / 2);
			Vector3 lightPosition = lightTarget - light * shadowLightDistance;
			Matrix lightView = Matrix.CreateLookAt(lightPosition, lightTarget, Vector3.Up);
			float extentX = 0, extentY = 0;
			for (int row = 0; row < collision.Length; row += collisionStride)
			{
				// Takes the right edge and then the left edge of each cross-section.
				for (int edge = row; edge <= row + 3; edge += 3)
				{
					Vector3 seen = Vector3.Transform(new Vector3(collision[edge], collision[edge + 1], collision[edge + 2]), lightView);
					extentX = Math.Max(extentX, Math.Abs(seen.X));
					extentY = Math.Max(extentY, Math.Abs(seen.Y));
				}
			}
			shadowLightPositions[track] = lightPosition;
			shadowLightTargets[track] = lightTarget;
			// Twice the furthest extent covers the view from its centre; the 2 adds one unit of
			// margin each side.
			shadowOrthographicWidths[track] = Math.Max(extentX * 2, extentY / 0.28125f) + 2;
		}

		// Centripetal Catmull-Rom between points[segment] and the next point, u from 0 to 1
		static double[] curvePoint(List<double[]> points, int segment, double u)
		{
			int count = points.Count;
			// Indices wrap, so the curve is closed through the last and first points.
			double[] p0 = points[(segment + count - 1) % count], p1 = points[segment % count], p2 = points[(segment + 1) % count], p3 = points[(segment + 2) % count];
			// Centripetal knots are square roots of chord lengths. The 1e-4 floor keeps every knot
			// gap non-zero when two points coincide, which would otherwise divide by zero below.
			double t1 = Math.Sqrt(Math.Max(distance(p0, p1), 1e-4));
			double t2 = t1 + Math.Sqrt(Math.Max(distance(p1, p2), 1e-4));
			double t3 = t2 + Math.Sqrt(Math.Max(distance(p2, p3), 1e-4));
			// t runs from t1 to t2, so u = 0 gives p1 and u = 1 gives p2.
			double t = t1 + (t2 - t1) * u;
			double[] result = new double[3];
			for (int k = 0; k < 3; k++)
			{
				double a1 = ((t1 - t) * p0[k] + t * p1[k]) / t1;
				double a2 = ((t2 - t) * p1[k] + (t - t1) * p2[k]) / (t2 - t1);
				double a3 = ((t3 - t) * p2[k] + (t - t2) * p3[k]) / (t3 - t2);
				double b1 = ((t2 - t) * a1 + t * a2) / t2;
				double b2 = ((t3 - t) * a2 + (t - t1) * a3) / (t3 - t1);
				result[k] = ((t2 - t) * b1 + (t - t1) * b2) / (t2 - t1);
			}
			return result;
		}

		/// <summary>
		/// Includes height, unlike the loop length measured in buildTrack.
		/// </summary>
		static double distance(double[] a, double[] b)
		{
			return Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
		}
		#endregion
	}
}
