/*
 * Shows one modal message box at a time, held in static fields, with a title, up to three wrapped
 * lines and one or two button options. setMessage fills the fields, sizes the box and sets counter
 * to 1, and Update then counts it up each frame while the box opens and listens for a choice. A
 * choice sets counter to -40, which counts back up to 0 while Draw replays the opening animation
 * in reverse through Math.Abs(counter). The chosen callback runs once counter reaches 0. The
 * constructor loads the static texture and sounds that setMessage and Draw use.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix2
{
    public class Message : DrawableGameComponent
    {
        public delegate void ButtonPress();
        Game game;
        static string title = "", option1Text = "", option2Text = "";
        static string[] message;
        static int controller;
        static float buttonWidth;
        static float boxWidth;
        /// <summary>
        /// Zero means no box is shown. Positive values count frames since the box opened, and
        /// negative values count from -40 up to 0 during the closing animation.
        /// </summary>
        static int counter = 0;
        /// <summary>
        /// 0 while waiting, 1 when the first option was chosen and 2 when the second was chosen; it
        /// picks the callback and the button that grows while the box closes.
        /// </summary>
        static int response = 0;
        static bool fadeOutAfterOption1;
        static bool fadeOutAfterOption2;
        /// <summary>
        /// Set from fadeOutAfterOption1 or fadeOutAfterOption2, depending on which option was
        /// chosen.
        /// </summary>
        public static bool fadeIn = true;

        static Texture2D boxImage;

        static SoundEffect showBox;
        static SoundEffect selectOption;

        static ButtonPress button1Pressed;
        static ButtonPress button2Pressed;

        public Message(Game game)
            : base(game)
        {
            this.game = game;

            boxImage = game.Content.Load<Texture2D>("images\\fixed\\messagebox");

            showBox = game.Content.Load<SoundEffect>("audio\\fixed\\showmessagebox");
            selectOption = game.Content.Load<SoundEffect>("audio\\fixed\\selectmessageoption");

            DrawOrder = 103;
        }

        public override void Update(GameTime gameTime)
        {
            if (Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Update(gameTime);

                return;
            }

            if (counter != 0)
            {
                counter++;

                // Reaching 0 here means the closing animation has just ended, so the chosen
                // option's callback runs exactly once. Input is not read on that frame.
                if (counter == 0)
                {

                    if (response == 1 && button1Pressed != null)
                    {
                        button1Pressed();
                    }
                    else if (response == 2 && button2Pressed != null)
                    {
                        button2Pressed();
                    }

                    base.Update(gameTime);

                    return;
                }
            }
            else
            {
                base.Update(gameTime);

                return;
            }

            // Input is read only while the box is open, not while it closes, so only one choice
            // can be made. Counting still goes on when the window is inactive.
            if (counter > 0 && game.IsActive)
            {
                if (Input.stateA(true, controller))
                {
                    response = 1;
                    counter = -40;
                    fadeIn = fadeOutAfterOption1;

                    Input.setKeyboardAndGamePadStates();

                    Audio.playSoundEffect(selectOption);
                }
                else if (option2Text != "")
                {
                    // A second option exists only when option2Text is non-empty, and it answers to
                    // either Back or B.
                    if (Input.stateBack(true, controller) || Input.stateB(true, controller))
                    {
                        response = 2;
                        counter = -40;
                        fadeIn = fadeOutAfterOption2;

                        Input.setKeyboardAndGamePadStates();

                        Audio.playSoundEffect(selectOption);
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (counter == 0 || Game1.drawPass != Game1.DrawPasses._2DPass || Game1.gameState == Game1.GameState.LoadingContent)
            {
                base.Draw(gameTime);

                return;
            }

            // Every animation is timed from Math.Abs(counter), so the closing run from -40 to 0
            // plays the opening frames backwards.
            UsefulStuff.fadeScreen(0, 20, Math.Abs(counter), true, 0.75f);

            float transition = UsefulStuff.transition(0, 25, Math.Abs(counter), false, false, 1f);
            Color colour = Color.White * transition;

            // The width grows to full size over 12 frames in steps of 10 pixels. For example, with
            // boxWidth 600 and Math.Abs(counter) 6, 600 * 0.5 / 10 gives 30, so the width is 300.
            // The steps match the 10-pixel middle tiles.
            float width = Math.Min(boxWidth, (int)(boxWidth * (Math.Abs(counter) / 12f) / 10) * 10);

            float xPosition = 645 - width / 2;

            Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(xPosition, 179), new Rectangle(0, 0, (int)width - 11, 357), Color.Black * transition);

            // The box is drawn from three regions of its image: a 15-pixel left edge, a 10-pixel
            // middle tile repeated across the width, and a 15-pixel right edge.
            Game1.spriteBatch.Draw(boxImage, new Vector2(xPosition, 168), new Rectangle(0, 0, 15, 380), colour);
            xPosition += 15;

            for (int a = 15; a < width - 30; a += 10)
            {
                Game1.spriteBatch.Draw(boxImage, new Vector2(xPosition, 168), new Rectangle(15, 0, 10, 380), colour);
                xPosition += 10;
            }

            Game1.spriteBatch.Draw(boxImage, new Vector2(xPosition, 168), new Rectangle(25, 0, 15, 380), colour);

            transition = UsefulStuff.transition(4, 24, Math.Abs(counter), false, false, 1f);

            // The title fades in over frames 4 to 24. Each message line then starts 4 frames after
            // the one before it, and the buttons start after the last line.
            int xFade = 8;
            
            Text.drawText(title, 1, -999999, 195, new Color(192, 192, 255) * transition, Color.Black * transition);

            for (int a = 0; a < message.Length; a++)
            {
                transition = UsefulStuff.transition(xFade, xFade + 20, Math.Abs(counter), false, false, 1f);

                // Centres one to three lines around y 324. One line gives 289 + 35 = 324, and
                // three lines give 289, 324 and 359.
                Text.drawText(message[a], 0, -999999, a * 35 + 289 + (int)((3 - message.Length) * 17.5f), Color.White * transition, Color.Black * transition);

                xFade += 4;
            }

            transition = UsefulStuff.transition(xFade, xFade + 20, Math.Abs(counter), false, false, 1f);

            float xPos = 640 - buttonWidth / 2;

            if (controller != -1)
            {
                Game1.spriteBatch.Draw(Input.buttonGuideImage, new Vector2(xPos, 435), new Rectangle((Input.playerControllers[controller] + 1) * 80, 0, 80, 80), Color.White * transition);
            }
            else
            {
                // With no controller there is no guide image, so the buttons move 42 pixels left.
                xPos -= 42;
            }

            // While the box closes, the chosen button grows from scale 1 at counter -40 to 2 at
            // -20, and nearly 3 just before 0.
            Game1.spriteBatch.Draw(Input.buttonAImage, new Vector2(xPos + 130, 475), null, Color.White * transition, 0, new Vector2(40, 40), (response == 1 && counter < 0 ? (counter + 40) / 20f + 1f : 1), SpriteEffects.None, 0);

            xPos += 180;
            Text.drawText(option1Text, 1, (int)xPos, 445, Input.buttonAColour * transition, Color.Black * transition);

            if (option2Text != "")
            {
                xPos += Text.fonts[1].MeasureString(option1Text).X + 100;

                Game1.spriteBatch.Draw(Input.buttonBImage, new Vector2(xPos, 475), null, Color.White * transition, 0, new Vector2(40, 40), (response == 2 && counter < 0 ? (counter + 40) / 20f + 1f : 1), SpriteEffects.None, 0);

                xPos += 50;

                Text.drawText(option2Text, 1, (int)xPos, 445, Input.buttonBColour * transition, Color.Black * transition);
            }

            base.Draw(gameTime);
        }

        public static void setMessage(string title, string message, string option1Text, string option2Text = "", int controller = 0, bool fadeOutAfterOption1 = true, bool fadeOutAfterOption2 = true, ButtonPress button1Pressed = null, ButtonPress button2Pressed = null)
        {
            Message.title = title;
            // Wraps the text at 875 pixels with font 0, and throws if it needs more than three
            // lines, because Draw only lays out three.
            Message.message = Text.splitText(message, 0, 875, 1f);

            if (Message.message.Length > 3)
            {
                throw new Exception("BS: Message box text goes onto more than 3 lines.");
            }

            Message.option1Text = option1Text;
            Message.option2Text = option2Text;
            Message.controller = controller;
            Message.fadeOutAfterOption1 = fadeOutAfterOption1;
            Message.fadeOutAfterOption2 = fadeOutAfterOption2;
            Message.button1Pressed = button1Pressed;
            Message.button2Pressed = button2Pressed;

            counter = 1;
            response = 0;
            // These widths use font 1 and the same gaps that Draw places between buttons and
            // labels, so the box fits both options.
            buttonWidth = Text.fonts[1].MeasureString(option1Text).X + 190;
            
            if (option2Text != "")
            {
                buttonWidth += Text.fonts[1].MeasureString(option2Text).X + 150;
            }

            boxWidth = Math.Max(buttonWidth + 100, Text.fonts[1].MeasureString(title).X + 100);

            for (int a = 0; a < Message.message.Length; a++)
            {
                boxWidth = Math.Max(boxWidth, Text.fonts[0].MeasureString(Message.message[a]).X + 100);
            }

            // Rounds up to a multiple of 10 so that the animated width in Draw lands exactly on
            // the full width. For example, 583.4 becomes 590.4.
            while ((int)boxWidth % 10 != 0)
            {
                boxWidth++;
            }

            Input.setKeyboardAndGamePadStates();

            Audio.playSoundEffect(showBox);
        }

        public static bool isActive()
        {
            // True during both the opening and the closing animations, not only while the box
            // waits for input.
            return counter != 0;
        }

        public static void deactivateMessageImmediately()
        {
            // Hides the box at once. No callback runs and no sound plays.
            counter = 0;
        }
    }
}
