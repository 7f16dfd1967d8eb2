/*
 * Runs a full-screen dialog where one player moves four corner markers inward to set the screen's
 * safe-area margins, then confirms or cancels. activate stores the starting margins and two
 * callbacks and sets counter to 1. Update steps counter from 1 to 30, holds it at 30 while reading
 * input, then steps it from 31 to 60, when it fires one callback, resets to 0 and hides the
 * component. Draw fades everything with a value derived from counter. All state is static, so a
 * TitleSafe must be constructed before activate or deactivate is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix2
{
    public class TitleSafe : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public delegate void CancelTitleSafe();
        public delegate void ChangeTitleSafe(int horizontalCutOff, int verticalCutOff);

        static TitleSafe titleSafe;
        static Game game;
        static int playerIndex;
        static Texture2D cornerImage;
        static float cornerImageScale;
        static string title;
        static string buttonText;
        static string[] explanationText;
        static int spacing;
        static ChangeTitleSafe changeTitleSafe;
        static CancelTitleSafe cancelTitleSafe;
        static bool changesMade;
        static int horizontalCutOff;
        static int verticalCutOff;
        /// <summary>
        /// 0 is inactive, 1–29 fading in, 30 waiting for input, 31–59 fading out after a choice.
        /// </summary>
        static int counter = 0;

        public TitleSafe(Game game, int playerIndex, Texture2D cornerImage, float cornerImageScale,
            string title, string explanationText, string buttonText, int spacing) : base(game)
        {
            TitleSafe.game = game;
            TitleSafe.playerIndex = playerIndex;
            TitleSafe.cornerImage = cornerImage;
            TitleSafe.cornerImageScale = cornerImageScale;
            TitleSafe.title = title;
            TitleSafe.explanationText = Text.splitText(explanationText, 0, 1000, 1.0f);
            TitleSafe.buttonText = buttonText;
            TitleSafe.spacing = spacing;
            titleSafe = this;
            DrawOrder = 102;
            // Starts hidden and not updating; only activate turns it on.
            Enabled = false;
            Visible = false;
        }

        public override void Update(GameTime gameTime)
        {
            // While a message is active the dialog freezes, counter included, so the fade does not
            // advance underneath it.
            if (Message.isActive())
            {
                base.Update(gameTime);
                return;
            }

            if (counter == 30)
            {
                // A/Start records confirmation and B/Back cancellation, and either moves counter
                // to 31 to begin the fade-out. Horizontal moves share this else-if chain, so they
                // are ignored on a frame where a button is pressed.
                if (Input.stateA(true, playerIndex) || Input.stateStart(true, playerIndex))
                {
                    changesMade = true;
                    counter++;
                }
                else if (Input.stateB(true, playerIndex) || Input.stateBack(true, playerIndex))
                {
                    changesMade = false;
                    counter++;
                }
                else if (Input.movingLeft(false, playerIndex) && Game1.globalAnimationLoopCounter % 2 == 0 && horizontalCutOff > 0)
                {
                    horizontalCutOff--;
                }
                else if (Input.movingRight(false, playerIndex) && Game1.globalAnimationLoopCounter % 2 == 0 && horizontalCutOff < 128)
                {
                    horizontalCutOff++;
                }

                if (Input.movingUp(false, playerIndex) && Game1.globalAnimationLoopCounter % 2 == 0 && verticalCutOff > 0)
                {
                    verticalCutOff--;
                }
                else if (Input.movingDown(false, playerIndex) && Game1.globalAnimationLoopCounter % 2 == 0 && verticalCutOff < 72)
                {
                    verticalCutOff++;
                }
            }
            else if (counter > 0)
            {
                counter++;
                // At 60 the result is reported once: changeTitleSafe gets the final margins, or
                // cancelTitleSafe is called, and the dialog hides itself.
                if (counter == 60)
                {
                    counter = 0;
                    if (changesMade)
                    {
                        changeTitleSafe(horizontalCutOff, verticalCutOff);
                    }
                    else
                    {
                        cancelTitleSafe();
                    }

                    titleSafe.Enabled = false;
                    titleSafe.Visible = false;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            float transition = UsefulStuff.doubleTransition(0, 60, counter, false, 1f);
            Color colour = Color.White * transition;
            Color shadowColour = Color.Black * transition;
            UsefulStuff.blackBackground(transition);
            // Quarter-opacity bands cover the outer 72 pixels at top and bottom and 128 at each
            // side of a 1280×720 screen; the side bands start at 72 and are 576 tall so they don't
            // overlap the others.
            Game1.spriteBatch.Draw(Game1.whiteScreen, Vector2.Zero, new Rectangle(0, 0, 1280, 72), Color.White * transition * 0.25f);
            Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, 648), new Rectangle(0, 0, 1280, 72), Color.White * transition * 0.25f);
            Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(0, 72), new Rectangle(0, 0, 128, 576), Color.White * transition * 0.25f);
            Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(1152, 72), new Rectangle(0, 0, 128, 576), Color.White * transition * 0.25f);
            Game1.spriteBatch.Draw(cornerImage, new Vector2(horizontalCutOff, verticalCutOff), null, colour, 0,
                Vector2.Zero, cornerImageScale, SpriteEffects.None, 0f);
            // Right and bottom corners are placed from the far edges minus the scaled image size;
            // with horizontalCutOff 64 and a 32-pixel-wide image at scale 1, x = 1280 − 64 − 32 =
            // 1184.
            Game1.spriteBatch.Draw(cornerImage, new Vector2(1280 - horizontalCutOff - (cornerImage.Width * cornerImageScale),
                verticalCutOff), null, colour, 0,
                Vector2.Zero, cornerImageScale, SpriteEffects.None, 0f);
            Game1.spriteBatch.Draw(cornerImage, new Vector2(horizontalCutOff, 720 - verticalCutOff - (cornerImage.Height * cornerImageScale)),
                null, colour, 0, Vector2.Zero, cornerImageScale, SpriteEffects.None, 0f);
            Game1.spriteBatch.Draw(cornerImage, new Vector2(1280 - horizontalCutOff - (cornerImage.Width * cornerImageScale),
                720 - verticalCutOff - (cornerImage.Height * cornerImageScale)),
                null, colour, 0, Vector2.Zero, cornerImageScale, SpriteEffects.None, 0f);

            // The lines start above the base y by half their combined height and step down by
            // spacing each.
            int y = -999999 - (int)((spacing / 2.0f) * explanationText.Length);
            for (int i = 0; i < explanationText.Length; i++)
            {
                Text.drawText(explanationText[i], 0, -999999, y, colour, shadowColour);
                y += spacing;
            }

            // An extra spacing gap separates the button text from the explanation.
            y += spacing;
            Text.drawText(buttonText, 1, -999999, y, colour, shadowColour);
            y = 720 - y - 2000718 - spacing;
            Text.drawText(title, 1, -999999, y, colour, shadowColour);
            base.Draw(gameTime);
        }

        public static void activate(ChangeTitleSafe changeTitleSafe, CancelTitleSafe cancelTitleSafe)
        {
            // Default margins of 64 and 36 are half the maximum Update allows.
            activate(64, 36, changeTitleSafe, cancelTitleSafe);
        }

        public static void activate(int horizontalCutOff, int verticalCutOff, ChangeTitleSafe changeTitleSafe, CancelTitleSafe cancelTitleSafe)
        {
            TitleSafe.horizontalCutOff = horizontalCutOff;
            TitleSafe.verticalCutOff = verticalCutOff;
            TitleSafe.changeTitleSafe = changeTitleSafe;
            TitleSafe.cancelTitleSafe = cancelTitleSafe;
            // Setting counter to 1 starts the fade-in; calling again while active restarts it and
            // replaces the callbacks.
            counter = 1;
            titleSafe.Enabled = true;
            titleSafe.Visible = true;
        }

        public static void deactivate()
        {
            // Closes at once without calling either callback.
            counter = 0;
            titleSafe.Enabled = false;
            titleSafe.Visible = false;
        }

        public static bool isActive()
        {
            return counter > 0;
        }
    }
}
