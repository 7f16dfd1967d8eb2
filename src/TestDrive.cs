/*
 * Runs the in-race test drive tutorial: a shared counter steps through a fixed list of instruction
 * texts, fading each in, holding it and fading it out, while Update watches player 0's input and
 * car to decide when to move on. activate starts the sequence, and Update advances it only while
 * the game is in play and the race is unpaused. It steps over the optional follow-up texts after a
 * press of Y, and ends the race with a sound and screen fade after the last text. Draw shows the
 * current text in a translucent box, picking a variant text when player 0's profile uses buttons
 * to accelerate or brake.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// All tutorial state lives in static fields, shared by every instance, so activate can start
    /// it without a reference to the component.
    /// </summary>
    public class TestDrive : DrawableGameComponent
    {
        /// <summary>
        /// Wrap width handed to Text.splitText for every text.
        /// </summary>
        const int splitTextWidth = 450;

        /// <summary>
        /// The box is drawn 240 left of this and is 480 wide, so it spans x 128 to 608, centred on
        /// 368.
        /// </summary>
        const int testDriveTextLeft = 368;
        const int testDriveTextTop = 72;

        /// <summary>
        /// Indexed by instruction number, testDriveCounter / 60. The variant arrays and
        /// mandatoryInstructions below must hold the same twenty entries, since the constructor and
        /// Update read them with the same index.
        /// </summary>
        static readonly string[] testDriveInstructions = {
    @"Welcome to the Avatar Grand Prix 2 test drive! This short tutorial will teach you how to drive an Avatar Grand Prix 2 car and how to use powerups. Press {y} to move onto the next instruction.",

    @"To quit the test drive and return to the main menu at any time, press {start} start and select 'Return to Main Menu' from the menu that will be shown. This also works during a normal race. Press {y} to continue.",

    @"To accelerate, hold down the right trigger {rt} ...",
    @"Looks like you've got the hang of accelerating - press {y} to continue.",

    @"To turn the car left and right you can use the left stick {ls}, the DPad {dpad} or the right stick {rs}.",
    @"Turning the car is easy enough - press {y} to move on.",

    @"To brake, release the accelerator and hold the left trigger {lt}. You can also use the brake to reverse once you've completely stopped.",
    @"Good work, let's move on. Press {y}.",

    @"To drift, hold the accelerator, get up some speed, steer the way you want to drift and then hold the brake as well. If you drift for long enough, you'll get a speed boost.",
    @"Well done. Press {y} to move on to using powerups.",

    @"There are 10 types of powerups in the game. One of them is the rocket, so press {y} and we'll give you a rocket to fire...",
    @"Rockets can be fired at other cars by pressing {a}. There aren't any other cars at the moment so the rocket will just explode when it hits a wall. Try it now!",
    @"Well done! You've used your first powerup. Press {y}.",
    @"We'll leave you to work out for yourself what the other powerups are! Press {y}.",

    @"To look behind you in a race, press and hold the {b} button. Give it a try.",
    @"Looking behind you is great for determining how far away your rivals are! To move on, press {y}.",

    @"Finally, to change camera angles, press the left shoulder {lb} button. There are three camera angles to choose from.",
    @"Great stuff. Your chosen camera angle will be saved between races. Press {y}.",

        @"That's just about it! One more tip: when you start a race for real, hold down the accelerator when you see the countdown reach '1' to get a turbo start. Press {y}",
        @"Have a drive around for a while, and when you've had enough press {y} to return to the main menu.",
};

        /// <summary>
        /// Replacement texts for profiles that accelerate with a button; an empty string means the
        /// default text is used at that index. Index 2 names A for accelerating and index 11 moves
        /// firing to the right trigger.
        /// </summary>
        static readonly string[] testDriveInstructionsAccelerateWithButtons = { "", "", @"To accelerate, hold down the {a} button...", "", "", "", "", "", "", "",
 "", @"Rockets can be fired at other cars by pressing the right trigger {rt}. There aren't any other cars at the moment so the rocket will just explode when it hits a wall. Try it now!", "", "",  "", "", "", "", "", "",};

        /// <summary>
        /// Replacement texts for profiles that brake with a button: index 6 brakes with B and index
        /// 14 moves looking back to the left trigger.
        /// </summary>
        static readonly string[] testDriveInstructionsBrakeWithButtons = { "", "", "", "", "", "",
@"To brake, release the accelerator and hold {b}. You can also use the brake to reverse once you've completely stopped.", "", "", "", "", "", "", "",
@"To look behind you in a race, press and hold the left trigger {lt}. Give it a try.", "", "", "", "", "", };

        /// <summary>
        /// False marks the short follow-up texts shown after a task is done. These are stepped over
        /// when the player arrived with Y, and appear only when Update moves on by itself after
        /// detecting the task.
        /// </summary>
        static readonly bool[] mandatoryInstructions = { true,  true, true, false,  true, false,
 true, false,  true, false,  true, true, false,  true, true, false,  true, false,  true, true };

        /// <summary>
        /// Packs the step as instruction * 60 + phase: phases 0 to 30 fade in, the counter holds at
        /// 30, and 31 to 59 fade out into the next instruction; -1 means inactive. For example, 250
        /// is instruction 4 at phase 10.
        /// </summary>
        static int testDriveCounter = -1;
        /// <summary>
        /// Counts updates held at phase 30; adding 1000000000 marks the current task as done, which
        /// also stops the task check from firing again.
        /// </summary>
        static int currentInstructionCounter = 0;

        static string[][] testDriveInstructionsSplit;
        static string[][] testDriveInstructionsSplitAccelerateWithButtons;
        static string[][] testDriveInstructionsSplitBrakeWithButtons;

        /// <summary>
        /// True when the last move came from Y, which lets Update skip optional follow-ups; cleared
        /// when the tutorial advances on its own.
        /// </summary>
        static bool lastSkipViaYButton = true;

        public TestDrive(Game game) : base(game)
        {
            DrawOrder = 2;

            testDriveInstructionsSplit = new string[testDriveInstructions.Length][];
            testDriveInstructionsSplitAccelerateWithButtons = new string[testDriveInstructions.Length][];
            testDriveInstructionsSplitBrakeWithButtons = new string[testDriveInstructions.Length][];
            // Every text and both variants are wrapped once here, so Draw only looks up ready-made
            // lines.
            for (int i = 0; i < testDriveInstructions.Length; ++i)
            {
                testDriveInstructionsSplit[i] = Text.splitText(testDriveInstructions[i], 0, splitTextWidth, 1);
                testDriveInstructionsSplitAccelerateWithButtons[i] = Text.splitText(testDriveInstructionsAccelerateWithButtons[i], 0, splitTextWidth, 1);
                testDriveInstructionsSplitBrakeWithButtons[i] = Text.splitText(testDriveInstructionsBrakeWithButtons[i], 0, splitTextWidth, 1);
            }

            Game1.loadProgress = 0.8958f;
        }

        public override void Update (GameTime gameTime)
        {
            if (testDriveCounter == -1)
            {
                base.Update(gameTime);
                return;
            }

            // Leaving the in-game state cancels the tutorial, so it does not carry on into a later
            // race.
            if (Game1.gameState != Game1.GameState.InGame)
            {
                testDriveCounter = -1;
                base.Update(gameTime);
                return;
            }

            // only gets called when Race.paused is -1
            if (Race.paused != -1)
            {
                base.Update(gameTime);
                return;
            }

            // Steps one phase per update except at phase 30, where the text holds and
            // currentInstructionCounter counts instead.
            if (testDriveCounter % 60 != 30)
                ++testDriveCounter;
            else
                ++currentInstructionCounter;

            // Y counts from phase 6 to 30. The counter jumps to 61 minus the phase within the same
            // instruction, so the fade-out starts as far from its end as the fade-in had come: 200
            // (instruction 3, phase 20) becomes 221 and reaches 240, instruction 4, after 19 more
            // updates.
            if (testDriveCounter % 60 > 5 && testDriveCounter % 60 <= 30 && Input.stateY(true, 0))
            {
                Audio.playSoundEffect(TitleScreen.menuOptionSelectSoundEffect);
                testDriveCounter = (61 - testDriveCounter % 60) + (testDriveCounter / 60) * 60;
                currentInstructionCounter = 0;
                lastSkipViaYButton = true;
                // Instruction 10 promises a rocket on Y, so car 0 gets one here.
                if (testDriveCounter / 60 == 10)
                {
                    Powerups.assignPowerup(0, (int)Powerups.PowerupType.Rocket);
                }
            }

            // Over the last 30 steps, 1170 to 1200 with twenty texts, the sound fades out,
            // matching the screen fade in Draw.
            if (testDriveCounter > testDriveInstructions.Length * 60 - 30)
            {
                UsefulStuff.fadeMasterSoundEffectVolume(testDriveInstructions.Length * 60 - 30, testDriveInstructions.Length * 60, testDriveCounter, true);
            }

            if (testDriveCounter == testDriveInstructions.Length * 60)
            {
                testDriveCounter = -1;
                Race.finishRace();
                base.Update(gameTime);
                return;
            }

            // At phase 0 of an instruction reached through Y, optional follow-ups are stepped over
            // one whole instruction of 60 at a time.
            while (lastSkipViaYButton && testDriveCounter % 60 == 0 && !mandatoryInstructions[testDriveCounter / 60])
                testDriveCounter += 60;

            int index = testDriveCounter / 60;

            // Both settings come from the profile signed in on player 0's controller and are false
            // when nobody is signed in there.
            bool accelerateWithButtons = Input.playerSignedIn(0) &&
                    Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.AccelerateWithButtons;
            bool brakeWithButtons = Input.playerSignedIn(0) &&
                    Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.BrakeWithButtons;

            // The task check runs only until it has passed once for this instruction.
            if (currentInstructionCounter < 1000000000)
            {

                // Each practice instruction has its own test: pedal, steering, brake, drifting,
                // firing (car 0's powerup reads 0), looking back and changing camera. Index 14
                // swaps its buttons because with button braking B brakes and the left trigger
                // looks back.
                if (((index == 2 && ((accelerateWithButtons && Input.stateA(false, 0)) || (!accelerateWithButtons && Input.stateRightTrigger(false, 0)))) ||
                (index == 4 && (Input.movingLeft(false, 0) || Input.movingRight(false, 0) || Input.stateRightThumbstickLeft(false, 0) || Input.stateRightThumbstickRight(false, 0))) ||
                (index == 6 && ((brakeWithButtons && Input.stateB(false, 0))        || (!brakeWithButtons && Input.stateLeftTrigger(false, 0)))) ||
                (index == 8 &&  Race.cars[0].currentDrift != 0) ||
                (index == 11 && Race.cars[0].powerup == 0) ||
                (index == 14 && ((brakeWithButtons && Input.stateLeftTrigger(false, 0)) || (!brakeWithButtons && Input.stateB(false, 0)))) ||
                (index == 16 && Input.stateLeftShoulder(false, 0))))
                {
                    // Marks the task done. The cap keeps the value from 1000000000 to 1000000240,
                    // so the move-on below waits 61 to 301 more held updates; passing at 100 gives
                    // 1000000100, which needs 201 more.
                    currentInstructionCounter = Math.Min(currentInstructionCounter + 1000000000, 1000000240);
                }
            }

            // With the task done and the next text optional, the counter leaves phase 30 and fades
            // on to it. Clearing lastSkipViaYButton keeps the loop above from skipping that text,
            // and since currentInstructionCounter stays above 1000000000 the follow-up has no task
            // check and waits for Y.
            if (index + 1 < mandatoryInstructions.Length && !mandatoryInstructions[index + 1] && currentInstructionCounter > 1000000300)
            {
                ++testDriveCounter;
                lastSkipViaYButton = false;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws only in the 2D pass while the tutorial runs and the race is unpaused.
            if (testDriveCounter == -1 || Race.paused != -1 || Game1.drawPass != Game1.DrawPasses._2DPass)
            {
                base.Draw(gameTime);
                return;
            }

            // Box and text opacity follow the phase within the current instruction's 60-step
            // window.
            float aVal = UsefulStuff.doubleTransition(0, 60, testDriveCounter % 60, false, 1);

            int currentHeight = testDriveTextTop;
            int index = testDriveCounter / 60;
            int lines;
            bool accelerateWithButtons = Input.playerSignedIn(0) &&
                    Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.AccelerateWithButtons;
            bool brakeWithButtons = Input.playerSignedIn(0) &&
                    Gamer.SignedInGamers[Input.intToPlayerIndex(Input.playerControllers[0])].GameDefaults.BrakeWithButtons;

            // A variant is used when its text at this index is not empty, the accelerate variant
            // ahead of the brake one; the loop below repeats the same choice for each line.
            if (accelerateWithButtons && testDriveInstructionsAccelerateWithButtons[index] != "")
                lines = testDriveInstructionsSplitAccelerateWithButtons[index].Length;
            else if (brakeWithButtons && testDriveInstructionsBrakeWithButtons[index] != "")
                lines = testDriveInstructionsSplitBrakeWithButtons[index].Length;
            else
                lines = testDriveInstructionsSplit[index].Length;

            // Half-transparent black box with 24 pixels per line plus 18 of margin, so three lines
            // give a height of 90.
            Game1.spriteBatch.Draw(Game1.whiteScreen, new Vector2(testDriveTextLeft - 240, currentHeight), new Rectangle(0, 0, 480, lines * 24 + 18),
                Color.Black * aVal * 0.5f);
            for (int i = 0; i < lines; ++i)
            {
                if (accelerateWithButtons && testDriveInstructionsAccelerateWithButtons[index] != "")
                {
                    Text.drawText(testDriveInstructionsSplitAccelerateWithButtons[index][i], 0, -1000271, currentHeight, Color.White * aVal, Color.Black * aVal, 1f, 0.7f, SpriteEffects.None);
                }
                else if (brakeWithButtons && testDriveInstructionsBrakeWithButtons[index] != "")
                {
                    Text.drawText(testDriveInstructionsSplitBrakeWithButtons[index][i], 0, -1000271, currentHeight, Color.White * aVal, Color.Black * aVal, 1f, 0.7f, SpriteEffects.None);
                }
                else
                {
                    Text.drawText(testDriveInstructionsSplit[index][i], 0, -1000271, currentHeight, Color.White * aVal, Color.Black * aVal, 1f, 0.7f, SpriteEffects.None);
                }
                // Same 24-pixel line step the box height was sized with.
                currentHeight += 24;
            }

            // Fades the screen over the same last 30 steps as the sound fade in Update.
            UsefulStuff.fadeScreen(testDriveInstructions.Length * 60 - 30, testDriveInstructions.Length * 60, testDriveCounter, true);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Starts at instruction 0, phase 0; Update then advances only while the game is in the
        /// in-game state.
        /// </summary>
        public static void activate()
        {
            testDriveCounter = 0;
            currentInstructionCounter = 0;
        }
    }
}
