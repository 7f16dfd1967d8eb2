/*
 * Shows a per-player controller-disconnect message as on-screen text: other code sets the static
 * playerIndex, and Draw, in the 2D pass only, prints that player's string.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix2
{
    public class ControllerDisconnect : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// -1 means no message; any other value indexes the text array given to the constructor, so
        /// it must be in range.
        /// </summary>
        public static int playerIndex = -1;

        static String[] text;
        static byte textSize;
        static int textX;
        static int textY;
        static Color textColour;

        public ControllerDisconnect(Game game, String[] text, byte textSize, int textX, int textY, Color textColour) : base(game)
        {
            // Settings are static, so the most recently constructed instance decides what every
            // instance draws.
            ControllerDisconnect.text = text;
            ControllerDisconnect.textSize = textSize;
            ControllerDisconnect.textX = textX;
            ControllerDisconnect.textY = textY;
            ControllerDisconnect.textColour = textColour;
            DrawOrder = 1000;
        }

        public override void Draw(GameTime gameTime)
        {
            if (Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            if (playerIndex != -1)
            {
                Text.drawText(text[playerIndex], textSize, textX, textY, textColour);
                // Cleared after drawing, so the message shows only while playerIndex is set again
                // before each 2D pass.
                playerIndex = -1;
            }
            base.Draw(gameTime);
        }
    }
}
