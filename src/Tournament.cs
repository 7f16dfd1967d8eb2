/*
 * Keeps the tournament standings and settings for up to eight cars in static fields that the race,
 * title and input code read and write. The constructor builds display strings and creates the
 * recent-form lists, so it must run before resetTournament, which clears those lists.
 * resetTournament stores the chosen settings, gives CPU cars random avatars and calls
 * advanceTournament(true), which picks the first track and qualifying mode and starts the race
 * through startNextTournamentRace. After each race, updateTournamentScores adds points, times and
 * fastest laps and ranks the cars; advanceTournament(false) then moves to the next track or flips
 * qualifying, and returns false once the track becomes -1. trackOrder must be filled by
 * setTracksInOrder or setTracksInRandomOrder before a tournament starts, because the first track
 * is read from trackOrder[0].
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AvatarGrandPrix2
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Tournament : Microsoft.Xna.Framework.GameComponent
    {
        #region Variables

        public enum TournamentType { QuickRace, GrandPrix, TimeTrial, TestDrive, XBoxLive, NotSetYet }

        public const int pointsForFastestLap = 2;
        /// <summary>
        /// Indexed as [cars - 2][racePosition], so the rows cover 2 to 8 cars and each row holds
        /// one entry per finishing place, with last place worth 0. For example, in a 4-car race the
        /// row is {10, 7, 3, 0}, so second place (racePosition 1) earns 7.
        /// </summary>
        public static readonly int[][] pointsForFinishingPositions = new int[][] { new int[] { 10, 0 }, new int[] { 10, 5, 0 }, new int[] { 10, 7, 3, 0 }, new int[] { 10, 7, 4, 2, 0 }, new int[] { 10, 7, 4, 2, 1, 0 }, new int[] { 10, 7, 4, 3, 2, 1, 0 }, new int[] { 10, 8, 6, 4, 3, 2, 1, 0 } };
        /// <summary>
        /// Indexed the same way as the finishing table but used after qualifying laps; with 8 cars,
        /// pole earns 3 and fourth place onward earns 0.
        /// </summary>
        public static readonly int[][] pointsForQualifyingPositions = new int[][] { new int[] { 1, 0 }, new int[] { 2, 1, 0 }, new int[] { 3, 2, 1, 0 }, new int[] { 3, 2, 1, 0, 0 }, new int[] { 3, 2, 1, 0, 0, 0 }, new int[] { 3, 2, 1, 0, 0, 0, 0 }, new int[] { 3, 2, 1, 0, 0, 0, 0, 0 } };
        public static TournamentType tournamentType = TournamentType.NotSetYet;
        /// <summary>
        /// These per-car arrays are indexed by car slot 0 to 7, matching Race.cars, whatever the
        /// number of cars in the current race.
        /// </summary>
        public static int[] tournamentPoints = new int[8];
        public static int[] previousTournamentPoints = new int[8];
        public static int[] tournamentPositions = new int[8];
        public static int[] previousTournamentPositions = new int[8];
        public static long[] tournamentTotalTimes = new long[8];
        public static string[] tournamentTotalTimesString = new string[8];
        /// <summary>
        /// Counts how often each car finished in each position, as [car, racePosition]; the ranking
        /// uses it to break ties on points.
        /// </summary>
        public static int[,] tournamentFinishingPositions = new int[8, 8];
        public static int[] tournamentTotalFastestLaps = new int[8];
        public static string[] tournamentTotalFastestLapsString = new string[8];
        /// <summary>
        /// Holds each car's 1-based finishing positions from recent races, oldest first, capped at
        /// 12 entries by updateTournamentScores.
        /// </summary>
        public static List<int>[] tournamentRecentForm = new List<int>[8];
        public static int track, CC, laps;
        private static int cars;
        public static Race.PowerupModes powerups;
        public static bool mirror, reverse, qualifyingLap;
        /// <summary>
        /// Prebuilt text for point totals 0 to 180: column 0 is the short form, columns 1 and 2 add
        /// +1 or +2 with an asterisk, and column 3 is the long form.
        /// </summary>
        public static string[,] pointsStrings = new string[181, 4];
        public static string[] plusPointsStrings = new string[13];
        private static Race.GridPositions quickRaceGridPositions;
        private static Race.CPUCars quickRaceCPUCarQuality;
        public static string fastestLapTimeString;
        public static int fastestLapCarIndex;
        /// <summary>
        /// Holds track indices in the order the tournament visits them; getNextTournamentTrack
        /// walks it from the current track.
        /// </summary>
        public static int[] trackOrder = new int[TrackConstants.numberOfTracks];
        public static bool hadFirstRace = false;
        public static int timeTrialLives;
        public static bool lostALifeThisRace = false;

        /// <summary>
        /// Updated by getNextTournamentTrack with the 1-based number of the track being moved to.
        /// </summary>
        public static string nextTrackString;

        #region XBox Live Tournaments

        /// <summary>
        /// Copies of the first human car's stats, refreshed after each scored Xbox Live race.
        /// </summary>
        public static int networkTournamentPoints;
        public static int[] networkTournamentFinishingPositions = new int[8];
        public static long networkTournamentTotalTime;
        public static int networkTournamentFastestLaps;
        public static List<int> networkTournamentRecentForm = new List<int>();

        #endregion

        #endregion

        #region Constructor

        public Tournament(Game game) : base(game)
        {
            // Formulate points strings to save processing in the game loops
            for (int i = 0; i < pointsStrings.GetLength(0); i++)
            {
                // Uses the singular form only when the total is exactly 1, so 0 becomes "0 Pts"
                // and 1 becomes "1 Pt".
                pointsStrings[i, 0] = i + " Pt" + (i == 1 ? "" : "s");
                pointsStrings[i, 1] = i + "+1 Pts*";
                pointsStrings[i, 2] = i + "+2 Pts*";
                pointsStrings[i, 3] = i + " Point" + (i == 1 ? "" : "s");
            }
            for(int i=0; i<plusPointsStrings.Length; i++)
            {
                // Fills entries for +0 to +12.
                plusPointsStrings[i] = "+" + i;
            }

            // Initialise the lists
            for (int i = 0; i < tournamentRecentForm.Length; i++)
            {
                // The lists are created once here; the reset methods only Clear them, so they
                // depend on this having run first.
                tournamentRecentForm[i] = new List<int>();
            }

            Game1.loadProgress = 0.448f;
        }

        #endregion

        #region Methods

        /// <summary>
        /// restart for a new tournament
        /// </summary>
        public static void resetTournament(TournamentType tournamentType, int track, int CC, bool mirror, bool reverse,
            int cars, int laps, Race.PowerupModes powerups, Race.GridPositions quickRaceGridPositions, Race.CPUCars quickRaceCPUCarQuality)
        {
            // All eight slots are cleared, not just the cars in the coming race, so no stats carry
            // over from an earlier, larger tournament.
            for (int k = 0; k < 8; k++)
            {
                tournamentPoints[k] = 0;
                previousTournamentPoints[k] = 0;
                tournamentPositions[k] = 0;
                previousTournamentPositions[k] = 0;
                tournamentTotalTimes[k] = 0;
                for (int m = 0; m < 8; m++)
                {
                    tournamentFinishingPositions[k, m] = 0;
                }
                tournamentTotalFastestLaps[k] = 0;
                tournamentRecentForm[k].Clear();
                tournamentTotalFastestLapsString[k] = "FL: 0";
            }

            // The parameters share names with the static fields, so the class name is needed to
            // write to the fields.
            Tournament.tournamentType = tournamentType;
            Tournament.track = track;
            Tournament.CC = CC;
            Tournament.mirror = mirror;
            Tournament.reverse = reverse;
            Tournament.cars = cars;
            Tournament.laps = laps;
            Tournament.powerups = powerups;
            Tournament.quickRaceGridPositions = quickRaceGridPositions;
            Tournament.quickRaceCPUCarQuality = quickRaceCPUCarQuality;

            hadFirstRace = false;
            // A time trial starts with three lives; advanceTournament removes one each time the
            // target time is missed.
            timeTrialLives = 3;
            lostALifeThisRace = false;
        
            nextTrackString = "Track 1 of 12";

            for (int i = 0; i < 8; i++)
            {
                // Slots 4 to 7 are always CPU cars, while slots 0 to 3 are CPU cars only when no
                // controller is assigned (-1).
                if (i > 3 || Input.playerControllers[i] == -1)
                {
                    // Give each CPU car a random avatar, using the gender chosen for it in the storage structure
                    if (TitleScreen.storageStructure.CPUCarGenders[i] == 0)
                    {
                        Race.cars[i].avatar.generateRandomAvatar();
                    }
                    else
                    {
                        Race.cars[i].avatar.generateRandomAvatar(TitleScreen.storageStructure.CPUCarGenders[i] == 1 ? Microsoft.Xna.Framework.GamerServices.AvatarBodyType.Male : Microsoft.Xna.Framework.GamerServices.AvatarBodyType.Female);
                    }
                }
            }

            // Settings must already be stored here, because advancing with firstRace set reads
            // them and starts the first race at once.
            Tournament.advanceTournament(true);
        }

        /// <summary>
        /// Resets the standings and the host's network copies for an Xbox Live tournament; unlike
        /// resetTournament it sets only the lap count and starts no race.
        /// </summary>
        public static void resetXBoxLiveTournament(int laps)
        {
            for (int k = 0; k < 8; k++)
            {
                tournamentPoints[k] = 0;
                previousTournamentPoints[k] = 0;
                tournamentPositions[k] = 0;
                previousTournamentPositions[k] = 0;
                tournamentTotalTimes[k] = 0;
                for (int m = 0; m < 8; m++)
                {
                    tournamentFinishingPositions[k, m] = 0;
                }
                tournamentTotalFastestLaps[k] = 0;
                tournamentRecentForm[k].Clear();
            }

            Tournament.tournamentType = TournamentType.XBoxLive;
            Tournament.laps = laps;

            hadFirstRace = false;
            networkTournamentPoints = 0;
            for (int m = 0; m < 8; m++)
            {
                networkTournamentFinishingPositions[m] = 0;
            }
            networkTournamentTotalTime = 0;
            networkTournamentFastestLaps = 0;
            networkTournamentRecentForm.Clear();
        }

        /// <summary>
        /// update the overall team scores
        /// </summary>
        public static void updateTournamentScores()
        {
            // For Xbox Live Tournaments there may not be any CPU team cars left at the end so we need to choose the first cars in
            // X-Box live order (i.e. the 'host' always controls the remaining CPU cars)
            if (tournamentType == TournamentType.XBoxLive)
            {
                // For Xbox Live the number of scored cars comes from the race just run, not from
                // the tournament settings.
                cars = Race.carsInThisRace;
            }

            // With a single car, only the total time is kept; in a time trial the time is added
            // only if it met the track's target for this CC and direction.
            if (cars == 1)
            {
                // Time trial
                if (tournamentType != TournamentType.TimeTrial || Race.cars[0].time <= TrackConstants.timeTrialTargets[CC, Race.reverseMode ? 1 : 0, track])
                {
                    tournamentTotalTimes[0] += Race.cars[0].time;
                }
                Race.raceResultsCounter = 391;
            }
            else
            {
                // Find the fastest lap of the entire race
                long fastestTime = long.MaxValue;
                // Stays -1 if no car has a lap time above zero, in which case no fastest-lap bonus
                // is given.
                fastestLapCarIndex = -1;

                if (!qualifyingLap)
                {
                    for (int k = 0; k < (tournamentType == TournamentType.XBoxLive ? Race.carsInThisRace : cars); k++)
                    {
                        for (int m = 0; m < laps; m++)
                        {
                            // Lap times of zero or less are skipped, so laps with no recorded time
                            // cannot win the fastest lap.
                            if (Race.cars[k].lapTimes[m] > 0 && Race.cars[k].lapTimes[m] < fastestTime)
                            {
                                fastestTime = Race.cars[k].lapTimes[m];
                                fastestLapCarIndex = k;
                            }
                        }
                    }

                    fastestLapTimeString = Race.timeToString("*Fastest Lap: ", fastestTime, -1).ToString();
                }

                // Assess the car positions and give team points

                for (int k = 0; k < cars; k++)
                {
                    // Saves the total from before this race so the gain from this race can be
                    // compared against it.
                    previousTournamentPoints[k] = tournamentPoints[k];
                    if (qualifyingLap)
                    {
                        // For example, with 8 cars the row is pointsForQualifyingPositions[6], so
                        // the pole car (racePosition 0) gains 3 points.
                        tournamentPoints[k] += pointsForQualifyingPositions[cars - 2][Race.cars[k].racePosition];
                    }
                    else
                    {
                        // For example, with 8 cars a winner gains 10 from
                        // pointsForFinishingPositions[6][0], and 12 in total if it also set the
                        // fastest lap.
                        tournamentPoints[k] += pointsForFinishingPositions[cars - 2][Race.cars[k].racePosition];
                        if (fastestLapCarIndex == k)
                        {
                            tournamentPoints[k] += pointsForFastestLap;
                        }

                        tournamentFinishingPositions[k, Race.cars[k].racePosition]++;

                        tournamentRecentForm[k].Add(Race.cars[k].racePosition + 1);
                        // Drops the oldest entries so that only the last 12 races are kept.
                        while (tournamentRecentForm[k].Count > 12)
                        {
                            tournamentRecentForm[k].RemoveAt(0);
                        }

                        if (fastestLapCarIndex == k)
                        {
                            tournamentTotalFastestLaps[k]++;
                        }
                        tournamentTotalFastestLapsString[k] = "FL: "+tournamentTotalFastestLaps[k];
                    }

                    // Times are added after both qualifying laps and races, and the total time is
                    // the last tie-breaker in the ranking below.
                    tournamentTotalTimes[k] += Race.cars[k].time;
                    tournamentTotalTimesString[k] = Race.timeToString("Total Time: ", tournamentTotalTimes[k], -1).ToString();
                }

                // For X Box Live, we need to keep track of the host's cars stats seperately
                if (tournamentType == TournamentType.XBoxLive)
                {
                    // Only the first human car in slot order is copied into the network fields;
                    // the loop stops as soon as it finds one.
                    for (int i = 0; i<cars; i++)
                    {
                        if (Race.cars[i].carType == Car.CarType.Human)
                        {
                            networkTournamentPoints = tournamentPoints[i];
                            for (int k = 0; k < 8; k++)
                            {
                                networkTournamentFinishingPositions[k] = tournamentFinishingPositions[i, k];
                            }
                            networkTournamentTotalTime = tournamentTotalTimes[i];
                            networkTournamentFastestLaps = tournamentTotalFastestLaps[i];
                            networkTournamentRecentForm.Clear();
                            for (int k = 0; k < tournamentRecentForm[i].Count; k++)
                            {
                                networkTournamentRecentForm.Add(tournamentRecentForm[i][k]);
                            }
                            break;
                        }
                    }
                }

                // Work out who's in the lead
                for (int k = 0; k < cars; k++)
                {
                    // Before the first advance after a race, no earlier standing exists, so this
                    // race's position is used as the previous standing.
                    previousTournamentPositions[k] = hadFirstRace ? tournamentPositions[k] : Race.cars[k].racePosition;
                    // Each car starts in last place (cars - 1) and moves up one place for every
                    // car it beats. With 3 cars on {20, 10, 10} points, car 0 beats both and ends
                    // at 0, and the tie between the other two is settled below.
                    tournamentPositions[k] = cars - 1;
                }

                // First of all based purely upon points
                for (int k = 0; k < cars; k++)
                {
                    for (int m = 0; m < cars; m++)
                    {
                        if (k != m)
                        {
                            if (tournamentPoints[k] > tournamentPoints[m])
                            {
                                tournamentPositions[k]--;
                            }
                            else if (tournamentPoints[k] == tournamentPoints[m])
                            {
                                // Points tie - the team with the most top finishes (in position order) is considered best
                                bool tiedOnFinishingPositions = true;
                                // Compares the counts of wins first, then second places and so on;
                                // the first position where the counts differ decides the tie.
                                for (int n = 0; n < 8; n++)
                                {
                                    if (tournamentFinishingPositions[k, n] > tournamentFinishingPositions[m, n])
                                    {
                                        tournamentPositions[k]--;
                                        tiedOnFinishingPositions = false;
                                        break;
                                    }
                                    else if (tournamentFinishingPositions[k, n] < tournamentFinishingPositions[m, n])
                                    {
                                        tiedOnFinishingPositions = false;
                                        break;
                                    }
                                }

                                // When the position counts also match, the lower total time wins,
                                // and after that the lower slot index. Every pair therefore has
                                // exactly one winner, so the cars end up with distinct positions
                                // from 0 to cars - 1.
                                if (tiedOnFinishingPositions && (tournamentTotalTimes[k] < tournamentTotalTimes[m] || (tournamentTotalTimes[k] == tournamentTotalTimes[m] && k < m)))
                                {
                                    // They finished all races in the same positions - strange but ok
                                    // If it's still equal, they can only be
                                    // equal if their total race time is the same, in which case cars earliest
                                    // in the index are just given preference.
                                    tournamentPositions[k]--;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Returns false if the tournament is over
        public static bool advanceTournament(bool firstRace)
        {
            // A Grand Prix alternates a one-lap qualifying run and a three-lap race on each track;
            // only the switch back to qualifying moves on to the next track.
            if (tournamentType == TournamentType.GrandPrix)
            {
                if (firstRace)
                {
                    qualifyingLap = true;
                    track = trackOrder[0];
                }
                else
                {
                    qualifyingLap = !qualifyingLap;
                    if (qualifyingLap)
                    {
                        track = getNextTournamentTrack(track);
                    }
                }
                laps = qualifyingLap ? 1 : 3;
                cars = 8;
                powerups = Race.PowerupModes.On;
            }
            else if (tournamentType == TournamentType.TimeTrial)
            {
                qualifyingLap = false;

                if (firstRace)
                {
                    track = trackOrder[0];
                }
                else
                {
                    // Meeting the target moves on to the next track; missing it costs a life and
                    // keeps the same track for the next attempt.
                    if (Race.cars[0].time <= TrackConstants.timeTrialTargets[CC, Race.reverseMode ? 1 : 0, track])
                    {
                        track = getNextTournamentTrack(track);
                    }
                    else
                    {
                        timeTrialLives--;
                        if (timeTrialLives == 0)
                        {
                            // Update user presence for time trial game over
                            Input.setPresence((GamerPresenceMode)49);
                        }
                        lostALifeThisRace = true;
                    }
                }
                laps = 1;
                cars = 1;
                powerups = Race.PowerupModes.Off;
            }
            else if (tournamentType == TournamentType.QuickRace)
            {
                // Quick races alternate qualifying and racing only when the grid is set by
                // qualifying; otherwise every run is a normal race.
                if (firstRace && quickRaceGridPositions == Race.GridPositions.QualifiedPosition)
                {
                    qualifyingLap = true;
                }
                else if (quickRaceGridPositions == Race.GridPositions.QualifiedPosition)
                {
                    qualifyingLap = !qualifyingLap;
                }
                else
                {
                    qualifyingLap = false;
                }
            }

            // Only the first race is started from here; for later ones this shows the next track's
            // background, and the race must be started by another call to startNextTournamentRace.
            if (firstRace)
            {
                startNextTournamentRace(true);
            }
            else if (track != -1)
            {
                TitleScreen.showTrackBackground(track);
            }

            if (!firstRace)
            {
                hadFirstRace = true;
            }

            // A track of -1 comes from getNextTournamentTrack once the last track in trackOrder is
            // passed.
            return (track!=-1);
        }

        /// <summary>
        /// Start next tournament or qualifying race
        /// </summary>
        public static void startNextTournamentRace(bool firstRace)
        {
            // How many players in this race (for split screen)
            Camera.activeCameras = 1;
            // Player 0 always has a camera; each of controllers 1 to 3 that is assigned adds one
            // more for split screen.
            for (int i = 1; i < 4; i++)
            {
                if (Input.playerControllers[i] != -1)
                {
                    Camera.activeCameras++;
                }
            }

            Race.GridPositions gridPositions;
            Race.CPUCars cpuCars;

            // Grand Prix races always use qualified grid positions, single-car modes use a
            // single-car grid, and all other types use the quick-race choices stored by
            // resetTournament.
            if (tournamentType == TournamentType.GrandPrix)
            {
                gridPositions = Race.GridPositions.QualifiedPosition;
                cpuCars = Race.CPUCars.GrandPrix;
            }
            else if (tournamentType == TournamentType.TimeTrial || tournamentType == TournamentType.TestDrive)
            {
                gridPositions = Race.GridPositions.SingleCar;
                cpuCars = Race.CPUCars.SingleCar;
            }
            else
            {
                // Quick race
                gridPositions = quickRaceGridPositions;
                cpuCars = quickRaceCPUCarQuality;
            }
            Race.reset(track, CC, cars, laps, mirror, reverse, qualifyingLap, powerups, gridPositions, firstRace, cpuCars, -1);
        }

        public static void setTracksInOrder()
        {
            // set tracks in natural order
            for (int k = 0; k < TrackConstants.numberOfTracks; k++)
            {
                trackOrder[k] = k;
            }
        }

        /// <summary>
        /// Shuffles by making 10000 swaps between two randomly chosen slots, starting from the
        /// natural order so each track still appears exactly once.
        /// </summary>
        public static void setTracksInRandomOrder()
        {
            setTracksInOrder();

            // Quickly shuffle the elements around
            for (int k = 0; k < 10000; k++)
            {
                int m = UsefulStuff.random.Next(TrackConstants.numberOfTracks);
                int n = UsefulStuff.random.Next(TrackConstants.numberOfTracks);
                if (m != n)
                {
                    int t = trackOrder[m];
                    trackOrder[m] = trackOrder[n];
                    trackOrder[n] = t;
                }
            }
        }

        /// <summary>
        /// Finds the current track in trackOrder and returns the one after it. If it is at index 0,
        /// nextTrackString becomes "Track 2 of 12" and trackOrder[1] is returned.
        /// </summary>
        private static int getNextTournamentTrack(int currentTrack)
        {
            // The loop stops before the last slot, so the final track has no successor and -1 is
            // returned.
            for (int i = 0; i < TrackConstants.numberOfTracks - 1; i++)
            {
                if (trackOrder[i] == currentTrack)
                {
                    Tournament.nextTrackString = "Track " + (i + 2) + " of 12";
                    return trackOrder[i + 1];
                }
            }

            // Also reached when the current track does not appear in trackOrder.
            return -1;
        }

        #endregion
    }
}
