/*
 * Two static helpers sit on top of XNA. Audio plays songs and sound effects and applies music and
 * effect volumes, forcing 0 while the matching mute flag is set. Text draws shadowed strings in
 * one of the loaded fonts. It swaps brace-enclosed controller codes such as {a} for runs of spaces
 * and draws the matching 80x80 button icon over each gap. Text.load must run before any drawing,
 * because it fills fonts and the per-font spacing arrays that every draw call indexes by size.
 * Coordinates at or below -500000 mean an offset from the centre of a 1280x720 screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// All members are static and keep shared state. The current* fields hold the last requested
    /// volume, while MediaPlayer.Volume and SoundEffect.MasterVolume receive 0 instead whenever the
    /// matching muted flag is true.
    /// </summary>
    sealed class Audio
    {
        // Options
        public static float masterMediaPlayerVolume = 0.5f;
        /// <summary>
        /// The reset methods restore both master values, each of which defaults to 0.5.
        /// </summary>
        public static float masterSoundEffectVolume = 0.5f;
        /// <summary>
        /// Static field initializers run in textual order, so the two master fields already hold
        /// 0.5 when these copies are taken.
        /// </summary>
        private static float currentMediaPlayerVolume = masterMediaPlayerVolume;
        private static float currentSoundEffectVolume = masterSoundEffectVolume;
        /// <summary>
        /// These flags are only read here. When one is true the applied volume becomes 0, but the
        /// requested value is still stored.
        /// </summary>
        private static bool mediaPlayerMuted = false, soundEffectsMuted = false;

        /// <summary>
        /// This runs once before Audio is first used, so the engine starts at the master volumes
        /// rather than its own defaults.
        /// </summary>
        static Audio()
        {
            // This applies both master volumes through the reset path, so the mute flags are
            // respected.
            resetVolumes();
        }

        public static void playSong(Song s, bool repeat)
        {
            // Repeat is set before Play, so the song that starts already has the new looping mode.
            MediaPlayer.IsRepeating = repeat;
            MediaPlayer.Play(s);
        }

        public static void playSoundEffect(SoundEffect s)
        {
            // Plays at full volume with unchanged pitch.
            playSoundEffect(s, 1.0f, 0.0f);
        }

        public static void playSoundEffect(SoundEffect s, float volume)
        {
            playSoundEffect(s, volume, 0.0f);
        }

        public static void playSoundEffect(SoundEffect s, float volume, float pitch)
        {
            // A volume of 0 or below plays nothing. A volume above 1 is clamped to 1, pitch is
            // clamped to the -1..1 range SoundEffect.Play accepts, and pan is fixed at 0 (centre).
            if (volume > 0.0f)
            {
                s.Play(MathHelper.Clamp(volume, 0.0f, 1.0f), MathHelper.Clamp(pitch, -1.0f, 1.0f), 0.0f);
            }
        }

        public static SoundEffectInstance getSoundEffectInstance(SoundEffect s)
        {
            // Each call returns a new instance that the caller holds, so it can be stopped, paused
            // or looped apart from other plays of the same effect.
            return s.CreateInstance();
        }

        public static void playSoundEffectInstance(SoundEffectInstance s)
        {
            s.Play();
        }

        /// <summary>
        /// Unlike playSoundEffect, this assigns volume without clamping and still plays when volume
        /// is 0.
        /// </summary>
        public static void playSoundEffectInstance(SoundEffectInstance s, float volume)
        {
            s.Volume=volume;
            s.Play();
        }

        public static void setMediaPlayerVolume(float volume)
        {
            // The requested value is stored even while muted, so the stored and applied volumes
            // can differ.
            currentMediaPlayerVolume = volume;
            MediaPlayer.Volume = mediaPlayerMuted ? 0.0f : volume;
        }

        public static void setSoundEffectVolume(float volume)
        {
            currentSoundEffectVolume = volume;
            // SoundEffect.MasterVolume is global, so this scales every effect already playing or
            // played later.
            SoundEffect.MasterVolume = soundEffectsMuted ? 0.0f : volume;
        }

        public static void resetMediaPlayerVolume()
        {
            // MediaPlayer is given 0 while muted, but the current value still resets to the
            // master.
            MediaPlayer.Volume = mediaPlayerMuted ? 0.0f : masterMediaPlayerVolume;
            currentMediaPlayerVolume = masterMediaPlayerVolume;
        }

        public static void resetSoundEffectVolume()
        {
            SoundEffect.MasterVolume = soundEffectsMuted ? 0.0f : masterSoundEffectVolume;
            currentSoundEffectVolume = masterSoundEffectVolume;
        }
        
        /// <summary>
        /// Each half touches only its own engine setting, so the call order does not matter.
        /// </summary>
        public static void resetVolumes()
        {
            resetMediaPlayerVolume();
            resetSoundEffectVolume();
        }
    }

    /// <summary>
    /// Drawing goes through Game1.spriteBatch, so calls must fall between that batch's Begin and
    /// End.
    /// </summary>
    sealed class Text
    {
        // Fonts: small, medium, large
        public static SpriteFont[] fonts;

        // Cache
        static List<string> stringCache = new List<string>();
        /// <summary>
        /// The five cache lists are parallel: index i in each describes the same entry. Entries are
        /// only appended and are never removed. The same source text can have several entries, one
        /// for each size and icon scale it was drawn with.
        /// </summary>
        static List<string> spacedStringCache = new List<string>();
        /// <summary>
        /// For each entry, the codes found in order, with their measured positions.
        /// </summary>
        static List<List<Button>> buttonCache = new List<List<Button>>();
        static List<byte> sizeCache = new List<byte>();
        static List<float> buttonIconScaleCache = new List<float>();

        // Presets
        private readonly static Vector2[] shadowOffset = new Vector2[] { new Vector2(2.0f, 2.0f), new Vector2(-2.0f, 2.0f), new Vector2(2.0f, -2.0f), new Vector2(-2.0f, -2.0f) };
        /// <summary>
        /// The origin is the middle of an 80x80 icon, so icons are placed by their centre.
        /// </summary>
        private readonly static Vector2 buttonCentre = new Vector2(40.0f, 40.0f);

        /// <summary>
        /// These arrays are filled by load and indexed by font size, like fonts.
        /// </summary>
        private static float[] spaceWidth;
        private static float[] heightScale;
        /// <summary>
        /// For each font, a run of spaces whose total width first reaches the capped line height,
        /// which is the gap left for one icon.
        /// </summary>
        public static string[] controllerButtonSpaces;
        /// <summary>
        /// For each font, how much wider that run of spaces is than the icon.
        /// </summary>
        private static float[] buttonXOffset;

        // Load Fonts
        public static void load()
        {
            // this is done so we can keep expanding the number of fonts w/o having to alter code
            fonts = new SpriteFont[]
            {
                Program.game.Content.Load<SpriteFont>(@"fonts\small"),
                Program.game.Content.Load<SpriteFont>(@"fonts\medium"),
                Program.game.Content.Load<SpriteFont>(@"fonts\large")
            };

            // work out button spacing
            spaceWidth = new float[fonts.Length];
            // Every array is sized by fonts.Length, so any size argument passed to the draw
            // methods must be below it.
            heightScale = new float[fonts.Length];
            controllerButtonSpaces = new string[fonts.Length];
            buttonXOffset = new float[fonts.Length];

            for (int i = 0; i < fonts.Length; i++)
            {
                // space width
                spaceWidth[i] = fonts[i].MeasureString(" ").X;
                // set a maximum size for the buttons
                float height = Math.Min(fonts[i].MeasureString("1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890 ").Y, 80.0f);
                // The height is capped at 80, the icon's pixel size, so heightScale never exceeds
                // 1. For example, a line height of 40 gives 0.5, and icons are drawn at half size.
                heightScale[i] = height / 80.0f;
                // calculate number of button spaces that need to be printed
                float buttonWidth = 0.0f;
                controllerButtonSpaces[i] = "";
                // Spaces are added until their width reaches the height. For example, a space
                // width of 9 and a height of 40 stop at 5 spaces (45 px), leaving a buttonXOffset
                // of 5.
                while (buttonWidth < height)
                {
                    buttonWidth += spaceWidth[i];
                    controllerButtonSpaces[i] += " ";
                }
                // can sometimes print too many spaces so need to work out how many we really want
                buttonXOffset[i] = buttonWidth - height;
            }
        }

        // Draw Text
        struct Button
        {
            /// <summary>
            /// The unscaled width of the text that comes before the code, measured from the
            /// string's start after any earlier codes were turned into spaces.
            /// </summary>
            public float XFromEdge;
            /// <summary>
            /// The text between the braces, such as "a" or "g1", with no braces.
            /// </summary>
            public string buttonCode;
            public Button(float XFromEdge, string buttonCode)
            {
                this.XFromEdge = XFromEdge;
                this.buttonCode = buttonCode;
            }
        }

        // Draw text relative to centre (default)
        public static void drawText(string text, byte size, int X, int Y)
        {
            // The defaults are white text, a black shadow, scale 1, icon scale 1 and no flip.
            drawText(text, size, X, Y, Color.White, Color.Black, 1.0f, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom colour
        public static void drawText(string text, byte size, int X, int Y, Color colour)
        {
            drawText(text, size, X, Y, colour, Color.Black, 1.0f, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom shadow colour
        public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour)
        {
            drawText(text, size, X, Y, colour, shadowColour, 1.0f, 1.0f, 0);
        }
        
        // Draw text relative to centre (default) with scaling
        public static void drawText(string text, byte size, int X, int Y, float scale)
        {
            drawText(text, size, X, Y, Color.White, Color.Black, scale, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom colour
        public static void drawText(string text, byte size, int X, int Y, Color colour, float scale)
        {
            drawText(text, size, X, Y, colour, Color.Black, scale, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom shadow colour, button code scale, flip
        public static void drawText(string text, byte size, int X, int Y, Color colour, Color shadowColour, float scale, float buttonIconScale = 1, SpriteEffects spriteEffects = SpriteEffects.None)
        {
            // Strings under 3 characters skip parsing, since the shortest code "{a}" has 3. With
            // no "{", cachedTextIndex stays -1 and the text is drawn as given, with no cache
            // entry.
            int buttonStart = text.Length < 3 ? -1 : text.IndexOf("{"); // make sure that the text length is large enough for button codes
            int cachedTextIndex = buttonStart > -1 ? 0 : -1; // don't cache if we don't need to

            // fast loop over known cached strings
            for (; cachedTextIndex > -1; cachedTextIndex++)
            {
                // The search starts at the current index, so an entry for the same text with a
                // different size or icon scale is passed over. The loop's increment then moves
                // past it to look for a later match.
                cachedTextIndex = stringCache.IndexOf(text, cachedTextIndex);
                if (cachedTextIndex == -1)
                {
                    // String is not in cache, cache it...
                    stringCache.Add(text);

                    // Each pass takes the first "{" and the first "}" and replaces the code with
                    // spaces. For example, "Press {a} now" with a 5-space run and icon scale 1
                    // becomes "Press " + 5 spaces + " now", with XFromEdge being the width of
                    // "Press ".
                    List<Button> buttons = new List<Button>();
                    while (buttonStart > -1)
                    {
                        string textBeforeButton = text.Substring(0, buttonStart);
                        // This finds the first "}" in the whole string, so each code's closing
                        // brace must be the first one still left in the text.
                        int buttonEnd = text.IndexOf("}");
                        string textAfterButton = text.Substring(buttonEnd + 1);

                        // store the distance of the button code from the right of the screen
                        buttons.Add(new Button(fonts[size].MeasureString(textBeforeButton).X, text.Substring(buttonStart + 1, buttonEnd - buttonStart - 1)));

                        // insert the spaces into the string
                        text = textBeforeButton + new string(' ', (int)Math.Round(controllerButtonSpaces[size].Length * buttonIconScale)) + textAfterButton;

                        // get next button
                        buttonStart = text.IndexOf("{");
                    }

                    // All four lists, with stringCache above, get one item each, which keeps their
                    // indices aligned.
                    spacedStringCache.Add(text);
                    buttonCache.Add(buttons);
                    sizeCache.Add(size);
                    buttonIconScaleCache.Add(buttonIconScale);
                    // Since every list grew together, the new entry's index is also its index in
                    // stringCache.
                    cachedTextIndex = buttonCache.Count - 1;
                    // A found entry is used only if it has the same size and an icon scale within
                    // 0.001. Otherwise the search goes on from the next index.
                    break;
                }
                else if (sizeCache[cachedTextIndex] == size && Math.Abs(buttonIconScaleCache[cachedTextIndex] - buttonIconScale) < 0.001f)
                {
                    // String is in cache
                    break;
                }
            }
            
            // find difference in actual size and size they gave us
            Vector2 realSize = fonts[size].MeasureString(cachedTextIndex == -1 ? text : spacedStringCache[cachedTextIndex]) * scale;

            // each parameter at or below this level is an offset from the centre
            if (X <= -500000)
            {
                // X = -999999 means centred. For example, a width of 200 gives (1280 - 200) / 2 =
                // 540. X = -999989 gives 550, which is 10 px right of centre.
                X = (int)((1280.0f - realSize.X) / 2.0f) + X + 999999;
            }
            if (Y <= -500000)
            {
                // The same decoding applies vertically, using the 720 screen height.
                Y = (int)((720.0f - realSize.Y) / 2.0f) + Y + 999999;
            }

            // The text is drawn only if some part overlaps the 1280x720 area. The shadow goes
            // first, so the foreground covers it. The shadow offset is picked by the SpriteEffects
            // value (None 0, FlipHorizontally 1, FlipVertically 2) and grows with scale.
            Vector2 position = new Vector2(X, Y);
            
            // draw if we're onscreen
            if (X < 1280 && Y < 720 && X + realSize.X > 0.0f && Y + realSize.Y > 0.0f)
            {
                // background (shadow)
                Game1.spriteBatch.DrawString(fonts[size], cachedTextIndex == -1 ? text : spacedStringCache[cachedTextIndex], position + shadowOffset[(byte)spriteEffects] * scale, shadowColour, 0.0f, Vector2.Zero, scale, spriteEffects, 0.0f);

                // foreground
                Game1.spriteBatch.DrawString(fonts[size], cachedTextIndex == -1 ? text : spacedStringCache[cachedTextIndex], position, colour, 0.0f, Vector2.Zero, scale, spriteEffects, 0.0f);
            }

            // do we have controller button codes to print?
            if (cachedTextIndex != -1)
            {
                // Only centre.Y is used below, so icons are centred vertically on the text line.
                Vector2 centre = position + realSize / 2.0f;
                // Icon size combines the font's height ratio, the text scale and the caller's icon
                // scale.
                float buttonIconScaleCached = heightScale[size] * scale * buttonIconScale;
                
                // make sure the button icons renders properly, i.e. not faded
                colour = Color.White * ((float)colour.A / 255.0f);

                // Before this loop the colour is reset to white with only the caller's alpha kept,
                // so icons keep their own colours but still fade with the text.
                for (int i = 0; i < buttonCache[cachedTextIndex].Count; i++)
                {
                    // Example: X 100, XFromEdge 60, buttonXOffset 5, heightScale 0.5 and scale 1
                    // give 100 + 60 + 45 × 0.5 = 182.5. A 40 px icon centred there covers 162.5 to
                    // 202.5, inside the 45 px gap that starts at 160.
                    Vector2 basePosition = new Vector2(X + (buttonCache[cachedTextIndex][i].XFromEdge + (buttonXOffset[size] + 40.0f) * heightScale[size]) * scale, centre.Y);

                    // draw the button icons
                    if (buttonCache[cachedTextIndex][i].buttonCode == "start")
                    {
                        Game1.spriteBatch.Draw(Input.buttonStartImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "back")
                    {
                        Game1.spriteBatch.Draw(Input.buttonBackImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "a")
                    {
                        Game1.spriteBatch.Draw(Input.buttonAImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "b")
                    {
                        Game1.spriteBatch.Draw(Input.buttonBImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "x")
                    {
                        Game1.spriteBatch.Draw(Input.buttonXImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "y")
                    {
                        Game1.spriteBatch.Draw(Input.buttonYImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "ls")
                    {
                        Game1.spriteBatch.Draw(Input.leftStickImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "rs")
                    {
                        Game1.spriteBatch.Draw(Input.rightStickImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "lt")
                    {
                        Game1.spriteBatch.Draw(Input.leftTriggerImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "rt")
                    {
                        Game1.spriteBatch.Draw(Input.rightTriggerImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "lb")
                    {
                        Game1.spriteBatch.Draw(Input.leftShoulderImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "rb")
                    {
                        Game1.spriteBatch.Draw(Input.rightShoulderImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "g0")
                    {
                        // The guide image is a strip of 80x80 frames. The frame's left edge is
                        // (playerControllers[0] + 1) × 80, so a value of 0 selects the frame
                        // starting at x = 80. g1 to g3 read controller entries 1 to 3 the same
                        // way.
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, basePosition, new Rectangle((Input.playerControllers[0] + 1) * 80, 0, 80, 80), colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "g1")
                    {
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, basePosition, new Rectangle((Input.playerControllers[1] + 1) * 80, 0, 80, 80), colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "g2")
                    {
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, basePosition, new Rectangle((Input.playerControllers[2] + 1) * 80, 0, 80, 80), colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "g3")
                    {
                        Game1.spriteBatch.Draw(Input.buttonGuideImage, basePosition, new Rectangle((Input.playerControllers[3] + 1) * 80, 0, 80, 80), colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                    else if (buttonCache[cachedTextIndex][i].buttonCode == "dpad")
                    {
                        Game1.spriteBatch.Draw(Input.DPadImage, basePosition, null, colour, 0.0f, buttonCentre, buttonIconScaleCached, SpriteEffects.None, 0.0f);
                    }
                }
            }
        }

        // Split a string by space char, parameter is width in pixels
        public static string[] splitText(string text, byte size, int width, float scale)
        {
            // This is greedy word wrapping. A line is sent out as soon as the next word would push
            // it past width, with the font width multiplied by scale.
            List<string> split = new List<string>();
            // Text that already fits is returned as a single line.
            if (fonts[size].MeasureString(text).X * scale > width)
            {
                string currentLine = "";
                while (true)
                {
                    // The chunk includes its trailing space. A result of 0 means no space is left,
                    // so the rest is the last word.
                    int position = text.IndexOf(" ") + 1;
                    if (position == 0)
                    {
                        // If the last word doesn't fit on the current line, it becomes a line of
                        // its own.
                        if (fonts[size].MeasureString(currentLine + text).X * scale > width)
                        {
                            split.Add(currentLine);
                            split.Add(text);
                        }
                        else
                        {
                            split.Add(currentLine + text);
                        }
                        break;
                    }
                    // A chunk that would overflow starts a new line, and the line built so far is
                    // sent out as it is.
                    if (fonts[size].MeasureString(currentLine + text.Substring(0, position)).X * scale > width)
                    {
                        split.Add(currentLine);
                        currentLine = text.Substring(0, position);
                    }
                    else
                    {
                        currentLine += text.Substring(0, position);
                    }
                    // The chunk just placed is dropped from text, so each pass works on the next
                    // word.
                    text = text.Substring(position);
                }
            }
            else
            {
                split.Add(text);
            }
            string[] lines = new string[split.Count];
            for (int i = 0; i < split.Count; i++)
            {
                // Trim removes the trailing spaces carried in with each chunk, so measured line
                // widths leave them out.
                lines[i] = split[i].ToString().Trim(); // items are just strings, and we need items as strings, shouldn't do it this way but it works...
            }
            return lines;
        }

        // Dynamic text (StringBuilder)

        // Draw text relative to centre (default)
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y)
        {
            // The StringBuilder overloads look for no button codes and use no cache. Measuring and
            // drawing read the builder directly, so the same builder can be changed and drawn
            // again each frame.
            drawText(stringBuilder, size, X, Y, Color.White, Color.Black, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom colour
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y, Color colour)
        {
            drawText(stringBuilder, size, X, Y, colour, Color.Black, 1.0f, 0);
        }

        // Draw text relative to centre (default), custom shadow colour
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y, Color colour, Color shadowColour)
        {
            drawText(stringBuilder, size, X, Y, colour, shadowColour, 1.0f, 0);
        }

        // Draw text relative to centre (default) with scaling
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y, float scale)
        {
            drawText(stringBuilder, size, X, Y, Color.White, Color.Black, scale, 0);
        }

        // Draw text relative to centre (default), custom colour
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y, Color colour, float scale)
        {
            drawText(stringBuilder, size, X, Y, colour, Color.Black, scale, 0);
        }

        // Draw text relative to centre (default), custom shadow colour, scale, flip
        public static void drawText(StringBuilder stringBuilder, byte size, int X, int Y, Color colour, Color shadowColour, float scale, SpriteEffects spriteEffects)
        {
            // find difference in actual size and size they gave us
            Vector2 realSize = fonts[size].MeasureString(stringBuilder) * scale;

            // each parameter at or below this level is an offset from the centre
            if (X <= -500000)
            {
                // The centre encoding matches the string overload: an offset plus 999999 from the
                // centred X.
                X = (int)((1280.0f - realSize.X) / 2.0f) + X + 999999;
            }
            if (Y <= -500000)
            {
                // The vertical centre uses the 720 screen height.
                Y = (int)((720.0f - realSize.Y) / 2.0f) + Y + 999999;
            }

            // The same culling test applies, and the shadow offset is picked by flip mode and
            // scaled as in the string overload.
            Vector2 position = new Vector2(X, Y);

            // draw if we're onscreen
            if (X < 1280 && Y < 720 && X + realSize.X > 0.0f && Y + realSize.Y > 0.0f)
            {
                // background (shadow)
                Game1.spriteBatch.DrawString(fonts[size], stringBuilder, position + shadowOffset[(byte)spriteEffects] * scale, shadowColour, 0.0f, Vector2.Zero, scale, spriteEffects, 0.0f);

                // foreground
                Game1.spriteBatch.DrawString(fonts[size], stringBuilder, position, colour, 0.0f, Vector2.Zero, scale, spriteEffects, 0.0f);
            }
        }
    }
}
