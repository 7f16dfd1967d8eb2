using System;
using System.IO;

namespace ContentGenerator
{
    // Writes blank placeholder content under every asset name the game loads:
    // transparent textures (as large as the largest source rectangle the game draws from them), bitmap fonts,
    // silent sound effects and songs, box models and flat-colour effects.
    // Usage: ContentGenerator <output Content folder>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ContentGenerator <output folder>");
                return 1;
            }
            Xnb.OutputFolder = args[0];
            Directory.CreateDirectory(args[0]);

            Textures();
            Fonts();
            Sounds();
            Songs();
            Models();
            Effects.WriteAll();
            return 0;
        }

        static void Textures()
        {
            // Game1; whitescreen is the plain white that the game tints for panels, dimming and fades
            Xnb.Texture(@"images\fixed\whitescreen", 1280, 720, true);
            Xnb.Texture(@"images\fixed\loadprogressborder", 64, 64);
            Xnb.Texture(@"images\fixed\loadprogressbar", 640, 25);
            Xnb.Texture(@"images\particles", 64, 64);

            // Input: button icons drawn whole around (40,40); the guide button has five 80x80 frames (none, pads 1-4)
            Xnb.Texture(@"images\fixed\silhouette", 64, 64);
            Xnb.Texture(@"images\fixed\guide", 400, 80);
            foreach (string button in new[] { "start", "back", "A", "B", "X", "Y", "leftstick", "rightstick", "lefttrigger", "righttrigger", "leftshoulder", "rightshoulder", "dpad" })
                Xnb.Texture(@"images\fixed\" + button, 80, 80);

            // Storage, Message, Network
            Xnb.Texture(@"images\fixed\disk", 64, 64);
            Xnb.Texture(@"images\fixed\messagebox", 40, 380);
            for (int i = 0; i < 8; i++)
                Xnb.Texture(@"images\fixed\smallticker" + i, 64, 64);

            // TitleScreen
            Xnb.Texture(@"images\playerselectionborder1", 64, 64);
            Xnb.Texture(@"images\playerselectionborder2", 64, 64);
            Xnb.Texture(@"images\splitscreens", 40, 224);
            Xnb.Texture(@"images\fixed\ticker", 1536, 192);
            Xnb.Texture(@"images\networkgameselectionbox", 64, 64);
            Xnb.Texture(@"images\trophies", 564, 94);
            Xnb.Texture(@"images\networktrackselectionbox", 64, 64);
            Xnb.Texture(@"images\controls", 64, 64);
            Xnb.Texture(@"images\starslarge", 204, 612);
            Xnb.Texture(@"images\colourbarhost", 64, 64);
            Xnb.Texture(@"images\speaker", 64, 64);
            Xnb.Texture(@"images\screenedgesflag", 64, 64);

            // Car
            Xnb.Texture(@"images\positions", 416, 1624);
            Xnb.Texture(@"images\powerupbox", 64, 64);
            Xnb.Texture(@"images\powerupicons", 1060, 106);
            Xnb.Texture(@"images\question", 1280, 720);
            Xnb.Texture(@"images\wrongway", 64, 64);

            // DrawCars, Powerups
            Xnb.Texture(@"images\stars", 102, 306);
            Xnb.Texture(@"images\cpuchip", 64, 64);
            Xnb.Texture(@"models\cartexture", 2048, 1024);
            Xnb.Texture(@"models\wheeltexture", 64, 64);
            Xnb.Texture(@"models\powerups", 64, 64);

            // Intro: the logo pieces
            Xnb.Texture(@"images\logo\flag", 1024, 547);
            for (int i = 0; i < 6; i++)
            {
                Xnb.Texture(@"images\logo\avatar" + i, 64, 64);
                Xnb.Texture(@"images\logo\avatarwhite" + i, 64, 64);
            }
            for (int i = 0; i < 9; i++)
            {
                Xnb.Texture(@"images\logo\grandprix" + i, 64, 64);
                Xnb.Texture(@"images\logo\grandprixwhite" + i, 64, 64);
            }
            for (int i = 0; i < 4; i++)
                Xnb.Texture(@"images\logo\2" + i, 64, 64);
            Xnb.Texture(@"images\logo\2white", 64, 64);
            Xnb.Texture(@"images\bslogo", 64, 64);

            // Race
            Xnb.Texture(@"images\countdown", 586, 812);
            Xnb.Texture(@"images\colourbar", 64, 64);

            // TrackConstants: twelve 300x300 map sections, three 16x16 map icons, the map's frame
            Xnb.Texture(@"images\maps", 1800, 600);
            Xnb.Texture(@"images\mapicons", 48, 16);
            Xnb.Texture(@"images\mapbox", 170, 170);
        }

        // Text.load: fonts 0, 1 and 2
        static void Fonts()
        {
            Xnb.Font(@"fonts\small", 2);
            Xnb.Font(@"fonts\medium", 3);
            Xnb.Font(@"fonts\large", 4);
        }

        static void Sounds()
        {
            foreach (string name in new[]
            {
                "menumove", "menuselect", "playerready0", "playerready1", "playerready2", "playerready3",                  // TitleScreen
                "engine", "skid", "invisibility", "forcefield",                                                           // Car
                "powerup", "assignpowerup", "explosion", "questionmark", "magnet", "firerocket", "thunder",               // Powerups
                "shieldon", "shieldoff", "dropitem", "rollingbomb", "magnetexplode",
                "enginestart",                                                                                            // Intro
                "lighton", "lightoff",                                                                                    // Race
                @"fixed\showmessagebox", @"fixed\selectmessageoption",                                                    // Message
            })
                Xnb.SoundEffect(@"audio\" + name);
        }

        // A second of silence as Ogg Vorbis beside each song.
        static void Songs()
        {
            byte[] ogg;
            using (Stream s = typeof(Program).Assembly.GetManifestResourceStream("silence.ogg"))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                ogg = m.ToArray();
            }

            foreach (string name in new[]
            {
                "title",                                                                                                  // TitleScreen
                "endracebad", "endracequalifying", "endracegood", "prerace", "lastlap", "loselife",                       // Race
                "race0", "race1", "race2", "race0fast", "race1fast", "race2fast",
                "podium",                                                                                                 // Podium
            })
                Xnb.Song(@"audio\" + name, ogg, 1000);
        }

        static void Models()
        {
            float[] grey = { 0.6f, 0.6f, 0.6f };

            // DrawCars reads vertex and index buffers of Meshes[0].MeshParts[0]; wheels sit at the axles it translates to.
            Xnb.Model(@"models\car", new[] { -0.09f, 0.03f, -0.27f }, new[] { 0.09f, 0.13f, 0.18f }, grey);
            Xnb.Model(@"models\wheel", new[] { -0.02f, -0.05f, -0.05f }, new[] { 0.02f, 0.05f, 0.05f }, grey);
            Xnb.Model(@"models\steeringwheel", new[] { -0.03f, -0.03f, -0.01f }, new[] { 0.03f, 0.03f, 0.01f }, grey);

            // Powerups reads vertex and index buffers of Meshes[0].MeshParts[0] of the box and of the powerups that have a model.
            Xnb.Model(@"models\powerup", new[] { -0.15f, -0.15f, -0.15f }, new[] { 0.15f, 0.15f, 0.15f }, grey);
            foreach (int i in new[] { 1, 2, 3, 5, 6, 9 })
                Xnb.Model(@"models\powerup" + i, new[] { -0.1f, -0.1f, -0.1f }, new[] { 0.1f, 0.1f, 0.1f }, grey);

            // Drawn through GameModel (BasicEffect on every mesh part)
            float[] small = { -0.25f, 0, -0.25f }, smallTop = { 0.25f, 0.5f, 0.25f };
            foreach (string name in new[] { "shadowcar", "ghostcar", "grid", "podium", "podiumsky", "podiumtransparent", "TTTrophy", "GPTrophy0", "GPTrophy1", "GPTrophy2" })
                Xnb.Model(@"models\" + name, small, smallTop, grey);
            for (int track = 0; track < 12; track++)
                foreach (string name in new[] { "track", "trackaftershadows", "sky" })
                    Xnb.Model(@"models\tracks\" + name + track, small, smallTop, grey);
        }
    }
}
