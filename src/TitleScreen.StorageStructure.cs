/*
 * Defines, as a struct nested in TitleScreen, a single record holding options, last-used race
 * settings, per-player lists and statistics, plus a constructor that gives every field a starting
 * value. The struct holds only fields. Its one constructor fills in defaults, creates empty lists
 * and names the CPU cars, so a record built through it has no null lists or arrays. A record made
 * any other way, such as default(StorageStructure), skips that constructor and leaves every list,
 * array and string null.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace AvatarGrandPrix2
{
    public partial class TitleScreen : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Because this is a struct, copying it copies only the references in its List and array
        /// fields, so two copies share the same lists and a change made through one shows in the
        /// other.
        /// </summary>
        public struct StorageStructure
        {
            /// <summary>
            /// The constructor sets this and uniqueCode2, the last declared field, from the same
            /// storageUniqueCode value.
            /// </summary>
            public int uniqueCode;

            public bool firstRun;
            public byte nextRaceMusic;
            public int leftScreenOffset;
            public int topScreenOffset;
            public int lastGPSpeed;
            public bool lastGPMirror;
            public bool lastGPReverse;
            public bool lastGPTracksRandom;
            public int lastTTSpeed;
            public bool lastTTMirror;
            public bool lastTTReverse;
            public bool lastTTTracksRandom;
            public int lastQRSpeed;
            public bool lastQRMirror;
            public bool lastQRReverse;
            public int lastQRTrack;
            public int lastQRLaps;
            public int lastQRPowerups;
            public int lastQRCPUCars;
            public int lastQRGridPositions;
            public int lastXLNetworkTypeForHostAndSearch;
            public int lastXLSpeed;
            public int lastXLLaps;
            public int lastXLPowerups;
            public int lastXLMaximumPlayers;
            public int lastXLPrivatePlayers;
            public int lastXLSearchLaps;
            public int lastXLSearchPowerups;
            public int lastXLSearchSpeed;

            /// <summary>
            /// The constructor sizes this to eight entries, with index 0 empty and indices 1 to 7
            /// named by colour.
            /// </summary>
            public string[] CPUCarNames;
            public byte[] CPUCarGenders;

            public bool controllerVibration;
            public bool inRaceMusic;
            public bool ghostCars;
            public bool inRaceMaps;
            public bool showNetworkVoices;
            public int inRaceSoundEffectVolume;

            public List<string> gamerTags;
            public List<byte> cameraAngles;
            /// <summary>
            /// Each entry is a two-dimensional array, but the constructor only creates the empty
            /// lists, so the array sizes are decided wherever entries get added.
            /// </summary>
            public List<byte[,]> grandPrixTournamentPositions;
            public List<byte[,]> grandPrixTournamentPoints;
            public List<long[,]> timeTrialTournamentTimes;
            public List<byte> stars;

            public List<int> grandPrixRaces;
            public List<int> grandPrixWins;
            public List<int> timeTrialRaces;
            public List<int> timeTrialWins;
            public List<int> quickRaces;
            public List<int> quickRaceWins;
            public List<int> networkRaces;
            public List<int> networkWins;
            public List<int> qualifyingLaps;
            public List<int> polePositions;

            public bool extraBool1;
            public bool extraBool2;
            public bool extraBool3;
            public bool extraBool4;
            public bool extraBool5;

            public byte extraByte1;
            public byte extraByte2;
            public byte extraByte3;
            public byte extraByte4;
            public byte extraByte5;

            public int extraInt1;
            public int extraInt2;
            public int extraInt3;
            public int extraInt4;
            public int extraInt5;

            public long extraLong1;
            public long extraLong2;
            public long extraLong3;
            public long extraLong4;
            public long extraLong5;

            public string extraString1;
            public string extraString2;
            public string extraString3;
            public string extraString4;
            public string extraString5;

            /// <summary>
            /// Given the same storageUniqueCode value as uniqueCode, so the record's first and last
            /// fields hold matching values.
            /// </summary>
            public int uniqueCode2;

            /// <summary>
            /// Public constructor
            /// </summary>
            /// <param name="newInstance">True if this is a new instance (not from file)</param>
            public StorageStructure(bool newInstance)
            {
                // A struct constructor must assign every field before it returns, so each field,
                // including the extra ones, gets an explicit value here even when that value is
                // the type's default.
                uniqueCode = storageUniqueCode;
                uniqueCode2 = storageUniqueCode;
                firstRun = true;

                nextRaceMusic = 0;
                leftScreenOffset = 64;
                topScreenOffset = 36;

                lastGPSpeed = 0;
                lastGPMirror = false;
                lastGPReverse = false;
                lastGPTracksRandom = false;

                lastTTSpeed = 0;
                lastTTMirror = false;
                lastTTReverse = false;
                lastTTTracksRandom = false;

                lastQRSpeed = 0;
                lastQRMirror = false;
                lastQRReverse = false;
                lastQRTrack = 0;
                // Quick race defaults to 3 laps, powerup setting 1 and 3 CPU cars; the speed,
                // track and grid settings start at 0.
                lastQRLaps = 3;
                lastQRPowerups = 1;
                lastQRCPUCars = 3;
                lastQRGridPositions = 0;

                lastXLNetworkTypeForHostAndSearch = 0;
                lastXLSpeed = 0;
                lastXLLaps = 3;
                lastXLPowerups = 1;
                // The hosting settings start at 3 laps, powerup setting 1, 8 maximum players and 0
                // private players.
                lastXLMaximumPlayers = 8;
                lastXLPrivatePlayers = 0;
                // The three search settings start at -1, unlike the host settings above, which
                // start at 3 laps, powerup setting 1 and speed 0.
                lastXLSearchLaps = -1;
                lastXLSearchPowerups = -1;
                lastXLSearchSpeed = -1;

                // Every list starts empty rather than null, so code that adds entries needs no
                // null check on a record built here.
                stars = new List<byte>();
                gamerTags = new List<string>();
                cameraAngles = new List<byte>();
                grandPrixTournamentPositions = new List<byte[,]>();
                grandPrixTournamentPoints = new List<byte[,]>();
                timeTrialTournamentTimes = new List<long[,]>();

                grandPrixRaces = new List<int>();
                grandPrixWins = new List<int>();
                timeTrialRaces = new List<int>();
                timeTrialWins = new List<int>();
                quickRaces = new List<int>();
                quickRaceWins = new List<int>();
                networkRaces = new List<int>();
                networkWins = new List<int>();
                qualifyingLaps = new List<int>();
                polePositions = new List<int>();

                // The extra fields start at false, zero or an empty string, so none of the strings
                // is null.
                extraBool1 = false;
                extraBool2 = false;
                extraBool3 = false;
                extraBool4 = false;
                extraBool5 = false;

                extraByte1 = 0;
                extraByte2 = 0;
                extraByte3 = 0;
                extraByte4 = 0;
                extraByte5 = 0;

                extraInt1 = 0;
                extraInt2 = 0;
                extraInt3 = 0;
                extraInt4 = 0;
                extraInt5 = 0;

                extraLong1 = 0;
                extraLong2 = 0;
                extraLong3 = 0;
                extraLong4 = 0;
                extraLong5 = 0;

                extraString1 = "";
                extraString2 = "";
                extraString3 = "";
                extraString4 = "";
                extraString5 = "";

                // Seven of the eight name slots get a colour name, while slot 0 gets an empty
                // string.
                CPUCarNames = new string[8];
                CPUCarNames[0] = "";
                CPUCarNames[1] = "CPU Blue";
                CPUCarNames[2] = "CPU Green";
                CPUCarNames[3] = "CPU Yellow";
                CPUCarNames[4] = "CPU Purple";
                CPUCarNames[5] = "CPU Orange";
                CPUCarNames[6] = "CPU Aqua";
                CPUCarNames[7] = "CPU White";

                // All eight gender entries are set to 0.
                CPUCarGenders = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    CPUCarGenders[i] = 0;
                }

                // The five on/off options start switched on, and the sound effect volume starts at
                // 50.
                controllerVibration = true;
                inRaceMaps = true;
                inRaceMusic = true;
                ghostCars = true;
                showNetworkVoices = true;
                inRaceSoundEffectVolume = 50;
            }
        }
    }
}
