using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix2
{
    /// <summary>
    /// All state is static, so only one menu engine exists at a time, and a second construction
    /// overwrites the first one's layout. Menus are kept as parallel lists. The outer index is the
    /// menu index and the inner index is the item index. Every list must get exactly one entry per
    /// menu and per item, added in the same order.
    /// </summary>
    public class MenuEngine : DrawableGameComponent
    {
        private static Game game;

        private static List<string> menus = new List<string>();
        private static List<float> menuBackgroundAlphaLevels = new List<float>();
        //index is menu index, value is a player
        private static List<int> menuPlayerIndexValues = new List<int>();
        //menu index is same over the lists, item index is same through the ones below
        private static List<List<string>> menuItems = new List<List<string>>();
        //item index internal index is line index
        private static List<List<string[]>> menuItemDescriptions = new List<List<string[]>>();
        public delegate void MenuItemSelected();
        //delegate can be null to ignore
        private static List<List<MenuItemSelected>> menuItemSelectedDelegates = new List<List<MenuItemSelected>>();
        public delegate void SelectableMenuOptionChanged(string newItem);
        private static List<List<SelectableMenuOptionChanged>> selectableMenuOptionChangedDelegates = new List<List<SelectableMenuOptionChanged>>();
        private static List<List<string[]>> selectableMenuOptionOptions = new List<List<string[]>>();
        //name means what it says
        private static List<List<string[]>> selectableMenuOptionOptionsWithLBAndRB = new List<List<string[]>>();
        private static List<List<string>> menuToMoveTo = new List<List<string>>();
        public delegate bool MenuItemEnabled();
        //can be null - defaults to clickable when null
        private static List<List<MenuItemEnabled>> menuItemEnabledDelegates = new List<List<MenuItemEnabled>>();
        //if enabled returns false, this is called instead
        private static List<List<MenuItemSelected>> menuItemSelectedWhenDisabledDelegates = new List<List<MenuItemSelected>>();
        public delegate string DefaultSelectableMenuOption();
        //null will use default value - its value will be compared to the available options 
        private static List<List<DefaultSelectableMenuOption>> menuItemDefaultSelectableMenuOption = new List<List<DefaultSelectableMenuOption>>();
        //calls the defined delegate before moving to the next menu, instead of moving to the new menu and then calling it afterwards 
        private static List<List<bool>> callDelegatesWithoutLeavingMenu = new List<List<bool>>();
        //if this is true, the menu item can't be selected if Guide.IsTrialMode is false
        private static List<List<bool>> menuItemTrialModeOnly = new List<List<bool>>();
        //lets you have a different description for each selectable option
        private static List<List<string[][]>> selectableMenuItemDescriptions = new List<List<string[][]>>();

        //MenuItemSelected delegates may reset the menu themselves; resetCalled is set by resetMenu and checked after the delegate is called
        private static bool resetCalled = false;
        //menu item to draw while the back option is being selected
        private static int oldCurrentMenuItem = -1;

        //description transition counters
        private static int menuDescriptionTransition;
        private static int selectableMenuDescriptionTransition;
        //frames between each menu item moving in
        private static int menuItemFrameChanges;

        //when currentMenu = -1 or menuCounter = int.MinValue the game is out of the menus
        private static int currentMenu;
        private static int currentMenuItem;

        private static readonly string[] emptyStringArray = new string[0];

        //the current value for each selectable menu item
        private static int[] selectableOptionValues = new int[20];
        //description text when selecting a different menu item / selectable option
        private static string[] oldDescriptionText = emptyStringArray;
        //description text of selectable menu item when changing between selectable options
        private static string[] oldSelectableDescriptionText = emptyStringArray;

        //set to int.MinValue when out of menu engine, so it doesn't need initialising
        private static int menuCounter = int.MinValue;
        //used by leaveMenu, sets queuedMenu to the menuTitle and loads it after the counter is done
        private static bool calledFromLeaveMenu = false;

        //backMenuOption does the same as menu item selected
        //can be "" to avoid having a back menu option
        private static List<string> backMenuOptions = new List<string>();
        //when this menu item is chosen, the screen fades out at the end of the transition
        //can be "" to never fade out
        private static List<string> menuFadeOutOption = new List<string>();

        /// <summary>
        /// One width per font size: the controller button spacing plus two spaces. This is how far
        /// the option text sits inside the " {lb} option {rb}" string. The initialiser runs when
        /// the type is first used, so Text.fonts must be loaded by then.
        /// </summary>
        private static readonly int[] leftShoulderButtonWidths = new int[]{ (int)Text.fonts[0].MeasureString(Text.controllerButtonSpaces[0] + "  ").X, (int)Text.fonts[1].MeasureString(Text.controllerButtonSpaces[1] + "  ").X, (int)Text.fonts[2].MeasureString(Text.controllerButtonSpaces[2] + "  ").X };

        //guide button strings to replace
        private static readonly string[] guideButtonText = new string[] { "g0", "g1", "g2", "g3" };

        /// <summary>
        /// Set by leaveMenu. Null means the menus are left when the transition ends instead of
        /// another menu being opened.
        /// </summary>
        private static string queuedMenu;

        /// <summary>
        /// Frames for a description swap. The old text is shown for the first half and the new text
        /// for the second half.
        /// </summary>
        private static int menuDescriptionTransitionFrames;

        //font sizes, -1 to not draw
        private static int menuTitleFontSize;
        private static int menuDescriptionFontSize;
        private static int menuItemFontSize;

        //rest of the variables
        private static int menuTitleLeft;
        private static int menuDescriptionLeft;
        private static int menuItemsLeft;
        private static int menuItemsLeftSpacing;
        private static int menuTitleTop;
        private static int menuDescriptionTop;
        private static int menuItemsTop;
        private static int menuItemsTopSpacing;
        private static int menuDescriptionSpacing;
        private static int menuTransitionFrames;
        private static int menuTitleTransitionLeft;
        private static int menuDescriptionTransitionLeft;
        private static int menuItemTransitionLeft;
        private static int menuTitleTransitionTop;
        private static int menuDescriptionTransitionTop;
        private static int menuItemTransitionTop;
        private static Color menuTitleColour;
        private static Color menuDescriptionColour;
        private static Color menuItemUnselectedColour;
        private static Color menuItemSelectedColour;
        private static Color menuSelectableOptionDescriptionColour;
        private static bool menuDescriptionMultiLineMovesDescriptionUp;
        private static SoundEffect menuOptionChangeSoundEffect;
        private static SoundEffect menuOptionSelectSoundEffect;
        private static string normalOptionText;
        private static string selectableOptionText;
        private static float buttonIconScale;

        //save following text so you don't need to call measureString everywhere
        public static int[] menuItemFollowingTextX = new int[20];
        /// <summary>
        /// Draw fills these each frame, indexed by item index. X ends at the right edge of the item
        /// title, or past the option string for selectable items.
        /// </summary>
        public static int[] menuItemFollowingTextY = new int[20];

        private static bool validatedMenus = false;

        //menu fading in (goes from 30->0)
        private static int menuFade = 0;

        /// <summary>
        /// Copies every layout setting into the static fields. The item font size indexes
        /// Text.fonts and leftShoulderButtonWidths, so it must be 0 to 2. The title and description
        /// font sizes may also be -1 to skip drawing.
        /// </summary>
        public MenuEngine(Game game, int menuTitleFontSize, int menuItemFontSize, int menuTitleLeft,
                          int menuItemsLeft, int menuItemsLeftSpacing, int menuTitleTop, int menuItemsTop,
                          int menuItemsTopSpacing, int menuTransitionFrames, int menuTitleTransitionLeft,
                          int menuTitleTransitionTop, int menuItemTransitionLeft, int menuItemTransitionTop, int menuItemFrameChanges,
                          Color menuTitleColour, Color menuItemUnselectedColour, Color menuItemSelectedColour, int menuDescriptionFontSize,
                          int menuDescriptionLeft,int menuDescriptionTop, int menuDescriptionTransitionLeft ,int menuDescriptionTransitionTop,
                          Color menuDescriptionColour,int menuDescriptionSpacing, bool menuDescriptionMultiLineMovesDescriptionUp, int menuDescriptionTransitionFrames,
                          Color menuSelectableOptionDescriptionColour, SoundEffect menuOptionChangeSoundEffect,SoundEffect menuOptionSelectSoundEffect, 
                          string normalOptionText, string selectableOptionText, float buttonIconScale)
            : base(game)
        {
            MenuEngine.game = game;
            MenuEngine.menuTitleFontSize = menuTitleFontSize;
            MenuEngine.menuItemFontSize = menuItemFontSize;
            MenuEngine.menuTitleLeft = menuTitleLeft;
            MenuEngine.menuItemsLeft = menuItemsLeft;
            MenuEngine.menuItemsLeftSpacing = menuItemsLeftSpacing;
            MenuEngine.menuTitleTop = menuTitleTop;
            MenuEngine.menuItemsTop = menuItemsTop;
            MenuEngine.menuItemsTopSpacing = menuItemsTopSpacing;
            MenuEngine.menuTransitionFrames = menuTransitionFrames;
            MenuEngine.menuTitleTransitionLeft = menuTitleTransitionLeft;
            MenuEngine.menuTitleTransitionTop = menuTitleTransitionTop;
            MenuEngine.menuItemTransitionLeft = menuItemTransitionLeft;
            MenuEngine.menuItemTransitionTop = menuItemTransitionTop;
            MenuEngine.menuItemFrameChanges = menuItemFrameChanges;
            MenuEngine.menuTitleColour = menuTitleColour;
            MenuEngine.menuItemUnselectedColour = menuItemUnselectedColour;
            MenuEngine.menuItemSelectedColour = menuItemSelectedColour;
            MenuEngine.menuDescriptionFontSize = menuDescriptionFontSize;
            MenuEngine.menuDescriptionLeft = menuDescriptionLeft;
            MenuEngine.menuDescriptionTop = menuDescriptionTop;
            MenuEngine.menuDescriptionTransitionLeft = menuDescriptionTransitionLeft;
            MenuEngine.menuDescriptionTransitionTop = menuDescriptionTransitionTop;
            MenuEngine.menuDescriptionColour = menuDescriptionColour;
            MenuEngine.menuDescriptionSpacing = menuDescriptionSpacing;
            MenuEngine.menuDescriptionMultiLineMovesDescriptionUp = menuDescriptionMultiLineMovesDescriptionUp;
            MenuEngine.menuDescriptionTransitionFrames = menuDescriptionTransitionFrames;
            MenuEngine.menuSelectableOptionDescriptionColour = menuSelectableOptionDescriptionColour;
            MenuEngine.menuOptionChangeSoundEffect = menuOptionChangeSoundEffect;
            MenuEngine.menuOptionSelectSoundEffect = menuOptionSelectSoundEffect;
            MenuEngine.normalOptionText = normalOptionText;
            MenuEngine.selectableOptionText = selectableOptionText;
            MenuEngine.buttonIconScale = buttonIconScale;

            // Both description transitions start finished, so the first menu shows its own
            // description instead of the empty old text.
            menuDescriptionTransition = menuDescriptionTransitionFrames;
            selectableMenuDescriptionTransition = menuDescriptionTransitionFrames;

            //draw last so its 2d stuff is drawn last
            DrawOrder = 101;
        }

        //menu to use:
        //add menus (addMenu), then add menu items (addMenuItem) for the menu, then add selectable menu items if wanted
        //addMenuItem and addSelectableMenuItem must be called after the addMenu that created the menu they're added to

        public static void addMenu(string menuTitle, float menuBackgroundAlpha, int playerIndex,
                                   string backMenuOption, string fadeOutOption)
        {
            // Every per-menu list gets its entry here, so they all stay the same length as menus.
            // Titles are found with IndexOf, so a duplicate title always resolves to the first
            // menu with that title. playerIndex indexes guideButtonText, so it must be 0 to 3.
            menus.Add(menuTitle);
            menuBackgroundAlphaLevels.Add(menuBackgroundAlpha);
            menuPlayerIndexValues.Add(playerIndex);
            backMenuOptions.Add(backMenuOption);
            menuFadeOutOption.Add(fadeOutOption);

            // One empty list per per-item table. addMenuItem and addSelectableMenuItem then append
            // to all of them together.
            menuItems.Add(new List<string>());
            menuItemDescriptions.Add(new List<string[]>());
            menuItemSelectedDelegates.Add(new List<MenuItemSelected>());
            selectableMenuOptionChangedDelegates.Add(new List<SelectableMenuOptionChanged>());
            selectableMenuOptionOptions.Add(new List<string[]>());
            selectableMenuOptionOptionsWithLBAndRB.Add(new List<string[]>());
            menuToMoveTo.Add(new List<string>());
            menuItemEnabledDelegates.Add(new List<MenuItemEnabled>());
            menuItemSelectedWhenDisabledDelegates.Add(new List<MenuItemSelected>());
            menuItemDefaultSelectableMenuOption.Add(new List<DefaultSelectableMenuOption>());
            callDelegatesWithoutLeavingMenu.Add(new List<bool>());
            menuItemTrialModeOnly.Add(new List<bool>());
            selectableMenuItemDescriptions.Add(new List<string[][]>());
        }

        //called after its target menu is added (by title entry to addMenu)
        //only use nextMenu = "" (so doesn't move to a new menu) if you intend to replace menu engine's contents by other means when the delegate is called
        public static void addMenuItem(string menu, string menuItemTitle, string menuItemDescription, string nextMenu,
                                       MenuItemSelected menuItemSelectedDelegate = null, MenuItemSelected menuItemSelectedWhenDisabledDelegate = null,
                                       MenuItemEnabled menuItemEnabledDelegate = null, bool callDelegateWithoutLeavingMenu = false, bool trialModeOnly = false)
        {
            // Appends one entry to every per-item list. A new per-item list has to be appended
            // here and in addSelectableMenuItem, or the item indexes drift apart.
            int menuIndex = menus.IndexOf(menu);

            //error checking - make sure a valid menu is selected
            if (menuIndex == -1) { throw new Exception("BS: Trying to add an item to a menu that doesn't exist."); }

            menuItems[menuIndex].Add(menuItemTitle);
            menuItemDescriptions[menuIndex].Add(menuDescriptionFontSize == -1 ? new string[0] : Text.splitText(menuItemDescription, (byte)menuDescriptionFontSize, 1024, 1 /*same as default so text doesn't change*/));
            menuItemSelectedDelegates[menuIndex].Add(menuItemSelectedDelegate);
            // A null change delegate is what marks this as a normal item rather than a selectable
            // one, in both Update and Draw.
            selectableMenuOptionChangedDelegates[menuIndex].Add(null);
            selectableMenuOptionOptions[menuIndex].Add(null);
            selectableMenuOptionOptionsWithLBAndRB[menuIndex].Add(null);
            menuItemEnabledDelegates[menuIndex].Add(menuItemEnabledDelegate);
            menuItemSelectedWhenDisabledDelegates[menuIndex].Add(menuItemSelectedWhenDisabledDelegate);
            menuToMoveTo[menuIndex].Add(nextMenu);
            menuItemDefaultSelectableMenuOption[menuIndex].Add(null); //not a selectable menu item
            callDelegatesWithoutLeavingMenu[menuIndex].Add(callDelegateWithoutLeavingMenu);
            menuItemTrialModeOnly[menuIndex].Add(trialModeOnly);
            selectableMenuItemDescriptions[menuIndex].Add(null);
        }

        /// <summary>
        /// options must hold at least one entry, because the chosen option wraps with a modulo by
        /// its length. optionDescriptions, when given, needs an entry for every option, since it is
        /// indexed by the chosen option. A menu can hold at most 20 items, the size of
        /// selectableOptionValues and the following-text arrays.
        /// </summary>
        public static void addSelectableMenuItem(string menu, string menuItemTitle, string menuItemDescription,
                                                 string[] options, SelectableMenuOptionChanged selectableOptionChanged,
                                                 DefaultSelectableMenuOption defaultSelectableMenuOption, string[] optionDescriptions = null)
        {
            int menuIndex = menus.IndexOf(menu);

            //error checking - make sure a valid menu is selected
            if (menuIndex == -1) { throw new Exception("BS: Trying to add an item to a menu that doesn't exist."); }

            menuItems[menuIndex].Add(menuItemTitle);
            menuItemDescriptions[menuIndex].Add(menuDescriptionFontSize == -1 ? new string[0] : Text.splitText(menuItemDescription, (byte)menuDescriptionFontSize, 1024, 1 /*same as default so text doesn't change*/));
            // With no select delegate, pressing A or Start on this item cycles the option instead
            // of leaving the menu.
            menuItemSelectedDelegates[menuIndex].Add(null);
            // selectableOptionChanged must not be null. A null here makes Update and Draw treat
            // the item as a normal one, and resetMenu calls it without checking.
            selectableMenuOptionChangedDelegates[menuIndex].Add(selectableOptionChanged);
            selectableMenuOptionOptions[menuIndex].Add(options);
            string[] optionsWithLBAndRB = new string[options.Length];
            for (int i = 0; i < options.Length; i++)
            {
                // The tokens put the shoulder button icons on either side of the option, e.g.
                // "Easy" becomes " {lb} Easy {rb}".
                optionsWithLBAndRB[i] = " {lb} " + options[i] + " {rb}";
            }
            selectableMenuOptionOptionsWithLBAndRB[menuIndex].Add(optionsWithLBAndRB);
            menuItemEnabledDelegates[menuIndex].Add(null);
            menuItemSelectedWhenDisabledDelegates[menuIndex].Add(null);
            menuToMoveTo[menuIndex].Add(""); //needs to remain on same menu
            // On every resetMenu, the default delegate's string is matched against options to
            // choose the starting option.
            menuItemDefaultSelectableMenuOption[menuIndex].Add(defaultSelectableMenuOption);
            callDelegatesWithoutLeavingMenu[menuIndex].Add(false);
            menuItemTrialModeOnly[menuIndex].Add(false);
            if (optionDescriptions != null)
            {
                //add all the descriptions split so that text doesn't glitch out
                string[][] splitOptionDescriptions = new string[optionDescriptions.Length][];
                for (int i = 0; i < optionDescriptions.Length; i++)
                {
                    splitOptionDescriptions[i] = menuDescriptionFontSize == -1 ? new string[0] : Text.splitText(optionDescriptions[i], (byte)menuDescriptionFontSize, 1024, 1 /*same as default so text doesn't change*/);
                }
                selectableMenuItemDescriptions[menuIndex].Add(splitOptionDescriptions);
            }
            else
            {
                selectableMenuItemDescriptions[menuIndex].Add(null);
            }
        }

        /// <summary>
        /// Shows the first menu added, on its first item.
        /// </summary>
        public static void resetMenu(bool fadeIn)
        {
            resetMenu("", "", fadeIn);
        }

        public static void resetMenu(string menuName, bool fadeIn)
        {
            resetMenu(menuName, "", fadeIn);
        }

        //puts a different menu up
        //can be set to "" for those, which gives the first one
        public static void resetMenu(string menuName, string menuItem, bool fadeIn)
        {
            // An empty name gives menu 0, the first one added, so at least one menu must exist.
            if (menuName == "") { currentMenu = 0; } else { currentMenu = menus.IndexOf(menuName); }
            if (currentMenu == -1) { throw new Exception("Menu doesn't exist: " + menuName); }

            if (menuItem == "") { currentMenuItem = 0; } else { currentMenuItem = menuItems[currentMenu].IndexOf(menuItem); }
            // Throws after currentMenu has already been changed.
            if (currentMenuItem == -1) { throw new Exception("Menu item doesn't exist: " + menuItem + " (on menu: " + currentMenu + ")"); }

            //reset this just in case (shouldn't be needed, but you never know)
            oldCurrentMenuItem = -1;

            // The counter starts below zero so the items can enter one after another before it
            // reaches menuTransitionFrames. For example, 3 frames per item and 4 items start it at
            // -12. Each shown menu needs at least one item, since navigation wraps with a modulo
            // by the item count.
            menuCounter = -menuItemFrameChanges * menuItems[currentMenu].Count;
            
            //checked in Update after a menu item selected delegate is called
            resetCalled = true;

            //change controller descriptions to work with player index
            for (int i = 0; i < guideButtonText.Length; i++)
            {
                // Rewrites every other player's guide button token in the help text to this menu's
                // player token. For player 2, "g0", "g1" and "g3" all become "g2". The strings
                // keep the change, so the next reset swaps the token again from there.
                if (i != menuPlayerIndexValues[currentMenu])
                {
                    normalOptionText = normalOptionText.Replace(guideButtonText[i], guideButtonText[menuPlayerIndexValues[currentMenu]]);
                    selectableOptionText = selectableOptionText.Replace(guideButtonText[i], guideButtonText[menuPlayerIndexValues[currentMenu]]);
                }
            }

            //reset selectable menu options
            for (int i = 0; i < menuItemDefaultSelectableMenuOption[currentMenu].Count; i++)
            {
                // The option falls back to the first entry when there is no default or the default
                // matches no option. In that case the change delegate is not called.
                selectableOptionValues[i] = 0;
                if (menuItemDefaultSelectableMenuOption[currentMenu][i] != null)
                {
                    string toFind = menuItemDefaultSelectableMenuOption[currentMenu][i]();
                    for (int b = 0; b < selectableMenuOptionOptions[currentMenu][i].Length; b++)
                    {
                        if (selectableMenuOptionOptions[currentMenu][i][b] == toFind)
                        {
                            selectableOptionValues[i] = b;
                            // The change delegate is told the default, so whatever it controls
                            // matches what is shown.
                            selectableMenuOptionChangedDelegates[currentMenu][i](toFind);
                            break;
                        }
                    }
                }
            }

            //trigger fadein
            if (fadeIn) { menuFade = 30; } 
        }
        
        //navigation and counter
        public override void Update(GameTime gameTime)
        {
            // Nothing runs outside the menus. Leaving sets both markers.
            if (menuCounter == int.MinValue || currentMenu == -1) { base.Update(gameTime); return; }

            //make sure backMenuOptions have menu items that exist
            if (!validatedMenus)
            {
                // Checked on the first update rather than in addMenu, because a back option is
                // named before its item is added.
                for (int i = 0; i < menus.Count; i++)
                {
                    if (backMenuOptions[i] != "" && menuItems[i].IndexOf(backMenuOptions[i]) == -1)
                    {
                        throw new Exception("BS: Back menu option '" + backMenuOptions[i] + "' is not a valid menu option.");
                    }
                }
                validatedMenus = true;
            }

            //menu fade in (if applicable)
            if (menuFade > 0) { menuFade--; }

            // menuCounter runs from its negative start up to menuTransitionFrames and rests there
            // while input is read. A selection moves it past menuTransitionFrames. It then counts
            // on to menuTransitionFrames * 2 + menuItemFrameChanges * item count, where the
            // selection is carried out. With 20 transition frames, 3 per item and 4 items, it goes
            // -12 up to 20, then 21 up to 52.
            bool menuChanged = false;
            
            //counter stuff - makes text move + fade in at right time
            if (menuCounter < menuTransitionFrames || (menuCounter > menuTransitionFrames && menuCounter < menuTransitionFrames * 2 + menuItemFrameChanges * menuItems[currentMenu].Count)) { menuCounter++; }
            //call delegate then move to nextMenu
            else if (menuCounter > menuTransitionFrames)
            {
                //set to true by resetMenu if a MenuItemSelected delegate changes the menu itself
                resetCalled = false;

                // Ends the back-option highlight swap used by Draw during the transition out.
                oldCurrentMenuItem = -1;

                if (calledFromLeaveMenu)
                {
                    //change menu now the effect has played
                    if (queuedMenu != null) { resetMenu(queuedMenu, false); queuedMenu = null; }
                    //didn't change menu so leave the menus
                    else { menuCounter = int.MinValue; currentMenu = -1; }
                    //back to normal
                    calledFromLeaveMenu = false;
                }
                //do menu item select delegate + (move to nextMenu if not "")
                else
                {
                    // resetCalled was cleared just above. If this delegate calls resetMenu, the
                    // item's nextMenu is skipped and the delegate's menu stays.
                    if (menuItemSelectedDelegates[currentMenu][currentMenuItem] != null)
                    {
                        menuItemSelectedDelegates[currentMenu][currentMenuItem]();
                    }

                    if (!resetCalled)
                    {
                        //if there's an nextMenu to change to, change to it
                        if (menuToMoveTo[currentMenu][currentMenuItem] != "") { resetMenu(menuToMoveTo[currentMenu][currentMenuItem], false); }
                        //took the game out of menus
                        else { menuCounter = int.MinValue; currentMenu = -1; }
                    }
                }
                menuChanged = true; //cancel actual input hitting right at the time menu changes
            }

            if (!menuChanged)
            {
                // Input is read only while the counter is at or before its resting value, the
                // window is active and no message is up. So nothing can be picked again during the
                // transition out.
                if (menuCounter <= menuTransitionFrames && game.IsActive && !Message.isActive())
                {

                    // The description swap counters advance only while input is being read.
                    if (menuDescriptionTransition < menuDescriptionTransitionFrames) { menuDescriptionTransition++; }
                    if (selectableMenuDescriptionTransition < menuDescriptionTransitionFrames) { selectableMenuDescriptionTransition++; }

                    //note: only gamepad input is used here

                    //select menu item

                    //skip over the menu item if trial mode only && trial mode is not active
                    if (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem])
                    {
                        // Jumps to the first item that isn't trial-only. Every menu needs at least
                        // one such item for these searches to end.
                        currentMenuItem = 0;
                        while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]) { currentMenuItem++; }
                    }

                    if (Input.movingDown(true, menuPlayerIndexValues[currentMenu]))
                    {
                        //only store the old description once the previous description transition is at least half done
                        if (menuDescriptionTransition > menuDescriptionTransitionFrames / 2)
                        {
                            // Mirrors the swap so it restarts from the matching point. With 20
                            // frames, a finished swap (20) becomes 0 and one at 15 becomes 5, and
                            // the old text is drawn until the counter passes 10. Below halfway,
                            // the earlier old text is kept, so fast scrolling doesn't flash an
                            // in-between description.
                            menuDescriptionTransition = menuDescriptionTransitionFrames - menuDescriptionTransition;
                            selectableMenuDescriptionTransition = menuDescriptionTransitionFrames - selectableMenuDescriptionTransition;
                            oldDescriptionText = menuItemDescriptions[currentMenu][currentMenuItem];
                            if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                            {
                                oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                            }
                            else { oldSelectableDescriptionText = emptyStringArray; }
                        }

                        //skip over the menu item if trial mode only && trial mode is not active
                        do
                        {
                            // Wraps from the last item to the first.
                            currentMenuItem = (currentMenuItem + 1) % menuItems[currentMenu].Count;
                        }
                        while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]);

                        if (menuOptionChangeSoundEffect != null) { Audio.playSoundEffect(menuOptionChangeSoundEffect); }
                    }
                    else if (Input.movingUp(true, menuPlayerIndexValues[currentMenu]))
                    {
                        //only store the old description once the previous description transition is at least half done
                        if (menuDescriptionTransition > menuDescriptionTransitionFrames / 2)
                        {
                            menuDescriptionTransition = menuDescriptionTransitionFrames - menuDescriptionTransition;
                            selectableMenuDescriptionTransition = menuDescriptionTransitionFrames - selectableMenuDescriptionTransition;
                            oldDescriptionText = menuItemDescriptions[currentMenu][currentMenuItem];
                            if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                            {
                                oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                            }
                            else { oldSelectableDescriptionText = emptyStringArray; }
                        }

                        //skip over the menu item if trial mode only && trial mode is not active
                        do
                        {
                            // Count is added before subtracting so the modulo never sees a
                            // negative value, e.g. item 0 of 5 goes to 4.
                            currentMenuItem = (currentMenuItem + menuItems[currentMenu].Count - 1) % menuItems[currentMenu].Count;
                        }
                        while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]);

                        if (menuOptionChangeSoundEffect != null) { Audio.playSoundEffect(menuOptionChangeSoundEffect); }
                    }

                    //press b or back = select the back menu option if there is one
                    bool backMenu = backMenuOptions[currentMenu] != "" && (Input.stateB(true, menuPlayerIndexValues[currentMenu]) || Input.stateBack(true, menuPlayerIndexValues[currentMenu]));

                    // B or Back acts as if the back option was picked. The highlighted item is
                    // kept in oldCurrentMenuItem so Draw keeps showing it while the back option is
                    // carried out.
                    if (backMenu)
                    {
                        //option index
                        oldCurrentMenuItem = currentMenuItem;
                        currentMenuItem = menuItems[currentMenu].IndexOf(backMenuOptions[currentMenu]);
                    }
                    
                    //rb only counts on selectable menu items
                    if (backMenu || Input.stateStart(true, menuPlayerIndexValues[currentMenu]) || Input.stateA(true, menuPlayerIndexValues[currentMenu])
                        || (Input.stateRightShoulder(true, menuPlayerIndexValues[currentMenu]) && selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] != null))
                    {

                        // A disabled item runs only its disabled delegate, and the menu and
                        // counter stay as they are.
                        if (menuItemEnabledDelegates[currentMenu][currentMenuItem] != null && menuItemEnabledDelegates[currentMenu][currentMenuItem]() == false)
                        {
                            //delegate
                            if (menuItemSelectedWhenDisabledDelegates[currentMenu][currentMenuItem] != null)
                                menuItemSelectedWhenDisabledDelegates[currentMenu][currentMenuItem]();
                        }
                        //delegate for a menu move (not selectable)
                        else if (selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] == null)
                        {
                            //delegate called straight away without leaving the menu
                            if (callDelegatesWithoutLeavingMenu[currentMenu][currentMenuItem])
                            {
                                if (menuItemSelectedDelegates[currentMenu][currentMenuItem] == null)
                                {
                                    throw new Exception("BS: Specified that menu item select delegate should be called before leaving menu, but didn't specify a menu item select delegate!");
                                }
                                // Runs at once and leaves the counter alone, so the menu stays up
                                // and reads input again next frame.
                                menuItemSelectedDelegates[currentMenu][currentMenuItem]();
                            }
                            //start the transition out; the delegate is called when it's done
                            else
                            {
                                // Mirrors the counter about menuTransitionFrames so the exit
                                // starts as far along as the entry had got. This works out to
                                // menuTransitionFrames * 2 + 1 - counter. From rest at 20 it
                                // becomes 21. Mid-entry at 15 it becomes 26. At the starting -12
                                // it becomes 53, past the end of 52, so the selection happens on
                                // the next update.
                                menuCounter = menuTransitionFrames * 2 + menuItemFrameChanges * menuItems[currentMenu].Count + 1 - (menuCounter + menuItemFrameChanges * menuItems[currentMenu].Count);
                            }

                            if (menuOptionSelectSoundEffect != null) { Audio.playSoundEffect(menuOptionSelectSoundEffect); }
                        }
                        //delegate for selectable menu items
                        else
                        {
                            //changing descriptions
                            if (selectableMenuDescriptionTransition > menuDescriptionTransitionFrames / 2)
                            {
                                selectableMenuDescriptionTransition = menuDescriptionTransitionFrames - selectableMenuDescriptionTransition;
                                if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null)
                                {
                                    oldSelectableDescriptionText = emptyStringArray;
                                }
                                else { oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]; }
                            }

                            // A, Start and RB step forward through the options, wrapping to the
                            // first after the last.
                            selectableOptionValues[currentMenuItem] = (selectableOptionValues[currentMenuItem] + 1) % selectableMenuOptionOptions[currentMenu][currentMenuItem].Length;
                            // The change delegate gets the option string, not its index.
                            selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem](selectableMenuOptionOptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]);

                            if (menuOptionChangeSoundEffect != null) { Audio.playSoundEffect(menuOptionChangeSoundEffect); }
                        }
                    }
                    //lb on selectable menu item
                    else if (Input.stateLeftShoulder(true, menuPlayerIndexValues[currentMenu]) && selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] != null)
                    {
                        //changing descriptions
                        if (selectableMenuDescriptionTransition > menuDescriptionTransitionFrames / 2)
                        {
                            selectableMenuDescriptionTransition = menuDescriptionTransitionFrames - selectableMenuDescriptionTransition;
                            if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null)
                            {
                                oldSelectableDescriptionText = emptyStringArray;
                            }
                            else { oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]; }
                        }

                        // LB steps back. The length is added first so option 0 wraps to the last
                        // one.
                        selectableOptionValues[currentMenuItem] = (selectableOptionValues[currentMenuItem] - 1 + selectableMenuOptionOptions[currentMenu][currentMenuItem].Length) % selectableMenuOptionOptions[currentMenu][currentMenuItem].Length;
                        selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem](selectableMenuOptionOptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]);

                        if (menuOptionChangeSoundEffect != null) { Audio.playSoundEffect(menuOptionChangeSoundEffect); }
                    }
                }
            }

            base.Update(gameTime);
        }

        //draw menu items
        //draw descriptions lastly
        public override void Draw(GameTime gameTime)
        {
            // Draws only in the 2D pass, and only while in the menus.
            if (Game1.drawPass != Game1.DrawPasses._2DPass || menuCounter == int.MinValue || currentMenu == -1) { base.Draw(gameTime); return; }
            //set back to the menu item when drawing, changed back afterwards
            int selectedMenuItem = currentMenuItem;
            if (oldCurrentMenuItem != -1)
            {
                // While the back option is being carried out, the item the player had highlighted
                // is drawn as selected. currentMenuItem is restored at the end.
                currentMenuItem = oldCurrentMenuItem;
            }

            // Past the resting value the counter is mirrored, so the exit plays the entry
            // backwards, e.g. 21 draws as 19 and 52 as -12.
            int counter = menuCounter <= menuTransitionFrames ? menuCounter : menuTransitionFrames * 2 - menuCounter;

            //background transition
            if (menuBackgroundAlphaLevels[currentMenu] != 0)
            {
                // The background darkens with the counter up to this menu's alpha.
                UsefulStuff.blackBackground(UsefulStuff.transition(0, menuTransitionFrames, counter, false, false,  menuBackgroundAlphaLevels[currentMenu]));
            }

            //title, with transition logic
            if (menuTitleFontSize != -1)
            Text.drawText(menus[currentMenu], (byte)menuTitleFontSize, menuTitleLeft + menuTitleTransitionLeft - (int)UsefulStuff.transition(-menuItemFrameChanges*menuItems[currentMenu].Count, menuTransitionFrames - menuItemFrameChanges * menuItems[currentMenu].Count, counter, true, true, menuTitleTransitionLeft),
                                                                      menuTitleTop + menuTitleTransitionTop - (int)UsefulStuff.transition(-menuItemFrameChanges*menuItems[currentMenu].Count, menuTransitionFrames - menuItemFrameChanges * menuItems[currentMenu].Count, counter, true, true, menuTitleTransitionTop),
                                                                      menuTitleColour, Color.Black);

            //menu items
            //index among the menu items that are drawn
            int drawnMenuItemIndex = -1;
            // drawnMenuItemIndex counts only shown items, so hidden trial-only items leave no gap.
            // Each item's movement window starts menuItemFrameChanges frames after the one above.
            // With 20 frames, 3 per item and 4 items, item 0 moves over -12 to 8 and item 3 over
            // -3 to 17.
            for (int i = 0; i < menuItems[currentMenu].Count; i++)
            {
                //only draw if trial mode only is false or trial mode is active
                if ((!menuItemTrialModeOnly[currentMenu][i] || Guide.IsTrialMode))
                {
                    drawnMenuItemIndex++;
                    //write out menu items
                    menuItemFollowingTextX[i] = menuItemsLeft + menuItemsLeftSpacing * (drawnMenuItemIndex) + menuItemTransitionLeft - (int)UsefulStuff.transition(-menuItemFrameChanges * (menuItems[currentMenu].Count - drawnMenuItemIndex), menuTransitionFrames - menuItemFrameChanges * (menuItems[currentMenu].Count - drawnMenuItemIndex), counter, true, true, menuItemTransitionLeft);
                    menuItemFollowingTextY[i] = menuItemsTop + menuItemsTopSpacing * (drawnMenuItemIndex) + menuItemTransitionTop - (int)UsefulStuff.transition(-menuItemFrameChanges * (menuItems[currentMenu].Count - drawnMenuItemIndex), menuTransitionFrames - menuItemFrameChanges * (menuItems[currentMenu].Count - drawnMenuItemIndex), counter, true, true, menuItemTransitionTop);
                    // Disabled items are drawn at half alpha.
                    bool enabled = menuItemEnabledDelegates[currentMenu][i] == null ? true : menuItemEnabledDelegates[currentMenu][i]();
                    Text.drawText(menuItems[currentMenu][i], (byte)menuItemFontSize, menuItemFollowingTextX[i], menuItemFollowingTextY[i], (i == currentMenuItem ? menuItemSelectedColour * (enabled ? 1 : 0.5f) : menuItemUnselectedColour * (enabled ? 1 : 0.5f)), Color.Black * (enabled ? 1 : 0.5f));
                    //store where the following text starts
                    menuItemFollowingTextX[i] = menuItemFollowingTextX[i] + (int)Text.fonts[menuItemFontSize].MeasureString(menuItems[currentMenu][i]).X;
                    if (selectableMenuOptionChangedDelegates[currentMenu][i] != null)
                    {
                        // The option string with its shoulder icons is drawn in full white on the
                        // highlighted item and at half alpha elsewhere.
                        Text.drawText(selectableMenuOptionOptionsWithLBAndRB[currentMenu][i][selectableOptionValues[i]], (byte)menuItemFontSize, menuItemFollowingTextX[i], menuItemFollowingTextY[i], Color.White * (i == currentMenuItem ? 1.0f : 0.5f));
                        if (i != currentMenuItem)
                        {
                            // On other items, the plain option is drawn again in the unselected
                            // colour, shifted by the LB width so it lands on the option inside the
                            // icon string.
                            Text.drawText(selectableMenuOptionOptions[currentMenu][i][selectableOptionValues[i]], (byte)menuItemFontSize, menuItemFollowingTextX[i] + leftShoulderButtonWidths[menuItemFontSize], menuItemFollowingTextY[i], menuItemUnselectedColour);
                        }
                        menuItemFollowingTextX[i] = menuItemFollowingTextX[i] + (int)Text.fonts[menuItemFontSize].MeasureString(selectableMenuOptionOptionsWithLBAndRB[currentMenu][i][selectableOptionValues[i]]).X;
                    }
                }
            }

            //draw descriptions last
            if (menuDescriptionFontSize != -1)
            {
                // The description block moves in with the menu and also slides with the
                // description swap.
                int x = menuDescriptionLeft + menuDescriptionTransitionLeft - (int)UsefulStuff.transition(-menuItemFrameChanges * menuItems[currentMenu].Count, menuTransitionFrames - menuItemFrameChanges * menuItems[currentMenu].Count, counter, true, true, menuDescriptionTransitionLeft)
                        + (int)UsefulStuff.doubleTransition(0, menuDescriptionTransitionFrames, menuDescriptionTransition, true, menuDescriptionTransitionLeft);
                // With the multi-line setting, the block is lifted by its line count so it grows
                // upward from menuDescriptionTop. The lines counted are the old text until the
                // swap is halfway and the new text after that. The selectable option's description
                // is counted the same way.
                int y = menuDescriptionTop + menuDescriptionTransitionTop - (int)UsefulStuff.transition(-menuItemFrameChanges * menuItems[currentMenu].Count, menuTransitionFrames - menuItemFrameChanges * menuItems[currentMenu].Count, counter, true, true, menuDescriptionTransitionTop)
                        + (int)UsefulStuff.doubleTransition(0, menuDescriptionTransitionFrames, menuDescriptionTransition, true, menuDescriptionTransitionTop)
                        - (menuDescriptionMultiLineMovesDescriptionUp ? (menuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldDescriptionText.Length : menuItemDescriptions[currentMenu][currentMenuItem].Length) * menuDescriptionSpacing : 0)
                        - (selectableMenuDescriptionTransition > menuDescriptionTransitionFrames / 2 && selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? 0 : menuDescriptionMultiLineMovesDescriptionUp ? (selectableMenuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldSelectableDescriptionText.Length : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length) * menuDescriptionSpacing : 0)
                        + (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? 0 : (int)UsefulStuff.transition(menuDescriptionTransitionFrames, 0, selectableMenuDescriptionTransition, true, true, (selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length - oldSelectableDescriptionText.Length) * menuDescriptionSpacing))
                        - (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null || selectableMenuDescriptionTransition > menuDescriptionTransitionFrames / 2 ? 0 : (selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length - oldSelectableDescriptionText.Length) * menuDescriptionSpacing)
                        - (int)(menuDescriptionSpacing * 0.5f); //border between text and press X/a to select
                // selectableOptionText is used only for items with option descriptions. A
                // selectable item without them shows normalOptionText.
                Text.drawText(selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? normalOptionText : selectableOptionText, (byte)menuDescriptionFontSize, x, y, menuDescriptionColour, Color.Black, 1.0f, buttonIconScale);
                // Leaves one and a half lines after the help line.
                y += (int)(menuDescriptionSpacing * 1.5f);

                // The old description is drawn for the first half of the swap and the current
                // item's description after that.
                for (int i = 0; i < (menuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldDescriptionText : menuItemDescriptions[currentMenu][currentMenuItem]).Length; i++)
                {
                    //move animation here
                    Text.drawText((menuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldDescriptionText : menuItemDescriptions[currentMenu][currentMenuItem])[i], (byte)menuDescriptionFontSize, x, y, menuDescriptionColour, Color.Black);
                    y += menuDescriptionSpacing;
                }

                //draw selectable menu item description after the other one
                if (selectableMenuDescriptionTransition <= menuDescriptionTransitionFrames / 2 || selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                {
                    // The option description follows directly below, moved by its own swap
                    // transition.
                    x += (int)UsefulStuff.doubleTransition(0, menuDescriptionTransitionFrames, selectableMenuDescriptionTransition, true, menuDescriptionTransitionLeft);
                    y += (int)UsefulStuff.doubleTransition(0, menuDescriptionTransitionFrames, selectableMenuDescriptionTransition, true, menuDescriptionTransitionTop);
                    for (int i = 0; i < (selectableMenuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldSelectableDescriptionText : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]).Length; i++)
                    {
                        //move animation here
                        Text.drawText((selectableMenuDescriptionTransition <= menuDescriptionTransitionFrames / 2 ? oldSelectableDescriptionText : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]])[i], (byte)menuDescriptionFontSize, x, y, menuSelectableOptionDescriptionColour, Color.Black);
                        y += menuDescriptionSpacing;
                    }
                }
            }

            if (oldCurrentMenuItem != -1)
            {
                currentMenuItem = selectedMenuItem;
            }

            //fade in
            if (menuFade != 0)
            {
                // menuFade counts down from 30 to 0 in Update, so the screen fades in over 30
                // updates.
                UsefulStuff.fadeScreen(1, 30, Math.Abs(menuFade), true);
            }
            // The fade out covers at most the last 30 frames of the exit. With 20 frames, 3 per
            // item and 4 items, start = min(31, 30) = 30 and end = 52, so it runs from 22 to 52.
            int start = Math.Min(menuTransitionFrames + menuItemFrameChanges * menuItems[currentMenu].Count -1, 30);
            int end = menuTransitionFrames * 2 + menuItemFrameChanges * menuItems[currentMenu].Count;
            //fade out when the fade out option was chosen
            if (menuCounter > end - start && menuItems[currentMenu][currentMenuItem] == menuFadeOutOption[currentMenu])
            {
                // Only when the item being carried out has this menu's fade-out title.
                // currentMenuItem has already been restored at this point, so on a back press this
                // is the back option.
                UsefulStuff.fadeScreen(end - start , end, menuCounter, true);
            }

            base.Draw(gameTime);
        }

        public static bool onMainMenu()
        {
            // Menu 0 is the first menu added.
            return (Game1.gameState == Game1.GameState.TitleScreen && currentMenu == 0);
        }

        //forces menuEngine to leave the current menu, moving to nextMenu once the transition is done
        //if nextMenu is null, the menus are left instead
        public static void leaveMenu(string nextMenu)
        {
            // The item's select delegate is skipped. Update sees calledFromLeaveMenu and only
            // opens queuedMenu or leaves the menus.
            calledFromLeaveMenu = true;
            queuedMenu = nextMenu;
            // The same mirroring as a selection, so the exit starts from where the entry had got.
            menuCounter = menuTransitionFrames * 2 + menuItemFrameChanges*menuItems[currentMenu].Count + 1 - (menuCounter + menuItemFrameChanges * menuItems[currentMenu].Count);
        }

        //does what it says, no more no less
        public static void leaveMenuImmediately()
        {
            // No transition, no delegate and no fade.
            menuCounter = int.MinValue;
            currentMenu = -1;
        }

        public static string getCurrentMenu()
        {
            // Empty string outside the menus.
            if (currentMenu == -1) { return ""; }
            else { return (menus[currentMenu]); }
        }

        //returns the title of the current menu item
        public static string getCurrentMenuItem()
        {
            if (currentMenu == -1 || currentMenuItem == -1) { return ""; }
            return (menuItems[currentMenu][currentMenuItem]);
        }

        //returns the index of the current menu item
        public static int getHighlightedMenuItem()
        {
            if (currentMenu == -1) { return -1; }
            return (currentMenuItem);
        }

        //converts the counter to a float suitable for animation purposes
        public static float menuScrollIn(int framesEitherSide)
        {
            //scroll in
            if (menuCounter < menuTransitionFrames)
            {
                // Based on the same counter as the menu. Before the resting value it spans the
                // framesEitherSide frames leading up to it; after that it spans the
                // framesEitherSide frames following it.
                return (UsefulStuff.transition(menuTransitionFrames - framesEitherSide, menuTransitionFrames, menuCounter, false, false, 1));
            }
            //scroll out
            else
            {
                return (UsefulStuff.transition(menuTransitionFrames + framesEitherSide, menuTransitionFrames, menuCounter, false, false, 1));
            }
        }

        public static bool menuCurrentlyTransitioning()
        {
            // True whenever the counter isn't resting, including the negative start of the entry.
            return (menuCounter != int.MinValue && menuTransitionFrames != menuCounter);
        }
    }
}
