/*
 * Plays the title-screen intro as a frame-counted timeline. Update advances animationLoopCounter
 * once per frame while the title screen shows and playingIntro is true, and each counter range
 * drives the camera, the car simulation, the lighting and the sounds. It first holds eight CPU
 * cars on one grid. It then tours every track in introTrackOrder for framesPerTrack frames each,
 * placing the cars from the per-track tables and choosing a camera per track. Draw then shows the
 * splash logo and the animated game logo. usePowerup, getForcedPowerupType and powerupsActive
 * expose the scripted powerup state that Update keeps in framesWithPowerup and nextPowerup.
 * Pressing Start or A jumps the counter to 3035, where the intro tears down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// Nearly all state is static, so the static drawLogo and the powerup queries can run without
    /// an instance. They still rely on the constructor having run once, because it loads the static
    /// textures and sounds they use.
    /// </summary>
    public class Intro : DrawableGameComponent
    {
        /// <summary>
        /// Length of each track's slot in the tour. With the 12 tracks the tour takes 2160 frames,
        /// from counter 660 to counter 2820.
        /// </summary>
        const int framesPerTrack = 180;
        /// <summary>
        /// Counter value at which the track tour starts. Frames 330 to 659 show the first track's
        /// background while its lighting comes up.
        /// </summary>
        public const int frameTracksBegin = 660;
        /// <summary>
        /// Counter value at which the logo animation starts. Draw passes frame = counter - 2795 to
        /// drawLogo, and Update schedules the logo sound cues at offsets from this value, the last
        /// at +210 (counter 3005).
        /// </summary>
        public const int logoFrame = 2795;
        /// <summary>
        /// Position and sprite origin of the flag layer in the unscaled logo. drawLogo multiplies
        /// each layer position by scale and then adds a centring offset.
        /// </summary>
        static readonly Vector2 logoFlagPosition = new Vector2(640, 360);
        static readonly Vector2 logoFlagCentre = new Vector2(512, 273.5f);
        /// <summary>
        /// Positions of the six avatar pieces. They pair index by index with logoAvatarCentres and
        /// with the logoAvatar and logoAvatarWhite textures.
        /// </summary>
        static readonly Vector2[] logoAvatarPositions = new Vector2[6] { new Vector2(434, 159.5f), new Vector2(525.5f, 159.5f), new Vector2(596, 159.5f), new Vector2(684.5f, 160.5f), new Vector2(752.5f, 160), new Vector2(839.5f, 159.5f) };
        static readonly Vector2[] logoAvatarCentres = new Vector2[6] { new Vector2(61, 50), new Vector2(50.5f, 50), new Vector2(61, 50), new Vector2(48.5f, 49), new Vector2(60.5f, 49.5f), new Vector2(59.5f, 50) };
        /// <summary>
        /// Nine grand-prix pieces. The first five sit on a row near y 301 and the last four on a
        /// row near y 491, which is why drawLogo gives pieces from index 5 their own pulse timing.
        /// </summary>
        static readonly Vector2[] logoGrandPrixPositions = new Vector2[9] { new Vector2(268, 301.5f), new Vector2(449.5f, 301), new Vector2(635.5f, 302), new Vector2(830, 301.5f), new Vector2(1015, 301.5f), new Vector2(311, 491.5f), new Vector2(484, 491.5f), new Vector2(604.5f, 491.5f), new Vector2(741, 491.5f) };
        static readonly Vector2[] logoGrandPrixCentres = new Vector2[9] { new Vector2(98, 101), new Vector2(95.5f, 99.5f), new Vector2(109.5f, 99.5f), new Vector2(105, 100), new Vector2(96, 100), new Vector2(94, 100), new Vector2(97, 100), new Vector2(42.5f, 100), new Vector2(110, 100) };
        /// <summary>
        /// Positions and origins of the four logo2 pieces, which all sit near (954, 491), matched
        /// by index to the textures loaded into logo2.
        /// </summary>
        static readonly Vector2[] logo2Positions = new Vector2[4] { new Vector2(954, 491.5f), new Vector2(954.5f, 491.5f), new Vector2(954.5f, 492), new Vector2(952, 491.5f) };
        static readonly Vector2[] logo2Centres = new Vector2[4] { new Vector2(154, 142), new Vector2(136.5f, 124), new Vector2(118.5f, 106.5f), new Vector2(101,89) };
        /// <summary>
        /// Pivot for every scaled layer. Adding centreScreen * (1 - scale) to a layer keeps the
        /// point (640, 360) fixed on screen while the layer grows or shrinks.
        /// </summary>
        static readonly Vector2 centreScreen = new Vector2(640, 360);
        Game game;
        /// <summary>
        /// The logo textures are static so that the static drawLogo can reach them. Each
        /// construction loads them again.
        /// </summary>
        static Texture2D logoFlag;
        static Texture2D[] logoAvatar = new Texture2D[6];
        static Texture2D[] logoAvatarWhite = new Texture2D[6];
        static Texture2D[] logoGrandPrix = new Texture2D[9];
        static Texture2D[] logoGrandPrixWhite = new Texture2D[9];
        static Texture2D[] logo2 = new Texture2D[4];
        static Texture2D logo2White;
        /// <summary>
        /// Frames elapsed in the intro; every timed event in Update and Draw is keyed off it.
        /// Update only advances it while the title screen is showing and playingIntro is true. A
        /// skip sets it straight to 3035.
        /// </summary>
        public static int animationLoopCounter = 0;
        /// <summary>
        /// Track shown in each 180-frame slot of the tour. Entry 0 is also the track used for the
        /// opening grid on frame 1. The twelve entries cover track indices 0 to 11 once each.
        /// </summary>
        static readonly int[] introTrackOrder = new int[TrackConstants.numberOfTracks] { 0, 7, 10, 6, 1, 5, 3, 8, 4, 2, 9, 11 };
        /// <summary>
        /// Engine loop for the logo sequence. It starts at logoFrame + 80 and stops at logoFrame +
        /// 150, or earlier on a skip.
        /// </summary>
        public static SoundEffectInstance engineSoundEffectInstance;
        /// <summary>
        /// Camera start point for each track's pan. When a track's entry equals Vector3.Zero,
        /// Vector3.One, Vector3.Up or -Vector3.One, Update instead runs a branch where the camera
        /// follows a car, and this table's other values are not used for that track.
        /// </summary>
        static readonly Vector3[] initialTrackPosition = new Vector3[TrackConstants.numberOfTracks]
        {
            new Vector3(0, 1.175f, 8.877f),             // beach
            Vector3.One,                                // castle
            new Vector3(17.43107f, 2.649785f, -7.381793f),  // city
            Vector3.Zero,                               // company
            Vector3.Up,                                 // desert
            new Vector3(-13.59047f, 18.72754f, -15.71221f), // volcano
            new Vector3(-7.626884f, 8.56309f, 2.726574f),   // holiday resort
            new Vector3(-11.20398f, 4.731483f, 29.24714f),  // mountain
            new Vector3(-9.125006f, 7.325009f, 15.60003f),  // mountain 2
            new Vector3(7.450011f, 0.6000214f, -5.625025f), // night race
            Vector3.One,                                    // training
            -Vector3.One                                    // temple
        };
        /// <summary>
        /// Camera look-at start point for each track, paired with initialTrackPosition.
        /// </summary>
        static readonly Vector3[] initialTrackTarget = new Vector3[TrackConstants.numberOfTracks]
        {
            new Vector3(0, -29.875f, -62.273f),             // beach
            Vector3.One,                                    // castle
            new Vector3(-4.16886f, -9.926749f, 3.693214f),  // city
            Vector3.Zero,                                   // company
            Vector3.Up,                                     // desert
            new Vector3(-5.815472f, 6.02599f, -2.712215f),  // volcano
            new Vector3(-8.376884f, -10.51348f, 19.82657f), // holiday resort
            new Vector3(67.98535f, -38.90852f, -1.332054f), // mountain
            new Vector3(-2.700001f, -5.5f, -15.775f),       // mountain 2
            new Vector3(3.5f, 0, 6),                        // night race
            Vector3.One,                                    // training
            -Vector3.One                                    // temple
        };
        /// <summary>
        /// Camera end point for each track. Update interpolates from initialTrackPosition to this
        /// point across the 180-frame slot.
        /// </summary>
        static readonly Vector3[] finalTrackPosition = new Vector3[TrackConstants.numberOfTracks]
        {
            new Vector3(0.177074f, 0.1522931f, 8.844486f),      // beach
            Vector3.One,                                        // castle
            new Vector3(-8.145252f, 13.92533f, 9.247887f),      // city
            Vector3.Zero,                                       // company
            Vector3.Up,                                         // desert
            new Vector3(11.23455f, 18.37756f, -21.33721f),      // volcano
            new Vector3(5.875856f, 3.646078f, -6.024627f),      // holiday resort
            new Vector3(-2.467638f, 16.16426f, 40.18964f),      // mountain
            new Vector3(-22.37501f, 6.075009f, -13.22495f),     // mountain 2
            new Vector3(4.191942f, 0.8891715f, 8.089404f),      // night race
            Vector3.One,                                        // training
            -Vector3.One                                        // temple
        };
        /// <summary>
        /// Camera look-at end point for each track, interpolated from initialTrackTarget in the
        /// same way.
        /// </summary>
        static readonly Vector3[] finalTrackTarget = new Vector3[TrackConstants.numberOfTracks]
        {
            new Vector3(-0.01362111f, 0.0044084f, 0.006053829f),// beach
            Vector3.One,                                        // castle
            new Vector3(5.354748f, -7.32563f, -5.927121f),      // city
            Vector3.Zero,                                       // company
            Vector3.Up,                                         // desert
            new Vector3(5.259525f, 7.275995f, -5.712215f),      // volcano
            new Vector3(-15.66882f, -1.161639f, 2.26201f),      // holiday resort
            new Vector3(12.21159f, -94.62297f, 12.61489f),      // mountain
            new Vector3(-2.700001f, -6.625002f, -21.19998f),    // mountain 2
            new Vector3(10.57811f, -14.43205f, -42.15718f),     // night race
            Vector3.One,                                        // training
            -Vector3.One                                        // temple
        };
        /// <summary>
        /// Grid position of each of the eight cars on each track, indexed [track, car]. Cars are
        /// placed here on frame 1 and on every track switch.
        /// </summary>
        static readonly Vector3[,] trackCarPositions = new Vector3[TrackConstants.numberOfTracks, 8] {
            {       // beach
                    new Vector3(-0.3f, 0, 4.2f),
                    new Vector3(-0.3f, 0, 6.2f),
                    new Vector3(0.3f, 0, 3.2f),
                    new Vector3(0.3f, 0, 1.2f),
                    new Vector3(0.3f, 0, 7.2f),
                    new Vector3(-0.3f, 0, 0.1999998f),
                    new Vector3(0.3f, 0, 5.2f),
                    new Vector3(-0.3f, 0, 2.2f)
                },
                {       // castle
                    new Vector3(16.0516f, 2.274137f, -11.72548f),
                    new Vector3(18.43201f, 2.447104f, -7.281147f),
                    new Vector3(14.95896f, 2.065744f, -14.64582f),
                    new Vector3(16.0346f, 2.238349f, -13.40668f),
                    new Vector3(16.06459f, 2.258469f, -12.43718f),
                    new Vector3(16.01915f, 2.24282f, -12.946f),
                    new Vector3(12.69456f, 2.034626f, -17.08119f),
                    new Vector3(16.63989f, 2.278442f, -11.5343f)
                },
                {       // city
                    new Vector3(1.818853f, -7.208141f, -9.035851f),
                    new Vector3(2.045736f, -7.113947f, -8.301524f),
                    new Vector3(0.9899423f, -6.081225f, -5.625523f),
                    new Vector3(6.218584f, -8.282058f, -9.057554f),
                    new Vector3(9.005518f, -8.910921f, -6.563829f),
                    new Vector3(2.929836f, -4.30548f, -1.876766f),
                    new Vector3(3.961694f, -7.770189f, -9.953521f),
                    new Vector3(0.8590409f, -6.70775f, -7.513639f)
                },
                {               // company  
                    new Vector3(4.805757f, -0.7762561f, -0.2480339f),
                    new Vector3(3.691189f, -0.8413829f, -0.3544781f),
                    new Vector3(8.436691f, -0.7178666f, -0.9933624f),
                    new Vector3(2.367906f, -0.9554843f, -0.6038596f),
                    new Vector3(9.105096f, -0.7030618f, -1.306876f),
                    new Vector3(11.57707f, -0.5832004f, -3.36507f),
                    new Vector3(8.991442f, -0.710285f, -0.8020955f),
                    new Vector3(11.37634f, -0.6188617f, -2.569072f)
                },
                {      // desert
                    new Vector3(0.1912787f, 0, 8.644154f),
                    new Vector3(-0.08581764f, 0, 5.513981f),
                    new Vector3(-0.1327331f, 0, 12.32776f),
                    new Vector3(-0.2662193f, 0, 9.833925f),
                    new Vector3(0.2679692f, 0, 9.295903f),
                    new Vector3(-0.2613833f, 0, 4.610387f),
                    new Vector3(0.1212406f, 0, 10.94213f),
                    new Vector3(0.1530356f, 0, 10.16933f)
                },
                 {      // volcano  
                    new Vector3(0.03862066f, 4.715305f, 12.16581f),
                    new Vector3(-7.789328f, 3.217266f, 13.50693f),
                    new Vector3(-8.757342f, 0.9016749f, 0.45064f),
                    new Vector3(-0.3660603f, 4.710126f, 12.06186f),
                    new Vector3(-8.568725f, 1.264467f, 2.592318f),
                    new Vector3(-8.774828f, 2.756753f, 7.616546f),
                    new Vector3(-2.471737f, 0.2513928f, -4.232854f),
                    new Vector3(-0.02313486f, 0, 0.6130756f)
                },
                {       // desert 2   
                    new Vector3(-11.28553f, -0.5330079f, 13.53496f),
                    new Vector3(-11.55054f, -0.5101076f, 13.98299f),
                    new Vector3(-4.958395f, -0.3730129f, 17.45683f),
                    new Vector3(-9.969582f, -0.450817f, 15.20954f),
                    new Vector3(-12.84388f, -0.5101052f, 11.70592f),
                    new Vector3(-12.79405f, -0.4786531f, 12.35125f),
                    new Vector3(-13.45362f, -0.4205064f, 9.257596f),
                    new Vector3(-13.40966f, -0.4139232f, 11.44246f)
                    },
                {  // mountain  
                    new Vector3(-0.5022505f, 0.9123816f, 26.88765f),
                    new Vector3(-4.168492f, 0.7534692f, 27.15211f),
                    new Vector3(2.081743f, 0.8524472f, 26.56442f),
                    new Vector3(5.388111f, 0.4884146f, 25.09925f),
                    new Vector3(-1.028617f, 0.9052621f, 26.57944f),
                    new Vector3(6.125426f, 0.4696154f, 24.13214f),
                    new Vector3(2.525426f, 0.782618f, 26.37968f),
                    new Vector3(-1.52873f, 0.8956831f, 26.45464f)
                },
                {       // mountain 2 
                    new Vector3(-7.698679f, 2.193691f, 5.390173f),
                    new Vector3(-7.909091f, 1.84739f, 8.311592f),
                    new Vector3(-5.891465f, 2.205632f, 3.270446f),
                    new Vector3(-7.634871f, 2.061771f, 6.446732f),
                    new Vector3(-7.482896f, 2.014691f, 6.61877f),
                    new Vector3(-4.624859f, 2.401505f, -1.186464f),
                    new Vector3(-8.348086f, 1.855664f, 8.644887f),
                    new Vector3(-4.830468f, 2.37053f, -0.6126794f)
                },
                {   // night race  
                    new Vector3(2.80138f, 2.265389f, 22.14848f),
                    new Vector3(4.276456f, 2.139115f, 15.93905f),
                    new Vector3(3.540089f, 2.324284f, 21.77881f),
                    new Vector3(2.915868f, 2.44238f, 23.53415f),
                    new Vector3(3.547388f, 2.302132f, 21.15674f),
                    new Vector3(4.029281f, 2.364058f, 21.67651f),
                    new Vector3(4.076474f, 2.333778f, 19.41253f),
                    new Vector3(4.687552f, 2.33594f, 19.14405f)
                },
                {       // training  
                    new Vector3(0.6970363f, 0, 5.810661f),
                    new Vector3(-0.5341455f, 0, 1.334906f),
                    new Vector3(0.2413171f, 0.007328555f, 11.82405f),
                    new Vector3(0.1768393f, -1.887118e-05f, -0.2352668f),
                    new Vector3(0.2725912f, -0.009426668f, 10.94129f),
                    new Vector3(-0.2486659f, 0, 5.873082f),
                    new Vector3(-0.01443627f, 0, 7.186327f),
                    new Vector3(0.1465573f, 0, 9.991322f)
                },
                {       // temple  
                    new Vector3(-12.25631f, 0.4288769f, 35.96446f),
                    new Vector3(-12.15631f, 0.4288769f, 35.86446f),
                    new Vector3(-12.35631f, 0.4288769f, 35.86446f),
                    new Vector3(-12.15631f, 0.4288769f, 35.76446f),
                    new Vector3(-12.15631f, 0.4288769f, 35.96446f),
                    new Vector3(-12.35631f, 0.4288769f, 35.76446f),
                    new Vector3(-12.35631f, 0.4288769f, 35.96446f),
                    new Vector3(-12.25631f, 0.4288769f, 35.76446f)
                }
        };
        /// <summary>
        /// Track collision index given to each car on a track switch. Update also divides it by 10
        /// to look up the car's starting yaw in trackAnglesInterpolated; for example, 930 reads
        /// entry 93.
        /// </summary>
        static readonly int[,] trackCollisionIndexValues = new int[TrackConstants.numberOfTracks, 8] {
            { 0, 0, 0, 0, 0, 0, 0, 0 },             // beach
            { 930, 800, 1020, 970, 950, 960, 1100, 920 },   // castle
            { 1670, 1670, 1760, 1550, 1450, 1890, 1610, 1710 }, // city
            { 2320, 2290, 2420, 2260, 2440, 2520, 2430, 2500 },  // company
            { 0, 0, 0, 0, 0, 0, 0, 0 },             // desert
            { 1970, 2180, 2520, 1970, 2470, 2340, 2770, 0 },    // volcano
            { 390, 380, 200, 340, 450, 430, 510, 460 },     // holiday resort 
            { 580, 680, 520, 420, 600, 390, 510, 610 },     // mountain
            { 430, 360, 490, 400, 400, 610, 350, 600 },     // mountain 2
            { 1180, 1350, 1200, 1150, 1210, 1200, 1260, 1270 }, // night race
            { 0, 0, 50, 1010, 30, 0, 0, 0 },                // training
            { 1420, 1420, 1420, 1420, 1420, 1420, 1420, 1420 }              // temple
        };
        /// <summary>
        /// Per-car CPUOffLineAmount copied into each car on every track switch, indexed [track,
        /// car].
        /// </summary>
        static readonly float[,] CPUOffLineAmount = new float[TrackConstants.numberOfTracks, 8] {
            { 0, 0, 0, 0, 0, 0, 0, 0 },         // beach
            { -0.09f, 0.08693956f, 0.08196656f, 0.02093367f, 0.07143638f, -0.001845988f, -0.03791828f, 0.02414409f },   // castle
            { 0.03f, 0.08482583f, 0.09330273f, 0.02325069f, -0.08450294f, 0.0263583f, -0.06148271f, -0.01979119f}, // city 
            { -0.03f, 0.01311475f, 0.01638816f, 0.09307081f, 0.01435324f, 0.01783101f, -0.007298441f, -0.02627759f },   // company
            { 0, 0.009183047f, -0.005064832f, -0.05631101f, 0.05447841f, -0.06478451f, 0.02588496f, 0.02710327f },  // desert
            { 0, 0.02176881f, 0.006867733f, 0.04269813f, -0.07169876f, -0.0945803f, -0.04979073f, -0.004142852f },  // volcano
            { 0.05f, 0.0382518f, 0.07761124f, 0.02058849f, -0.06314598f, -0.003752478f, -0.07060303f, 0.05824457f},   // holiday resort 
            { 0.08f, 0.007792075f, -0.02603724f, 0.02157396f, 0.01903986f, 0.06995096f, -0.02131579f, -0.06956656f },// mountain
            { -0.07f, -0.08576959f, -0.01141885f, -0.005385471f, 0.001078345f, -0.02166188f, 0.01431042f, 0.03329666f},    // mountain 2
            { 0.04f, 0.07818122f, 0.09416043f, -0.08146247f, 0.08127508f, -0.06211528f, 0.04769916f, -0.06213267f },     // night race
            { 0.001f, -0.09287579f, 0, 0.08704809f, 0.03172284f, -0.04590074f, 0.03031402f, 0.01951575f },      // training
            { 0, 0.0239852f, 0.04408877f, -0.08315419f, -0.03623147f, -0.04379785f, -0.09077278f, 0.09455282f }   // temple
        };
        /// <summary>
        /// Powerup types returned by getForcedPowerupType for each track, indexed by Race.track.
        /// The first call on a track reads forcePowerupType1 and the second call reads
        /// forcePowerupType2.
        /// </summary>
        static readonly int[] forcePowerupType1 = new int[TrackConstants.numberOfTracks] { 4, 3, -1, 1, 4, 4, 9, 6, 6, 5, 4, 4 };
        static readonly int[] forcePowerupType2 = new int[TrackConstants.numberOfTracks] { 4, 4, -1, 4, 4, 4, 2, 3, 4, 4, 4, 4 };
        /// <summary>
        /// Per-car count of frames since the car's powerup value was first seen at 100 or more.
        /// int.MinValue means no count is running, and incrementing from int.MinValue stays
        /// negative for any realistic run length.
        /// </summary>
        static int[] framesWithPowerup = new int[8] { int.MinValue, int.MinValue, int.MinValue, int.MinValue, int.MinValue, int.MinValue, int.MinValue, int.MinValue };
        /// <summary>
        /// Camera pose saved on the tour's last frame. The closing camera move starts from it.
        /// </summary>
        static Vector3 finalCameraPosition;
        static Vector3 finalCameraTarget;
        static Texture2D galnonorSoftwareLogo;
        /// <summary>
        /// Cleared when the intro ends. After that, Update and Draw skip all intro work and
        /// powerupsActive returns false.
        /// </summary>
        public static bool playingIntro = true;
        /// <summary>
        /// Number of forced powerup types getForcedPowerupType has returned on the current track.
        /// Update resets it to 0 on each track switch.
        /// </summary>
        static int nextPowerup = 0;
        static SoundEffect engineStart;

        /// <summary>
        /// Loads every texture and sound the intro uses and raises Game1.loadProgress after each
        /// group. engineSoundEffectInstance is created from Car.carEngineSoundEffect at this point.
        /// </summary>
        public Intro(Game game) : base(game)
        {
            this.game = game;
            logoFlag = game.Content.Load<Texture2D>(@"images\logo\flag");
            Game1.loadProgress = 0.6836f;

            // Loads each avatar piece together with its white version. The white versions are used
            // for the glow overlays.
            for (int z = 0; z < logoAvatar.Length; ++z)
            {
                logoAvatar[z] = game.Content.Load<Texture2D>(@"images\logo\avatar" + z);
                logoAvatarWhite[z] = game.Content.Load<Texture2D>(@"images\logo\avatarwhite" + z);
            }
            Game1.loadProgress = 0.6968f;

            // Loads the grand-prix pieces and their white glow versions, index-matched with
            // logoGrandPrixPositions.
            for (int z = 0; z < logoGrandPrix.Length; ++z)
            {
                logoGrandPrix[z] = game.Content.Load<Texture2D>(@"images\logo\grandprix" + z);
                logoGrandPrixWhite[z] = game.Content.Load<Texture2D>(@"images\logo\grandprixwhite" + z);
            }
            Game1.loadProgress = 0.7460f;

            // The logo2 pieces come from four numbered textures. Only one white texture exists,
            // and drawLogo applies it to the last piece only.
            for (int z = 0; z < logo2.Length; ++z)
                logo2[z] = game.Content.Load<Texture2D>(@"images\logo\2" + z);
            logo2White = game.Content.Load<Texture2D>(@"images\logo\2white");
            Game1.loadProgress = 0.7559f;

            engineSoundEffectInstance = Audio.getSoundEffectInstance(Car.carEngineSoundEffect);

            galnonorSoftwareLogo = game.Content.Load<Texture2D>(@"images\bslogo");
            engineStart = game.Content.Load<SoundEffect>(@"audio\enginestart");
            Game1.loadProgress = 0.7609f;

        }

        /// <summary>
        /// Advances the intro timeline one frame and applies everything scheduled for the new
        /// counter value. The sections below run in order within a single call, so a skip near the
        /// end still reaches the 3035 teardown in the same frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Outside the title screen, or once the intro has finished, the counter does not
            // advance and nothing intro-specific runs.
            if (Game1.gameState != Game1.GameState.TitleScreen || !playingIntro)
            {
                base.Update(gameTime);
                return;
            }

            ++animationLoopCounter;

            // Frame 1 puts the shared Race state into a fixed eight-car CPU configuration on the
            // first intro track. It then resets every car onto its grid spot with yaw 0.
            if (animationLoopCounter == 1)
            {
                Race.CC = 2;
                Race.mirrorMode = false;
                Race.reverseMode = false;
                Race.carsInThisRace = 8;
                Race.qualifyingLap = false;
                Race.frameCounter = 999;
                Race.totalLaps = 50;
                Race.raceStarted = true;
                Race.powerups = Race.PowerupModes.On;

                Race.track = introTrackOrder[0];

                DrawCars.setCarTextureImages();
                Camera.activeCameras = 1;

                for (int z = 0; z < 8; ++z)
                {
                    Race.cars[z].resetCar(0, 1, 0, 0, Car.CarType.CPU, 0);
                    Race.cars[z].position = trackCarPositions[Race.track, z];
                    Race.cars[z].trackCollisionIndex = trackCollisionIndexValues[Race.track, z];
                    Race.cars[z].yaw = 0;
                }
            }

            // For frames 1 to 329 the cars keep their grid spots. updateCar runs its per-frame
            // work, then the saved position and a zero speed are written back.
            if (animationLoopCounter < 330)
            {
                for (int z = 0; z < 8; ++z)
                {
                    Vector3 pC = Race.cars[z].position;

                    Race.cars[z].updateCar(false, Race.gameTimeOneFrame);

                    Race.cars[z].position = pC;

                    Race.cars[z].speed = 0;
                }
            }

            if (animationLoopCounter < 330)
            {
                // Over frames 0 to 330 the camera moves between two fixed points. The car sound
                // volume follows a doubleTransition over the same span with a level of 0.4.
                Game1.cameras[0].setView(UsefulStuff.positionTransition(0, 330, animationLoopCounter, false, false, 0, 1.3f, -4, 0, 1.3f, 7.9f),
                                         UsefulStuff.positionTransition(0, 330, animationLoopCounter, false, false, 0, -20, -1, 0, -20, 10.9f));


                Race.setCarSoundEffectVolumes(UsefulStuff.doubleTransition(0, 330, animationLoopCounter, false, 2, 0, 1 * .4f));
            }
            else if (animationLoopCounter < frameTracksBegin)
            {
                // Frame 330 switches in the first track's background and sets diffuse lighting to
                // 0. The transition from frame 495 to 660 then raises the lighting to 1.
                if (animationLoopCounter == 330)
                {
                    TitleScreen.showTrackBackground(Race.track);

                    GameModelManager.diffuseLightingMultiplier = 0;
                }

                // The end point (0, 1.175, 8.877) and target (0, -29.875, -62.273) equal the beach
                // entries in initialTrackPosition and initialTrackTarget. The first tour slot
                // therefore begins where this move ends.
                Game1.cameras[0].setView(UsefulStuff.positionTransition(330, frameTracksBegin, animationLoopCounter, false, true, 0, 1.375f, 0.3524f, 0, 1.175f, 8.877f),
                                         UsefulStuff.positionTransition(330, frameTracksBegin, animationLoopCounter, false, true, 0, -25.125f, -28.872f, 0, -29.875f, -62.273f));

                GameModelManager.diffuseLightingMultiplier = UsefulStuff.transition(495, frameTracksBegin, animationLoopCounter, false, false, 1);

                Race.setCarSoundEffectVolumes(UsefulStuff.transition(330, 390, animationLoopCounter, false, false, .25f));
            }
            else if (animationLoopCounter >= frameTracksBegin)
            {
                // A track switch happens one frame into each slot, at offsets 1, 181, 361 and so
                // on up to 1981. The slot index is offset / 180; for example, counter 1021 gives
                // offset 361, slot 2 and track 10.
                if (animationLoopCounter - frameTracksBegin < TrackConstants.numberOfTracks * framesPerTrack
                    && (animationLoopCounter - frameTracksBegin) % framesPerTrack == 1)
                {
                    Race.track = introTrackOrder[((animationLoopCounter - frameTracksBegin) / framesPerTrack)];
                    TitleScreen.showTrackBackground(Race.track);
                    // Every car is reset and placed from the tables. From the second slot on
                    // (offset above 180) each car also gets speed 1, so the simulated frames below
                    // start it moving.
                    for (int z = 0; z < 8; ++z)
                    {
                        Race.cars[z].resetCar(0, 1, 0, 0, Car.CarType.CPU, 0);
                        Race.cars[z].position = trackCarPositions[Race.track, z];
                        Race.cars[z].trackCollisionIndex = trackCollisionIndexValues[Race.track, z];
                        Race.cars[z].lap = 1;
                        Race.cars[z].yaw = TrackConstants.trackAnglesInterpolated[Race.track][Race.cars[z].trackCollisionIndex / 10];
                        Race.cars[z].CPUOffLineAmount = CPUOffLineAmount[Race.track, z];
                        if (animationLoopCounter - frameTracksBegin > framesPerTrack)
                        {
                            Race.cars[z].speed = 1;
                        }
                    }
                    // Skid state and the powerup boxes are rebuilt for the new track, and the
                    // forced powerup sequence starts again from its first type.
                    Skid.reset();

                    Race.addPowerupBoxesForCurrentTrack();
                    nextPowerup = 0;
                    // On the first slot the cars are only updated in place, as in the opening, and
                    // their powerup counts are cleared. On later slots, 15 game frames of cars and
                    // collisions are run at once, so each slot is first drawn with the race
                    // already 15 frames in.
                    if (animationLoopCounter - frameTracksBegin < framesPerTrack)
                    {
                        for (int z = 0; z < 8; ++z)
                        {
                            Vector3 pC = Race.cars[z].position;

                            Race.cars[z].updateCar(false, Race.gameTimeOneFrame);

                            Race.cars[z].position = pC;
                            framesWithPowerup[z] = int.MinValue;
                        }
                    }
                    else
                    {
                        for (int n = 0; n < 15; ++n) //15 frames of simulated game loop
                        {
                            for (int z = 0; z < 8; ++z)
                                Race.cars[z].updateCar(false, Race.gameTimeOneFrame);
                            Race.calculateCarCollisions();
                        }
                    }

                    // Counter 661 fails this test, so the invisibility sound plays on every track
                    // switch except the first.
                    if (animationLoopCounter > 680)
                        Audio.playSoundEffect(Car.invisibilitySound);
                }
                else if (animationLoopCounter - frameTracksBegin > 108)
                {
                    for (int z = 0; z < 8; ++z)
                    {
                        if (animationLoopCounter - frameTracksBegin < framesPerTrack)
                        {
                            Race.cars[z].speedBoost = 1.5f;
                        }

                        // Starts a car's count on the first frame its powerup value is 100 or
                        // more, then counts up each frame. usePowerup reports true when the count
                        // reaches 15.
                        framesWithPowerup[z]++;
                        if(framesWithPowerup[z] < 0 && Race.cars[z].powerup >= 100)
                            framesWithPowerup[z] = 0;
                        Race.cars[z].updateCar(false, Race.gameTimeOneFrame);
                    }
                    Race.calculateCarCollisions();
                }
                // Car sound volume is managed until 120 frames after the tour ends. After the tour
                // the transition bounds run from counter 2970 back to 2820, the reverse order of
                // the -60 to 60 ramp used during the tour.
                if (animationLoopCounter - frameTracksBegin < TrackConstants.numberOfTracks * framesPerTrack + 120)
                {
                    float volume;
                    if (animationLoopCounter - frameTracksBegin > TrackConstants.numberOfTracks * framesPerTrack)
                    {
                        volume = UsefulStuff.transition(frameTracksBegin + TrackConstants.numberOfTracks * framesPerTrack + 150, frameTracksBegin + TrackConstants.numberOfTracks * framesPerTrack, animationLoopCounter, false, false, .5f);
                    }
                    else
                    {
                        volume = UsefulStuff.transition(-60, 60, animationLoopCounter - frameTracksBegin, false, false, .5f);
                    }
                    Race.setCarSoundEffectVolumes(volume);
                }
                else if (animationLoopCounter - frameTracksBegin == TrackConstants.numberOfTracks * framesPerTrack + 120)
                {
                    for (int z = 0; z < Race.carsInThisRace; ++z)
                    {
                        Race.cars[z].carEngineSoundEffectInstance.Stop();
                        Race.cars[z].carSkidSoundEffectInstance.Stop();
                        Race.cars[z].forcefieldSoundEffectInstance.Stop();
                    }
                }

                // During the tour, the camera is chosen by the current track's entry in
                // initialTrackPosition.
                if (animationLoopCounter - frameTracksBegin < TrackConstants.numberOfTracks * framesPerTrack)
                {
                    // From counter 681 until 90 frames before the tour ends, the field of view is
                    // scaled through each slot by a doubleTransition. The value 1.7777778 keeps a
                    // 16:9 aspect ratio.
                    if (animationLoopCounter > 680 && animationLoopCounter - frameTracksBegin < framesPerTrack * TrackConstants.numberOfTracks - 90)
                    {
                        Camera.wideScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4 * UsefulStuff.doubleTransition(0, framesPerTrack, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, 6, .1f, 1), 1.7777778f, .05f, 100);
                    }
                    // For a start entry of Vector3.Zero, the camera sits 2.5 units off car 2 on X
                    // and Z and looks at the car. Its height comes from a transition over slot
                    // frames 0 to 90 and a reversed one over frames 90 to 180.
                    if (initialTrackPosition[Race.track] == Vector3.Zero)
                    {
                        if ((animationLoopCounter - frameTracksBegin) % framesPerTrack < 90)
                        {
                            Game1.cameras[0].setView(Race.cars[2].position
                                + new Vector3(2.5f,
                                            UsefulStuff.transition(0, 90, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true, 10) + 0.5f, 2.5f),
                                Race.cars[2].position);
                        }
                        else
                        {
                            Game1.cameras[0].setView(Race.cars[2].position
                                + new Vector3(2.5f,
                                            UsefulStuff.transition(framesPerTrack, 90, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true, 10) + 0.5f
                                            , 2.5f),
                                Race.cars[2].position);
                        }
                    }
                    else if (initialTrackPosition[Race.track] == Vector3.One)
                    {
                        // For a start entry of Vector3.One, the camera is placed along car 0's yaw
                        // at a distance f that moves through the slot around 1.75. It looks at the
                        // car through the View2 target offset.
                        float f = UsefulStuff.transition(0, framesPerTrack, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true, -3.5f) + 1.75f;
                        Game1.cameras[0].setView(Race.cars[0].position + new Vector3(Race.cars[0].sinYaw * f, 1 - Race.cars[0].pitch * f, Race.cars[0].cosYaw * f)
                            , Race.cars[0].position + Car.cameraTargetOffset[Car.CarViews.View2]);
                    }
                    else if (initialTrackPosition[Race.track] == -Vector3.One)
                    {
                        // For a start entry of -Vector3.One, the camera sits 6 units from car 7
                        // along its yaw, with the Z term negated. Its height is 9 minus a
                        // transition scaled by 7.5, and it looks at the car.
                        Game1.cameras[0].setView(Race.cars[7].position + new Vector3(Race.cars[7].sinYaw * 6, 9 - UsefulStuff.transition(0, framesPerTrack, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true, 7.5f), Race.cars[7].cosYaw * -6)
                            , Race.cars[7].position);
                    }
                    else if (initialTrackPosition[Race.track] == Vector3.Up)
                    {
                        // For a start entry of Vector3.Up, the camera sits 0.6 units from car 2
                        // along its yaw and looks at a point 0.15 above the car.
                        Game1.cameras[0].setView(Race.cars[2].position + new Vector3(Race.cars[2].sinYaw * .6f, .2f - Race.cars[2].pitch * .6f, Race.cars[2].cosYaw * .6f)
                            , Race.cars[2].position + new Vector3(0, .15f, 0));
                    }
                    else
                    {
                        // Any other entry pans the camera and its target from the initial tables
                        // to the final tables across the slot.
                        Vector3 position = UsefulStuff.positionTransition(0, framesPerTrack, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                initialTrackPosition[Race.track].X,
                                                                initialTrackPosition[Race.track].Y,
                                                                initialTrackPosition[Race.track].Z,
                                                                finalTrackPosition[Race.track].X,
                                                                finalTrackPosition[Race.track].Y,
                                                                finalTrackPosition[Race.track].Z);
                        Vector3 target = UsefulStuff.positionTransition(0, framesPerTrack, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                initialTrackTarget[Race.track].X,
                                                                initialTrackTarget[Race.track].Y,
                                                                initialTrackTarget[Race.track].Z,
                                                                finalTrackTarget[Race.track].X,
                                                                finalTrackTarget[Race.track].Y,
                                                                finalTrackTarget[Race.track].Z);
                        // On track 6 the pan also cuts to a View2 chase view of car 0. Over slot
                        // frames 25 to 65 it blends from the pan into that view, and over frames
                        // 115 to 155 it blends back.
                        if (Race.track == 6)
                        {
                            int i = 0;
                            Vector3 p2 = Race.cars[i].position + new Vector3(Race.cars[i].sinYaw * -Car.cameraPositionXZMultiplier[Car.CarViews.View2], Car.cameraPositionYOffset[Car.CarViews.View2] - Race.cars[i].pitch * -Car.cameraPositionXZMultiplier[Car.CarViews.View2], Race.cars[i].cosYaw * -Car.cameraPositionXZMultiplier[Car.CarViews.View2]);

                            Vector3 t2 = Race.cars[i].position + Car.cameraTargetOffset[Car.CarViews.View2];
                            if ((animationLoopCounter - frameTracksBegin) % framesPerTrack < 90)
                            {
                                position = UsefulStuff.positionTransition(25, 65, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                                position.X,
                                                                                position.Y,
                                                                                position.Z,
                                                                                p2.X, p2.Y, p2.Z);

                                target = UsefulStuff.positionTransition(25, 65, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                            target.X,
                                                                            target.Y,
                                                                            target.Z,
                                                                            t2.X, t2.Y, t2.Z);
                            }
                            else
                            {
                                position = UsefulStuff.positionTransition(115, 155, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                                p2.X, p2.Y, p2.Z,
                                                                                position.X,
                                                                                position.Y,
                                                                                position.Z);

                                target = UsefulStuff.positionTransition(115, 155, (animationLoopCounter - frameTracksBegin) % framesPerTrack, true, true,
                                                                            t2.X, t2.Y, t2.Z,
                                                                            target.X,
                                                                            target.Y,
                                                                            target.Z);
                            }
                        }
                        Game1.cameras[0].setView(position, target);
                    }
                    // Offset 2159 is the tour's last frame, and its camera pose becomes the start
                    // of the closing move.
                    if (animationLoopCounter - frameTracksBegin == TrackConstants.numberOfTracks * framesPerTrack - 1)
                    {
                        finalCameraPosition = Game1.cameras[0].position;
                        finalCameraTarget = Game1.cameras[0].target;
                    }
                }
                else
                {
                    // After the tour the camera moves over 150 frames from the saved pose to a
                    // fixed final pose and target.
                    Game1.cameras[0].setView(UsefulStuff.positionTransition(0, 150, animationLoopCounter - frameTracksBegin - TrackConstants.numberOfTracks * framesPerTrack, true, true, finalCameraPosition.X, finalCameraPosition.Y, finalCameraPosition.Z,
                                                                            -14.8882f, 12.57857f, 6.083109f),
                                             UsefulStuff.positionTransition(0, 150, animationLoopCounter - frameTracksBegin - TrackConstants.numberOfTracks * framesPerTrack, true, true, finalCameraTarget.X, finalCameraTarget.Y, finalCameraTarget.Z,
                                                                            -1.149261f, -9.847006f, 40.49725f));
                }
            }

            // The engine-start sound plays on frame 1, and the looping title song starts on frame
            // 40.
            if (animationLoopCounter == 1)
                Audio.playSoundEffect(engineStart);
            else if (animationLoopCounter == 40)
                Audio.playSong(TitleScreen.titleSong, true);


            // Frame 2720 plays the question-mark sound. Start or A can skip the intro on any other
            // frame.
            if (animationLoopCounter == 2720)
                Audio.playSoundEffect(Powerups.questionMarkSound);
            else if (Input.stateStart(true) || Input.stateA(true))
            {
                // A skip silences all intro sounds, restores the default projection and full
                // lighting, and clears the models. It then jumps the counter to 3035 so the
                // teardown below runs in this same frame.
                engineSoundEffectInstance.Stop();

                for (int z = 0; z < Race.carsInThisRace; ++z)
                {
                    Race.cars[z].carEngineSoundEffectInstance.Stop();
                    Race.cars[z].carSkidSoundEffectInstance.Stop();
                    Race.cars[z].forcefieldSoundEffectInstance.Stop();
                }

                Camera.wideScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1.7777778f, .05f, 100);

                GameModelManager.diffuseLightingMultiplier = 1;

                GameModelManager.deactivateAllModels();

                // The title song normally starts on frame 40, so a skip before that frame starts
                // it here.
                if (animationLoopCounter < 40)
                    Audio.playSong(TitleScreen.titleSong, true);

                animationLoopCounter = 3035;
            }

            // Thunder plays at logoFrame + 60. The invisibility sound plays at 0.6 volume at +6,
            // +18 and +30.
            if (animationLoopCounter == logoFrame + 60)
                Audio.playSoundEffect(Powerups.thunderSound);
            if (animationLoopCounter == logoFrame + 6
                || animationLoopCounter == logoFrame + 18
                || animationLoopCounter == logoFrame + 30)
                Audio.playSoundEffect(Car.invisibilitySound, .6f, 1);

            // Between +80 and +150 the logo engine volume follows a doubleTransition over those
            // same offsets. The engine is started at +80 and stopped at +150.
            if (animationLoopCounter >= logoFrame + 80
                && animationLoopCounter <= logoFrame + 150)
                engineSoundEffectInstance.Volume = UsefulStuff.doubleTransition(80, 150, animationLoopCounter - logoFrame, false, 1);

            if (animationLoopCounter == logoFrame + 80)
                Audio.playSoundEffectInstance(engineSoundEffectInstance);
            else if (animationLoopCounter == logoFrame + 150)
                engineSoundEffectInstance.Stop();

            // Explosions play at logoFrame + 150, +170, +190 and +210.
            if (animationLoopCounter == logoFrame + 150
                || animationLoopCounter == logoFrame + 170
                || animationLoopCounter == logoFrame + 190
                || animationLoopCounter == logoFrame + 210)
                Audio.playSoundEffect(Powerups.explosionSound);

            // Frame 3035 ends the intro, whether it is reached by normal playback or by a skip.
            // The cars' avatars are deactivated, playingIntro is cleared and the title screen is
            // restored.
            if (animationLoopCounter == 3035)
            {
                for (int n = 0; n < 8; ++n)
                {
                    Race.cars[n].avatar.deactivate();
                }

                playingIntro = false;
                TitleScreen.returnToTitleScreen(true, false, true, false);
            }

            base.Update(gameTime);
        }
        /// <summary>
        /// Draws only in the 2D pass of the title screen while the intro plays. It draws the fades
        /// around track switches, the splash logo and, from logoFrame, the animated game logo.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (Game1.gameState != Game1.GameState.TitleScreen || Game1.drawPass != Game1.DrawPasses._2DPass || !playingIntro)
            {
                base.Draw(gameTime);
                return;
            }

            // From counter 681 to 2659 the screen fades in over slot frames 0 to 5 and out over
            // frames 175 to 180, hiding each switch. Counter 2659 is 20 frames into the last slot,
            // so that slot's closing fade is not drawn.
            if (animationLoopCounter > 680
                && animationLoopCounter < frameTracksBegin + (TrackConstants.numberOfTracks - 1) * framesPerTrack + 20)
            {
                UsefulStuff.fadeScreen(0, 5, (animationLoopCounter - frameTracksBegin) % framesPerTrack, false);

                UsefulStuff.fadeScreen(175, framesPerTrack,
                    (animationLoopCounter - frameTracksBegin) % framesPerTrack, true);
            }

            // Before counter 2750, scale comes from a transition between 2705 and 2735. After
            // that, it is 1 plus a transition between 2765 and 2795.
            float scale = animationLoopCounter < logoFrame - 45
                ? UsefulStuff.transition(logoFrame - 90, logoFrame - 60, animationLoopCounter, true, true)
                : UsefulStuff.transition(logoFrame - 30, logoFrame, animationLoopCounter, true, true) + 1;
            // alpha is 1 at scale 1 and falls linearly away from it; scale 0.5 or 1.5 gives alpha
            // 0.5. The rotation (scale - 1) * 2π is zero at scale 1 and π at 1.5.
            float alpha = 1 - Math.Abs(scale - 1);
            Game1.spriteBatch.Draw(galnonorSoftwareLogo,
                                    centreScreen,
                                    null,
                                    Color.White * alpha,
                                    (scale - 1) * MathHelper.TwoPi,
                                    new Vector2(galnonorSoftwareLogo.Width / 2, galnonorSoftwareLogo.Height / 2),
                                    scale * 1,
                                    SpriteEffects.None,
                                    0);
            // The .com text uses the same alpha as the splash logo, so the two fade together.
            Text.drawText(".com", 0, 811, 388, Color.White * alpha, Color.Black * alpha);
            // Fades between counter 2975 and 3005, just before the teardown at 3035.
            UsefulStuff.fadeScreen(logoFrame + 180, logoFrame + 210, animationLoopCounter, true);

            if (animationLoopCounter >= logoFrame)
            {
                // avatarGlowFrame is 100 frames behind frame. The glow overlays therefore start
                // after the letter pop-ins, which end by frame 70.
                drawLogo(Vector2.Zero, 1, animationLoopCounter - logoFrame - 100, animationLoopCounter - logoFrame);
            }

            base.Draw(gameTime);
        }
        /// <summary>
        /// Draws the logo as fully assembled. A frame of 99999 is past every window drawLogo tests,
        /// the largest of which ends at 220, so only the glow timing stays under the caller's
        /// control.
        /// </summary>
        public static void drawLogo(Vector2 position, float scale, int avatarGlowFrame)
        {
            drawLogo(position, scale, avatarGlowFrame, 99999);
        }
        /// <summary>
        /// Draws the layers for a frame counted from logoFrame, in this order: flag, avatar pieces,
        /// logo2 pieces and grand-prix pieces, each scaled about centreScreen. The caller's scale
        /// and position are saved before each layer adds its own pulse and are restored afterwards.
        /// </summary>
        public static void drawLogo(Vector2 position, float scale, int avatarGlowFrame, int frame)
        {
            // On frames 61 to 160 a white screen fade is drawn. The logo also shakes horizontally,
            // with an amplitude taken from a transition between frames 160 and 60.
            if (frame > 60 && frame <= 160)
            {
                UsefulStuff.fadeScreen(60, 160, frame, false, 1.0f, Color.White);
                position.X += UsefulStuff.wave(25, frame, UsefulStuff.transition(160, 60, frame, false, false, 90), 0);
            }

            Vector2 flagPosition = position;
            // Keeps the layer centred; for example, at scale 0.5 the offset is (320, 180), so the
            // flag lands at (640, 360) * 0.5 + (320, 180) = (640, 360).
            position += centreScreen * (1f - scale);
            Game1.spriteBatch.Draw(logoFlag, logoFlagPosition * scale + position,
                                    null, Color.White, 0,
                                    logoFlagCentre, UsefulStuff.transition(40, 60, frame, false) * scale, SpriteEffects.None, 0);
            position = flagPosition;
            float logoFlagScale = scale;

            Vector2 avatarPosition = position;
            // The avatar pieces add a pulse from doubleTransition over frames 140 to 170 with a
            // level of 0.4.
            scale = scale + UsefulStuff.doubleTransition(140, 170, frame, true, .4f);
            position += centreScreen * (1f - scale);
            for (int z = 0; z < logoAvatar.Length; ++z)
            {
                // Each piece's pop-in starts 6 frames after the previous one; piece 2, for
                // example, runs over frames 12 to 52. After frame z*6+20 (frame 32 for piece 2)
                // its size factor is held at 1 or more.
                float a = UsefulStuff.doubleTransition(z * 6, z * 6 + 40, frame, true, 1.25f);
                if (frame > z * 6 + 20)
                    a = Math.Max(a, 1);
                Game1.spriteBatch.Draw(logoAvatar[z], logoAvatarPositions[z] * scale + position,
                                        null, Color.White, 0,
                                        logoAvatarCentres[z], a * scale, SpriteEffects.None, 0);
            }
            for (int z = 0; z < logoAvatar.Length; ++z)
            {
                // The white overlays light one piece after another, 3 frames apart, each for 30
                // frames of avatarGlowFrame.
                if (avatarGlowFrame > z * 3 && avatarGlowFrame < z * 3 + 30)
                {
                    Game1.spriteBatch.Draw(logoAvatarWhite[z], logoAvatarPositions[z] * scale + position,
                                        null, Color.White * UsefulStuff.doubleTransition(z * 3, z * 3 + 30, avatarGlowFrame, false, 1), 0,
                                        logoAvatarCentres[z], scale * 1, SpriteEffects.None, 0);
                }
            }
            // Restores the caller's scale and position so that the next layer starts from them.
            scale = logoFlagScale;

            position = avatarPosition;
            logoFlagScale = scale;
            avatarPosition = position;

            // The logo2 pieces add their own pulse, over frames 200 to 220.
            scale = scale + UsefulStuff.doubleTransition(200, 220, frame, true, .4f);
            position += centreScreen * (1f - scale);

            for (int z = 0; z < logo2.Length; ++z)
            {
                // f counts down and reaches 0 at frame 130 + z*20, which is frame 190 for the last
                // piece. While f is positive, the piece is offset from its place at angle f/8
                // radians by 500 * spiralDistance.
                int f = Math.Max(130 + z * 20 - frame, 0);
                float spiralDistance = UsefulStuff.transition(0, 130, f, false);
                Vector2 p = logo2Positions[z] + new Vector2(
                            (float)Math.Sin(f / 8f) * 500 * spiralDistance,
                            (float)Math.Cos(f / 8f) * 500 * spiralDistance);

                // a sets the piece's opacity, a rotation of a * 4π and a size of 2 - a, all taken
                // from a transition over f from 130 down to 0.
                float a = UsefulStuff.transition(130, 0, f, false);

                Game1.spriteBatch.Draw(logo2[z], p * scale + position,
                                        null, Color.White * a, a * (MathHelper.TwoPi) * 2,
                                        logo2Centres[z], (2 - a) * scale, SpriteEffects.None, 0);
                // Only the last piece has a white overlay. It shows while avatarGlowFrame is
                // between 45 and 75, drawn with the same transform as the piece.
                if (z == logo2.Length - 1
                    && avatarGlowFrame > 45
                    && avatarGlowFrame < 75)
                {
                    Game1.spriteBatch.Draw(logo2White, p * scale + position,
                                        null, Color.White * a * UsefulStuff.doubleTransition(45, 75, avatarGlowFrame, false, 1), a * (MathHelper.TwoPi) * 2,
                                        logo2Centres[z], (2 - a) * scale, SpriteEffects.None, 0);
                }
            }
            scale = logoFlagScale;
            position = avatarPosition;
            logoFlagScale = scale;
            avatarPosition = position;

            // The grand-prix pieces pulse over frames 160 to 190. From index 5, the lower row, the
            // pulse is recomputed over frames 180 to 210 and the position is re-centred for that
            // scale.
            scale = scale + UsefulStuff.doubleTransition(160, 190, frame, true, .4f);
            position += centreScreen * (1f - scale);

            for (int z = 0; z < logoGrandPrix.Length; ++z)
            {
                if (z == 5)
                {
                    scale = logoFlagScale + UsefulStuff.doubleTransition(203 - 30 + 7, 210, frame, true, .4f);
                    position = avatarPosition + centreScreen * (1f - scale);
                }

                // a is a size factor of 1 plus a transition with level 6, offset by 6 frames per
                // piece. b = (7 - a) / 6 lowers opacity as size grows: a = 1 gives b = 1, a = 4
                // gives 0.5 and a = 7 gives 0.
                float a = UsefulStuff.transition(z * 6 + 95, z * 6 + 75, frame, false, true, 6) + 1;
                float b = (7 - a) / 6;
                Game1.spriteBatch.Draw(logoGrandPrix[z], logoGrandPrixPositions[z] * scale + position,
                                        null, Color.White * b, 0,
                                        logoGrandPrixCentres[z], a * scale, SpriteEffects.None, 0);
            }
            for (int z = 0; z < logoGrandPrix.Length; ++z)
            {
                // The grand-prix glow follows the avatar glow by 18 frames. Each overlay
                // recomputes the same a and b, so it matches its piece's size and opacity.
                if (avatarGlowFrame > z * 3 + 18 && avatarGlowFrame < z * 3 + 48)
                {
                    float a = UsefulStuff.transition(z * 6 + 95, z * 6 + 75, frame, false, true, 6) + 1;
                    float b = (7 - a) / 6;
                    Game1.spriteBatch.Draw(logoGrandPrixWhite[z], logoGrandPrixPositions[z] * scale + position,
                                        null, Color.White * b * UsefulStuff.doubleTransition(z * 3 + 18, z * 3 + 48, avatarGlowFrame, false, 1), 0,
                                        logoGrandPrixCentres[z], a * scale, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Returns true once, on the frame a car's count equals 15, provided its powerup value is
        /// not 104 then, and resets the count to int.MinValue. If the value is 104 on that frame,
        /// the count moves past 15 and never equals it again until reset.
        /// </summary>
        public static bool usePowerup(int carIndex)
        {
            if(Race.cars[carIndex].powerup != 104 
                && framesWithPowerup[carIndex] == 15)
            {
                framesWithPowerup[carIndex] = int.MinValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the current track's two scripted types in order, then 4 for every later call. On
        /// track 6, for example, the calls return 9, 2, 4, 4 and so on until the next switch resets
        /// nextPowerup.
        /// </summary>
        public static int getForcedPowerupType()
        {
            if (nextPowerup == 0)
            {
                ++nextPowerup;
                return forcePowerupType1[Race.track];
            }
            else if (nextPowerup == 1)
            {
                ++nextPowerup;
                return forcePowerupType2[Race.track];
            }
            return 4;
        }

        /// <summary>
        /// True from counter 661 until the intro ends, which covers the track tour and the logo
        /// frames.
        /// </summary>
        public static bool powerupsActive()
        {
            return playingIntro && animationLoopCounter>frameTracksBegin;
        }
    }
}
