#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

#if WINDOWS_PHONE
//Additional Phone Usings:
using Microsoft.Phone.Tasks;
#endif

#endregion

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Displays the title screen of the game and handles all the menu functions etc
    /// </summary>
    public partial class TitleScreen : DrawableGameComponent
    {
        #region Constants

        const int splitscreenText2TopOffset = 18;
        const int fontSize1And0HeightDifference = 11;

        const int networkGamesPerPage = 20;

        const int totalOptions = 6;

        //The Storage Container ID used for saving
        const int storageUniqueCode = 3000030;
        #endregion
        
        #region Fields

        static Game game;

        /// Current Tournament Type
        /// Single Race - 0
        /// Local Tournament/Race - 1
        /// XBOX Live Tournament (Host) - 2
        /// System Link Race - 3
        /// XBOX Live Race - 4
        static Tournament.TournamentType tournamentType;

        // The features of the next race/tournament thats about to be started

        /// Powerups
        /// Off - 0
        /// Some - 1
        /// All - 2
        /// Top Spec - 3
        /// Secret Power - 4
        static Race.PowerupModes powerups;

        /// CPU Opponents (only for race)
        /// None - 0
        /// Easy - 1
        /// Medium - 2
        /// Hard - 3
        static Race.CPUCars CPUCars;
        /// Which track:
        /// 0 - Engines
        /// 1 - Bridge
        /// 2 - Cheddar Gorge
        /// 3 - Avatar Island
        /// 4 - Green Hill Zone
        /// 5 - Cliffside
        /// 6 - Mushroom Kingdom
        static int track;
        /// How many laps?
        /// 1, 2 or 3
        static int laps;
        /// Which cup?
        /// 50cc - 0
        /// 100cc - 1
        /// 150cc - 2
        /// 200cc - 3
        static int CC;
        // The next three are for XBOX Live Tournaments (votings for each)
        /// <summary>
        /// Number of Players (1,2,3 or 4)
        /// </summary>
        static int XBoxLiveTournamentPlayers;
        /// <summary>
        /// Number of Private (invite only) Slots
        /// 0,1,2 or 3 (3 would be privateGame)
        /// </summary>
        static int XBoxLiveTournamentPrivatePlayers;
        /// <summary>
        /// Same rules as 'tournamentType'
        /// </summary>
        static int XBoxLiveTournamentType;

        static bool mirror;            // Only valid in a race
        static bool reverse;           // Only valid in a race

        /// <summary>
        /// TRUE when the player is either starting or continuing a tournament (not attaching to a tournament)
        /// </summary>
        static bool startingOrContinuingTournament;

        // Two textures to highlight the selection of a profile (in split screen load phase)
        static Texture2D playerSelectionBorder1;
        static Texture2D playerSelectionBorder2;

        static Texture2D splitScreens;
        static int pressStartZoom;

        // These features are extra votes for network games (on top of tournament type, number of cpu's, number of guest stars etc)
        static int? XBoxLiveTournamentLapsFilter;
        static int? XBoxLiveTournamentSpeedFilter;
        static int? XBoxLiveTournamentPowerupsFilter;

        static Texture2D ticker;

        static int networkGameSelectionPage;
        static int currentlySelectedNetworkGame;

        //Leaderboard settings
        static int onlineScoresPage;
        static int onlineScoresTotalPages;
        static int onlineScoresTrack;
        static bool onlineScoresMirror;
        static bool onlineScoresReverse;
        static bool onlineScoresGlobal;
        static int onlineScoresCC;

        //Database saving handling
        public static Storage storage;

        public static Song titleSong;

        /// <summary>
        /// True when one of the tournament races has been completed.
        /// This is used to ensure the tournament player can select
        /// the Start Next Race option
        /// </summary>
        static bool hadOneTournamentRace;
        static Race.GridPositions gridPositions;

        //This keeps track of what menu files (the storage of options and trophies) 
        //are selected in each profile selection.
        static int storageFileIndex;

        #region Avatar animation variables

        static int avatarStandingPose;
        #endregion

        #region Sounds
        /// <summary>
        /// 0 - Move menu 
        /// 1-  Select menu option
        /// </summary>
        public static SoundEffect menuOptionChangeSoundEffect;
        public static SoundEffect menuOptionSelectSoundEffect;
        #endregion

        #region Think on screen images
        static int optionsChanged;
        #endregion

        static Texture2D networkGameSelectionBox;

        //For use in the trophies and options screen:
        static int trophiesAndStatisticsScreenGamerIndex;

        static Texture2D trophiesImage;

        #region Network game startup constants

        static int[] avatarIdleAnimation;
        static int avatarThumbsUpAnimation;
        static int avatarHandInAirAnimation;
        static int avatarClenchFistAnimation;
        static int avatarLookToSkyAnimation;
        static int avatarGestureToCarAnimation;
        static int networkReadyCounter;

        #endregion

        static int avatarStandOnOneLegAnimation;

        static int networkPlayerTrackSelect;

        static Texture2D networkTrackSelectionBox;

        static int chosenNetworkTrack;
        static int chosenNetworkOrientation;

        static Texture2D controlsImage;

        static Texture2D starsImages;
        #endregion

        #region Options menu content and functions


        static Texture2D hostColourBar;

        public static Texture2D speakerImage;

        #endregion
    }
}
