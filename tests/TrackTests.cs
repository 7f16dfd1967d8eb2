/*
 * Checks the twelve tracks' data against the cars' collision lookup and the angle tables. The
 * tests share `Race.track`, `Race.reverseMode` and one car from `Race.cars`. `OnTrack` sets the
 * track fields, runs the check, then puts the old values back in `finally`, so later tests that
 * use these statics see them unchanged.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace AvatarGrandPrix2.Tests
{
	// The twelve tracks as the cars' own collision code reads them
	[Collection("Game")]
	public class TrackTests
	{
		const int tracks = 12;
		readonly Car car = Race.cars[7];

		public TrackTests(GameFixture fixture)
		{
		}

		static void OnTrack(int track, bool reverse, Action body)
		{
			int oldTrack = Race.track;
			bool oldReverse = Race.reverseMode;
			try
			{
				Race.track = track;
				Race.reverseMode = reverse;
				body();
			}
			finally
			{
				Race.track = oldTrack;
				Race.reverseMode = oldReverse;
			}
		}

		[Fact]
		public void EveryGridSlotIsOnTheTrack()
		{
			for (int track = 0; track < tracks; track++)
				foreach (bool reverse in new[] { false, true })
					OnTrack(track, reverse, () =>
					{
						for (int slot = 0; slot < 8; slot++)
						{
							// Puts the car on grid slot `slot`, then looks up its quad from its
							// X/Z position; every slot must give a non-negative index.
							car.resetCar(slot, 1, 0, 0, Car.CarType.CPU, 0);
							car.getTrackCollisionIndex(new Vector2(car.position.X, car.position.Z), false);
							Assert.True(car.trackCollisionIndex >= 0, TrackConstants.trackNames[track] + " grid slot " + slot);
						}
					});
		}

		[Fact]
		public void TheCentreLineRunsThroughEveryQuadOnceAndBackToTheStart()
		{
			for (int track = 0; track < tracks; track++)
				OnTrack(track, false, () =>
				{
					Vector2[] centre = TrackConstants.drivableCentrePoints[Race.track];
					// `trackCollision` holds ten values per quad, so 410 values would give `quads`
					// = 40.
					int quads = TrackConstants.trackCollision[Race.track].Length / 10 - 1;
					car.trackCollisionIndex = 0;
					// This runs one pass past the last quad. Through `% quads` that pass is quad 0
					// again, so the lookup must get back to the start.
					for (int quad = 0; quad <= quads; quad++)
					{
						// The midpoint of two neighbouring centre points must fall in their quad,
						// whose index is its offset, `quad * 10`.
						car.getTrackCollisionIndex((centre[quad % quads] + centre[quad % quads + 1]) / 2, false);
						Assert.Equal(quad % quads * 10, car.trackCollisionIndex);
					}
				});
		}

		[Fact]
		public void TheAngleTablesPointAlongTheDirectionOfTravel()
		{
			for (int track = 0; track < tracks; track++)
			{
				Vector2[] centre = TrackConstants.drivableCentrePoints[track];
				for (int quad = 0; quad < TrackConstants.trackCollision[track].Length / 10 - 1; quad++)
				{
					Vector2 along = centre[quad + 1] - centre[quad];
					// `Atan2(X, Y)` gives the heading measured from +Y towards +X.
					float travel = (float)Math.Atan2(along.X, along.Y);
					Assert.InRange(MathHelper.WrapAngle(TrackConstants.trackAnglesActual[track][quad] - travel), -0.01f, 0.01f);
					// The reverse tables must point the opposite way, so π is taken off;
					// `WrapAngle` keeps the difference within -π to π.
					Assert.InRange(MathHelper.WrapAngle(TrackConstants.trackAnglesActualReverse[track][quad] - travel - MathHelper.Pi), -0.01f, 0.01f);
					// The interpolated tables are allowed a looser 0.5 radian tolerance.
					Assert.InRange(MathHelper.WrapAngle(TrackConstants.trackAnglesInterpolated[track][quad] - travel), -0.5f, 0.5f);
					Assert.InRange(MathHelper.WrapAngle(TrackConstants.trackAnglesInterpolatedReverse[track][quad] - travel - MathHelper.Pi), -0.5f, 0.5f);
				}
			}
		}
	}
}
