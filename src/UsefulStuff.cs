/*
 * Static helpers for frame-counter animation, 2D and 3D geometry, screen and audio fades, and
 * formatting integers without creating strings. transition maps a counter inside a range to a
 * 0-to-scale fraction, optionally eased with a sine curve; doubleTransition rises to a peak at the
 * midpoint and falls back. The rotation, position and fade helpers are built on transition. The
 * screen helpers draw Game1.whiteScreen through Game1.spriteBatch, so they must run between Begin
 * and End. The integer helpers write digits from fixed character tables, and one overload returns
 * a shared builder that each call clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Text;

namespace AvatarGrandPrix2
{
	public sealed class UsefulStuff
	{
		private static readonly char[] digits;
		private static readonly char[][] digitsArrays;

		public static Random random = new Random();
		/// <summary>
		/// Seeded with a constant, so it gives the same sequence on every run.
		/// </summary>
		public static Random fixedRandom = new Random(12061983);

		/// <summary>
		/// Capacity 11 fits the longest int text, "-2147483648". It is returned to callers, so the
		/// next call overwrites what an earlier caller holds.
		/// </summary>
		private static StringBuilder numbersStringBuilder = new StringBuilder(11);

		/// <summary>
		/// Multiplies the transition by a full turn, e.g. turns 0.5 ends at pi radians.
		/// </summary>
		public static float rotation(int minValue, int maxValue, int currentValue, bool useTrigonometryAtStart, bool useTrigonometryAtEnd, float turns)
		{
			return transition(minValue, maxValue, currentValue, useTrigonometryAtStart, useTrigonometryAtEnd, MathHelper.TwoPi * turns);
		}

		/// <summary>
		/// Clamps currentValue into the range and returns its position as a fraction times scale,
		/// e.g. 0..100 at 25 gives 0.25 * scale. With start easing and 25 at or below the midpoint,
		/// sin(0.25pi - pi/2) / 2 + 0.5 gives about 0.146 instead.
		/// </summary>
		public static float transition(int minValue, int maxValue, int currentValue, bool useTrigonometryAtStart = false, bool useTrigonometryAtEnd = false, float scale = 1)
		{
			// A reversed range is negated so progress still counts from the first argument: 100..0
			// at 75 becomes -100..0 at -75, giving 0.25.
			if (minValue > maxValue)
			{
				minValue = -minValue;
				maxValue = -maxValue;
				currentValue = -currentValue;
			}
			if (currentValue > maxValue) currentValue = maxValue;
			if (currentValue < minValue) currentValue = minValue;

			// The sum is taken in long so two large ints cannot overflow.
			long midPoint = ((long)minValue + (long)maxValue) / 2;

			// The sine curve and the straight line both give 0.5 at the midpoint, so easing only
			// one half leaves no jump where the formulas switch.
			if ((useTrigonometryAtStart && currentValue <= midPoint) || (useTrigonometryAtEnd && currentValue > midPoint))
			{
				return (float)(Math.Sin((currentValue - minValue) / (float)(maxValue - minValue) * MathHelper.Pi - MathHelper.PiOver2) / 2 + 0.5) * scale;
			}
			else
			{
				return (float)(currentValue - minValue) / (float)(maxValue - minValue) * scale;
			}
		}

		/// <summary>
		/// Rises from 0 at minValue to scale at the midpoint, then falls back to 0 at maxValue.
		/// </summary>
		public static float doubleTransition(int minValue, int maxValue, int currentValue, bool useTrigonometry = false, float scale = 1)
		{
			float returnValue;
			long midPoint;

			if (minValue > maxValue)
			{
				minValue = -minValue;
				maxValue = -maxValue;
				currentValue = -currentValue;
			}
			if (currentValue > maxValue) currentValue = maxValue;
			if (currentValue < minValue) currentValue = minValue;

			midPoint = ((long)minValue + (long)maxValue) / 2;

			// The second half is mirrored onto a rising half: 0..100 at 75 sets minValue to 50 and
			// currentValue to 100 - 25 = 75, giving (75 - 50) / 50 = 0.5; at 100 it gives 0.
			if (currentValue > midPoint)
			{
				minValue = (int)midPoint;

				currentValue = maxValue - (currentValue - minValue);
			}
			else
			{
				maxValue = (int)midPoint;
			}

			// The eased form uses a quarter sine wave, rising fastest at the ends and flattening
			// near the peak, e.g. halfway up gives sin(pi/4), about 0.707.
			returnValue = useTrigonometry ?
				(float)(Math.Sin(((float)(currentValue - minValue) / (float)(maxValue - minValue)) * MathHelper.PiOver2) * scale) :
                (float)(currentValue - minValue) / (float)(maxValue - minValue) * scale;

			return returnValue;
		}

		/// <summary>
		/// Same rise and fall as the overload above, but the result is clamped to
		/// resultMin..resultMax.
		/// </summary>
		public static float doubleTransition(int minValue, int maxValue, int currentValue, bool useTrigonometry, float scale, float resultMin, float resultMax)
		{
			float returnValue;
			long midPoint;

			if (minValue > maxValue)
			{
				minValue = -minValue;
				maxValue = -maxValue;
				currentValue = -currentValue;
			}
			if (currentValue > maxValue) currentValue = maxValue;
			if (currentValue < minValue) currentValue = minValue;

			midPoint = ((long)minValue + (long)maxValue) / 2;

			if (currentValue > midPoint)
			{
				minValue = (int)midPoint;

				currentValue = maxValue - (currentValue - minValue);
			}
			else
			{
				maxValue = (int)midPoint;
			}

			returnValue = useTrigonometry ?
				(float)(Math.Sin(((float)(currentValue - minValue) / (float)(maxValue - minValue)) * MathHelper.PiOver2) * scale) :
                (float)(currentValue - minValue) / (float)(maxValue - minValue) * scale;

			return MathHelper.Clamp(returnValue, resultMin, resultMax);
		}

		/// <summary>
		/// Sine of period repeatPeriod with amplitude scale around centre, e.g. period 100 at 25
		/// gives centre + scale.
		/// </summary>
		public static float wave(int repeatPeriod, int currentValue, float scale, float centre)
		{
			return (float)(Math.Sin(((float)(currentValue % repeatPeriod) / (float)repeatPeriod) * MathHelper.TwoPi) * scale) + centre;
		}

		/// <summary>
		/// Interpolates each axis with transition's fraction, so easing applies to all three
		/// coordinates together.
		/// </summary>
		public static Vector3 positionTransition(int minValue, int maxValue, int currentValue, bool useTrigonometryAtStart, bool useTrigonometryAtEnd, float xFrom, float yFrom, float zFrom, float xTo, float yTo, float zTo)
		{
			float transitionValue = transition(minValue, maxValue, currentValue, useTrigonometryAtStart, useTrigonometryAtEnd, 1);
			return new Vector3(transitionValue * (xTo - xFrom) + xFrom, transitionValue * (yTo - yFrom) + yFrom, transitionValue * (zTo - zFrom) + zFrom);
		}

		public static void fadeScreen(int minValue, int maxValue, int currentValue, bool fadeOut = true)
		{
			fadeScreen(minValue, maxValue, currentValue, fadeOut, 1, Color.Black);
		}

		public static void fadeScreen(int minValue, int maxValue, int currentValue, bool fadeOut, float scale)
		{
			fadeScreen(minValue, maxValue, currentValue, fadeOut, scale, Color.Black);
		}

		public static void fadeScreen(int minValue, int maxValue, int currentValue, bool fadeOut, float scale, Color colour)
		{
			// fadeOut true takes opacity from 0 up to scale across the range; false takes it from
			// 1 down to 1 - scale, e.g. scale 0.5 ends half-covered.
			float fadeValue = MathHelper.Clamp(transition(minValue, maxValue, currentValue, false, false, 1), 0, scale);

			Game1.spriteBatch.Draw(Game1.whiteScreen, Vector2.Zero, colour * (fadeOut ? fadeValue : 1 - fadeValue));
		}

		public static void blackBackground()
		{
			Game1.spriteBatch.Draw(Game1.whiteScreen, Vector2.Zero, Color.Black);
		}

		public static void blackBackground(float alpha)
		{
			Game1.spriteBatch.Draw(Game1.whiteScreen, Vector2.Zero, Color.Black * alpha);
		}

		public static void fadeMediaPlayer(int minValue, int maxValue, int currentValue, bool fadeOut = true)
		{
			// The fraction is scaled by the master volume, so fading out goes from master to 0,
			// e.g. master 0.8 halfway gives 0.4, and fading in goes from 0 to master.
			float fadeValue = MathHelper.Clamp(transition(minValue, maxValue, currentValue, false, false, Audio.masterMediaPlayerVolume), 0, Audio.masterMediaPlayerVolume);

			Audio.setMediaPlayerVolume(fadeOut ? Audio.masterMediaPlayerVolume - fadeValue : fadeValue);
		}

		public static void fadeMasterSoundEffectVolume(int minValue, int maxValue, int currentValue, bool fadeOut)
		{
			float fadeValue = MathHelper.Clamp(transition(minValue, maxValue, currentValue, false, false, Audio.masterSoundEffectVolume), 0, Audio.masterSoundEffectVolume);

			Audio.setSoundEffectVolume(fadeOut ? Audio.masterSoundEffectVolume - fadeValue : fadeValue);
		}

		/// <summary>
		/// With angle pi/2 the input (1, 0) becomes (0, -1).
		/// </summary>
		public static Vector2 rotateVector(Vector2 input, float angle)
		{
			return new Vector2((float)(input.X * Math.Cos(angle) + input.Y * Math.Sin(angle)),
								(float)(input.X * Math.Sin(-angle) + input.Y * Math.Cos(-angle)));
		}

		/// <summary>
		/// The three values are cross products giving the point's side of each edge; the point
		/// counts as inside when their signs match, which works for either vertex winding.
		/// </summary>
		public static bool pointIn2DTriangle(float x1, float y1, float x2, float y2, float x3, float y3, float xPos, float yPos)
		{
			float d1Sign = (x1 - xPos) * (y2 - yPos) - (x2 - xPos) * (y1 - yPos);
			float d2Sign = (x2 - xPos) * (y3 - yPos) - (x3 - xPos) * (y2 - yPos);
			float d3Sign = (x3 - xPos) * (y1 - yPos) - (x1 - xPos) * (y3 - yPos);

			return ((Math.Sign(d1Sign) == (Math.Sign(d2Sign) == 0 ? Math.Sign(d1Sign) : Math.Sign(d2Sign)))
				&& (Math.Sign(d3Sign) == (Math.Sign(d2Sign) == 0 ? Math.Sign(d3Sign) : Math.Sign(d2Sign))));
		}

		/// <summary>
		/// Tests two triangles, (1, 2, 3) and (2, 3, 4), which share the segment from vertex 2 to
		/// vertex 3, and reports a hit in either.
		/// </summary>
		public static bool pointIn2DQuad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float xPos, float yPos)
		{
			float d1Sign = (x1 - xPos) * (y2 - yPos) - (x2 - xPos) * (y1 - yPos);
			float d2Sign = (x2 - xPos) * (y3 - yPos) - (x3 - xPos) * (y2 - yPos);
			float d3Sign = (x3 - xPos) * (y1 - yPos) - (x1 - xPos) * (y3 - yPos);
			float d4Sign = (x3 - xPos) * (y4 - yPos) - (x4 - xPos) * (y3 - yPos);
			float d5Sign = (x4 - xPos) * (y2 - yPos) - (x2 - xPos) * (y4 - yPos);

			return ((Math.Sign(d1Sign) == (Math.Sign(d2Sign) == 0 ? Math.Sign(d1Sign) : Math.Sign(d2Sign)))
				&& (Math.Sign(d3Sign) == (Math.Sign(d2Sign) == 0 ? Math.Sign(d3Sign) : Math.Sign(d2Sign))))
				|| ((Math.Sign(d2Sign) == (Math.Sign(d4Sign) == 0 ? Math.Sign(d2Sign) : Math.Sign(d4Sign)))
				&& (Math.Sign(d5Sign) == (Math.Sign(d4Sign) == 0 ? Math.Sign(d5Sign) : Math.Sign(d4Sign))));
		}

		/// <summary>
		/// Solves the plane through the three points for Y at a ground position whose Y component
		/// holds the Z coordinate; e.g. three points all at height 2 give 2.
		/// </summary>
		public static float heightIn3DTriangle(Vector3 point1, Vector3 point2, Vector3 point3, Vector2 positionToTest)
		{
			Vector3 triangleNormal = Vector3.Cross(point2 - point1, point3 - point1);
			return (triangleNormal.X * (positionToTest.X - point1.X) + triangleNormal.Z * (positionToTest.Y - point1.Z)) / -triangleNormal.Y + point1.Y;
		}

		public static StringBuilder intToStringBuilderWithoutGarbage(int value)
		{
			numbersStringBuilder.Remove(0, numbersStringBuilder.Length);
			appendIntToStringBuilderWithoutGarbage(numbersStringBuilder, value);
			return numbersStringBuilder;
		}

		public static void appendIntToStringBuilderWithoutGarbage(StringBuilder stringBuilder, int value)
		{
			// Handled as text because Math.Abs throws OverflowException for int.MinValue.
			if (value == int.MinValue)
			{
				stringBuilder.Append("-2147483648");
				return;
			}
			else if (value < 0)
			{
				stringBuilder.Append('-');
				value = Math.Abs(value);
			}

			// Digits come out least significant first: the first is appended and each later one is
			// inserted before those already written, so text already in the builder is kept. For
			// 305: "5", then "05", then "305". The do-while writes "0" for zero.
			int iteration = 0;
			do
			{
				if (iteration == 0)
				{
					stringBuilder.Append(digits[value % 10]);
				}
				else
				{
					stringBuilder.Insert(stringBuilder.Length - iteration, digitsArrays[value % 10]);
				}
				++iteration;
				value /= 10;
			}
			while (value > 0);
		}

		/// <summary>
		/// Fills the single-character and one-character-array tables the formatter appends and
		/// inserts, so no digit strings are created per call.
		/// </summary>
		static UsefulStuff()
		{
			digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
			digitsArrays = new char[10][]
			{
				new char[]{ '0' },
				new char[]{ '1' },
				new char[]{ '2' },
				new char[]{ '3' },
				new char[]{ '4' },
				new char[]{ '5' },
				new char[]{ '6' },
				new char[]{ '7' },
				new char[]{ '8' },
				new char[]{ '9' },
			};
		}
	}
}
