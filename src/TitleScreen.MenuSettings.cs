/*
 * Menu callbacks for the title screen: each setter turns an option string chosen in a menu into a
 * value in the shared static race settings and records it in storageStructure. Each matching
 * getDefault or get method turns the stored value back into the same option string, so a menu can
 * open on the player's last choice. Most settings are stored per tournament type (GP, TT, QR or XL
 * slots), chosen by the current tournamentType, so the type must be set before the speed,
 * orientation, laps or powerups setters run. Other methods gate network play on sign-in and
 * privileges, confirm quitting, and count option edits so the options screen saves only when
 * something changed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace AvatarGrandPrix2
{
	public partial class TitleScreen : DrawableGameComponent
	{
		/// <summary>
		/// Closes the game through the shared static game instance.
		/// </summary>
		private static void exitGame()
		{
			game.Exit();
		}

		/// <summary>
		/// Restores the shared pre-race settings to their defaults: 100cc (CC 1), three laps,
		/// powerups on, average CPU cars, normal orientation, network type 0, eight players with
		/// none private, and no search filters. It does not touch tournamentType, so each caller
		/// can set the type before calling it.
		/// </summary>
		static void resetVariables()
		{
			track = 0;
			CC = 1;
			laps = 3;
			powerups = Race.PowerupModes.On;
			CPUCars = Race.CPUCars.Average;
			mirror = false;
			reverse = false;
			XBoxLiveTournamentType = 0;
			XBoxLiveTournamentPlayers = 8;
			XBoxLiveTournamentPrivatePlayers = 0;
			XBoxLiveTournamentLapsFilter = null;
			XBoxLiveTournamentPowerupsFilter = null;
			XBoxLiveTournamentSpeedFilter = null;
			hadOneTournamentRace = false;
		}
		
		private static void setTournamentTypeQuickRace()
		{
			tournamentType = Tournament.TournamentType.QuickRace;
			resetVariables();
		}

		private static void setTournamentTypeGrandPrix()
		{
			tournamentType = Tournament.TournamentType.GrandPrix;
			track = -1;
			resetVariables();
		}

		private static void setTournamentTypeTimeTrial()
		{
			tournamentType = Tournament.TournamentType.TimeTrial;
			track = -1;
			// Time trial and network modes also call Input.clearControllersInGame(true), which the
			// quick race and Grand Prix setters do not.
			Input.clearControllersInGame(true);
			resetVariables();
		}

		/// <summary>
		/// Starts the race at once with fixed arguments passed straight to Race.reset, among them
		/// insane powerups, a single-car grid and no CPU cars, so no menu settings are involved.
		/// </summary>
		static void startTestDrive()
		{
			Tournament.tournamentType = Tournament.TournamentType.TestDrive;
			Input.clearControllersInGame(true);
			Race.reset(0, 0, 1, 1, false, false, false, Race.PowerupModes.Insane, Race.GridPositions.SingleCar, true, Race.CPUCars.None, -1);
		}

		static void startTestDriveFromInitialMessageBox()
		{
			// The menu is closed first so the test drive does not start while the message box's
			// menu is still open.
			MenuEngine.leaveMenuImmediately();
			TitleScreen.startTestDrive();
		}

		private static void setTournamentTypeXBoxLive()
		{
			// Online score sync is turned off before the type switches to network play.
			OnlineScores.disableSync();
			tournamentType = Tournament.TournamentType.XBoxLive;
			Input.clearControllersInGame(true);
			resetVariables();
		}
		
		/// <summary>
		/// The parameter hides the static CC field, so the field is written as TitleScreen.CC.
		/// "50cc", "100cc" and "150cc" map to 0, 1 and 2, and any other text throws.
		/// </summary>
		private static void setTournamentSpeed(string CC)
		{
			if(CC == "50cc")
			{
				TitleScreen.CC = 0;	
			}
			else if(CC == "100cc")
			{
				TitleScreen.CC = 1;	
			}
			else if(CC == "150cc")
			{
				TitleScreen.CC = 2;	
			}
			else
			{
				throw new Exception("BS: Selected tournament speed option invalid.");
			}
			
			// The speed is remembered only for the four types listed; for any other type it is
			// applied but not stored.
			if(tournamentType == Tournament.TournamentType.GrandPrix)
			{
				storageStructure.lastGPSpeed = TitleScreen.CC;
			}
			else if(tournamentType == Tournament.TournamentType.TimeTrial)
			{
				storageStructure.lastTTSpeed = TitleScreen.CC;
			}
			else if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				storageStructure.lastQRSpeed = TitleScreen.CC;
			}
			else if(tournamentType == Tournament.TournamentType.XBoxLive)
			{
				storageStructure.lastXLSpeed = TitleScreen.CC;
			}
		}
		
		/// <summary>
		/// Changes the speed of a tournament already set up, writing Tournament.CC instead of the
		/// title screen's field, and always records it in the quick-race slot.
		/// </summary>
		private static void setOngoingTournamentSpeed(string CC)
		{
			if(CC == "50cc")
			{
				Tournament.CC = 0;	
			}
			else if(CC == "100cc")
			{
				Tournament.CC = 1;	
			}
			else if(CC == "150cc")
			{
				Tournament.CC = 2;	
			}
			else
			{
				throw new Exception("BS: Selected tournament speed option invalid.");
			}
			
			storageStructure.lastQRSpeed = Tournament.CC;
		}
		
		/// <summary>
		/// "Mirror and Reverse" sets both flags; "Normal" or any other text clears both. For
		/// example, "Reverse" gives mirror false and reverse true.
		/// </summary>
		private static void setTournamentOrientation(string orientation)
		{
			mirror = ((orientation == "Mirror") || (orientation == "Mirror and Reverse"));
			reverse = ((orientation == "Reverse") || (orientation == "Mirror and Reverse"));
			
			// Only Grand Prix, time trial and quick race store the orientation; network play uses
			// it without storing it.
			if(tournamentType == Tournament.TournamentType.GrandPrix)
			{
				storageStructure.lastGPMirror = mirror;
				storageStructure.lastGPReverse = reverse;
			}
			else if(tournamentType == Tournament.TournamentType.TimeTrial)
			{
				storageStructure.lastTTMirror = mirror;
				storageStructure.lastTTReverse = reverse;
			}
			else if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				storageStructure.lastQRMirror = mirror;
				storageStructure.lastQRReverse = reverse;
			}
		}
		
		/// <summary>
		/// Finds the menu text in tracksNamesWithNumberPrefixes by linear search. The first match
		/// sets the track, stores its index and shows its background; if nothing matches, all three
		/// stay as they were.
		/// </summary>
		private static void trackChanged(string track)
		{
			for(int i = 0; i < TrackConstants.numberOfTracks; ++i)
			{
				if(tracksNamesWithNumberPrefixes[i] == track)
				{
					TitleScreen.track = i;
					storageStructure.lastQRTrack = i;
					showTrackBackground(i);
					break;
				}
			}
		}
		
		/// <summary>
		/// Convert.ToInt32 parses the option text, so "5" gives 5 and non-numeric text throws a
		/// FormatException. The value is stored only for quick race and network play.
		/// </summary>
		private static void lapsChanged(string laps)
		{
			TitleScreen.laps = Convert.ToInt32(laps);
			if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				storageStructure.lastQRLaps = TitleScreen.laps;
			}
			else if(tournamentType == Tournament.TournamentType.XBoxLive)
			{
				storageStructure.lastXLLaps = TitleScreen.laps;
			}
		}
		
		private static void setOngoingTournamentLaps(string laps)
		{
			Tournament.laps = Convert.ToInt32(laps);
			storageStructure.lastQRLaps = Tournament.laps;
		}
		
		/// <summary>
		/// Stored codes are Off 0, On 1 and Insane 2, the same codes intToPowerups reads back.
		/// Unknown text throws before anything is stored.
		/// </summary>
		private static void powerupsChanged(string powerups)
		{
			if(powerups == "Off")
			{
				TitleScreen.powerups = Race.PowerupModes.Off;
				if(tournamentType == Tournament.TournamentType.QuickRace)
				{
					storageStructure.lastQRPowerups = 0;
				}
				else if(tournamentType == Tournament.TournamentType.XBoxLive)
				{
					storageStructure.lastXLPowerups = 0;
				}
			}
			else if(powerups == "On")
			{
				TitleScreen.powerups = Race.PowerupModes.On;
				if(tournamentType == Tournament.TournamentType.QuickRace)
				{
					storageStructure.lastQRPowerups = 1;
				}
				else if(tournamentType == Tournament.TournamentType.XBoxLive)
				{
					storageStructure.lastXLPowerups = 1;
				}
			}
			else if(powerups == "Insane")
			{
				TitleScreen.powerups = Race.PowerupModes.Insane;
				if(tournamentType == Tournament.TournamentType.QuickRace)
				{
					storageStructure.lastQRPowerups = 2;
				}
				else if(tournamentType == Tournament.TournamentType.XBoxLive)
				{
					storageStructure.lastXLPowerups = 2;
				}
			}
			else
			{
				throw new Exception("BS: Selected powerups option invalid");
			}
		}
		
		/// <summary>
		/// Same mapping as powerupsChanged, but it writes Tournament.powerups and always uses the
		/// quick-race slot.
		/// </summary>
		private static void setOngoingTournamentPowerups(string powerups)
		{
			if(powerups == "Off")
			{
				Tournament.powerups = Race.PowerupModes.Off;
				storageStructure.lastQRPowerups = 0;
			}
			else if(powerups == "On")
			{
				Tournament.powerups = Race.PowerupModes.On;
				storageStructure.lastQRPowerups = 1;
			}
			else if(powerups == "Insane")
			{
				Tournament.powerups = Race.PowerupModes.Insane;
				storageStructure.lastQRPowerups = 2;
			}
			else
			{
				throw new Exception("BS: Selected powerups option invalid");
			}
		}
		
		/// <summary>
		/// Stored codes run from None 0 to Awesome 5 in menu order, matching getDefaultCPUCars.
		/// They are stored in the quick-race slot whatever the tournament type. Unknown text leaves
		/// both values unchanged.
		/// </summary>
		private static void CPUCarsChanged(string CPUCars)
		{
			if(CPUCars == "None")
			{
				TitleScreen.CPUCars = Race.CPUCars.None;
				storageStructure.lastQRCPUCars = 0;
			}
			else if(CPUCars == "Embarrassing")
			{
				TitleScreen.CPUCars = Race.CPUCars.Embarrassing;
				storageStructure.lastQRCPUCars = 1;
			}
			else if(CPUCars == "Poor")
			{
				TitleScreen.CPUCars = Race.CPUCars.Poor;
				storageStructure.lastQRCPUCars = 2;
			}
			else if(CPUCars == "Average")
			{
				TitleScreen.CPUCars = Race.CPUCars.Average;
				storageStructure.lastQRCPUCars = 3;
			}
			else if(CPUCars == "Good")
			{
				TitleScreen.CPUCars = Race.CPUCars.Good;
				storageStructure.lastQRCPUCars = 4;
			}
			else if(CPUCars == "Awesome")
			{
				TitleScreen.CPUCars = Race.CPUCars.Awesome;
				storageStructure.lastQRCPUCars = 5;
			}
		}

		/// <summary>
		/// Parses the maximum player count and stores it; canHostXBoxLiveTournament later checks it
		/// against the private count.
		/// </summary>
		private static void setXBoxLiveTournamentPlayers(string players)
		{
			XBoxLiveTournamentPlayers = Convert.ToInt32(players);
			storageStructure.lastXLMaximumPlayers = XBoxLiveTournamentPlayers;
		}

		private static void setXBoxLiveTournamentPrivatePlayers(string privatePlayers)
		{
			XBoxLiveTournamentPrivatePlayers = Convert.ToInt32(privatePlayers);
			storageStructure.lastXLPrivatePlayers = XBoxLiveTournamentPrivatePlayers;
		}
		
		/// <summary>
		/// "Any" becomes a null filter and is stored as -1, which intToSpeed reads back as "Any"; a
		/// chosen speed uses the same 0 to 2 codes as setTournamentSpeed.
		/// </summary>
		private static void setXBoxLiveFilterSpeed(string speed)
		{
			if(speed == "Any")
			{
				XBoxLiveTournamentSpeedFilter = null;
				storageStructure.lastXLSearchSpeed = -1;
			}
			else if(speed == "50cc")
			{
				XBoxLiveTournamentSpeedFilter = 0;
				storageStructure.lastXLSearchSpeed = 0;
			}
			else if(speed == "100cc")
			{
				XBoxLiveTournamentSpeedFilter = 1;
				storageStructure.lastXLSearchSpeed = 1;
			}
			else if(speed == "150cc")
			{
				XBoxLiveTournamentSpeedFilter = 2;
				storageStructure.lastXLSearchSpeed = 2;
			}
			else
			{
				throw new Exception("BS: Selected speed option invalid");
			}
		}
		
		private static void setXBoxLiveFilterLaps(string laps)
		{
			// The (int?) cast gives the conditional a nullable type so null and a parsed number
			// can share one expression. "Any" gives null here and -1 in storage, while "4" gives 4
			// in both.
			XBoxLiveTournamentLapsFilter = ((laps == "Any") ? (int?)null : Convert.ToInt32(laps));
			storageStructure.lastXLSearchLaps = ((laps == "Any") ? -1 : Convert.ToInt32(laps));
		}
		
		/// <summary>
		/// Uses the same 0 to 2 powerup codes as powerupsChanged, plus null and -1 for "Any", which
		/// intToPowerups turns back into "Any".
		/// </summary>
		private static void setXBoxLiveFilterPowerups(string powerups)
		{
			if(powerups == "Any")
			{
				XBoxLiveTournamentPowerupsFilter = null;
				storageStructure.lastXLSearchPowerups = -1;
			}
			else if(powerups == "Off")
			{
				XBoxLiveTournamentPowerupsFilter = 0;
				storageStructure.lastXLSearchPowerups = 0;
			}
			else if(powerups == "On")
			{
				XBoxLiveTournamentPowerupsFilter = 1;
				storageStructure.lastXLSearchPowerups = 1;
			}
			else if(powerups == "Insane")
			{
				XBoxLiveTournamentPowerupsFilter = 2;
				storageStructure.lastXLSearchPowerups = 2;
			}
			else
			{
				throw new Exception("BS: Selected powerups option invalid");
			}
		}
		
		/// <summary>
		/// Network type 0 is "XBox Live" and 1 is "System Link". Other code tests the value 1 to
		/// skip the online privilege check.
		/// </summary>
		private static void setXBoxLiveTournamentType(string XBoxLiveTournamentType)
		{
			if(XBoxLiveTournamentType == "XBox Live")
			{
				TitleScreen.XBoxLiveTournamentType = 0;
				storageStructure.lastXLNetworkTypeForHostAndSearch = 0;
			}
			else if(XBoxLiveTournamentType == "System Link")
			{
				TitleScreen.XBoxLiveTournamentType = 1;
				storageStructure.lastXLNetworkTypeForHostAndSearch = 1;
			}
			else
			{
				throw new Exception("BS: Selected tournament type invalid");
			}
		}
				
		/// <summary>
		/// Hosting needs more total slots than private ones, a signed-in player 0, and, unless the
		/// type is System Link (1), online permission. For example, 8 players with 7 private passes
		/// the count test, while 8 with 8 private fails it.
		/// </summary>
		private static bool canHostXBoxLiveTournament()
		{
			if((XBoxLiveTournamentPlayers <= XBoxLiveTournamentPrivatePlayers) || !Input.playerSignedIn(0) || ((XBoxLiveTournamentType != 1) && !Network.playerAllowedOnline(0)))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// Shows only the first message that applies, in the order sign-in, online privilege,
		/// private count. If none of these three checks is true, no message is shown.
		/// </summary>
		private static void failToHostXBoxLiveTournament()
		{
			if(!Input.playerSignedIn(0))
			{
				Message.setMessage("Not Signed In", "You must be signed in to a profile with sufficient privileges to race over a network.", "OK", "", 0, true, true, null, null);
			}
			else if((XBoxLiveTournamentType == 0) && !Network.playerAllowedOnline(0))
			{
				Message.setMessage("Insufficient Privileges", "The profile you are using does not have sufficient privileges to race online.", "OK", "", 0, true, true, null, null);
			}
			else if(XBoxLiveTournamentPrivatePlayers >= XBoxLiveTournamentPlayers)
			{
				Message.setMessage("Too many Private Players", "The number of private players must be less than the total number of online players. The number of private players does not include you as the host.", "OK", "", 0, true, true, null, null);
			}
		}
		
		/// <summary>
		/// Runs the same sign-in and online checks as canHostXBoxLiveTournament but ignores the
		/// player counts. System Link (1) passes with sign-in alone.
		/// </summary>
		static bool hasGoldPrivileges()
		{
			if(!Input.playerSignedIn(0) || ((XBoxLiveTournamentType != 1) && !Network.playerAllowedOnline(0)))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// When the player is signed in, the message assumes missing online privileges were the
		/// reason.
		/// </summary>
		static void failToSearchForXBoxLiveTournaments()
		{
			if(!Input.playerSignedIn(0))
			{
				Message.setMessage("Not Signed In", "You must be signed in to a profile with sufficient privileges to race over a network.", "OK", "", 0, true, true, null, null);
			}
			else
			{
				Message.setMessage("Insufficient Privileges", "The profile you are using does not have sufficient privileges to race online.", "OK", "", 0, true, true, null, null);
			}
		}
		
		/// <summary>
		/// Network tournaments need the full game and a signed-in player 0; either failing returns
		/// false.
		/// </summary>
		private static bool isSignedInAndIsNotTrialMode()
		{
			if(Guide.IsTrialMode || !Input.playerSignedIn(0))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		
		/// <summary>
		/// Trial mode is tested first, and its message wires the second button, "Purchase", to
		/// purchaseGame.
		/// </summary>
		private static void cannotStartNetworkTournament()
		{
			if(Guide.IsTrialMode)
			{
				Message.setMessage("Trial Mode", "XBox Live and System Link tournaments are unavailable in trial mode. Please purchase the full game to enable them!", "OK", "Purchase", 0, true, true, null, new Message.ButtonPress(purchaseGame));
			}
			else
			{
				Message.setMessage("Not Signed In", "You must be signed in to play an XBox Live or System Link tournament.", "OK", "", 0, true, true, null, null);
			}
		}
		
		/// <summary>
		/// Asks for a purchase for player 0; the text passed in covers a profile that is not signed
		/// in to the online service.
		/// </summary>
		static void purchaseGame()
		{
			Input.purchaseGame(0, "Purchase Game", "You cannot purchase the game with the profile you are using because you are not signed into XBox Live.");
		}
		
		/// <summary>
		/// The online scores view opens on the first track, normal orientation, global scores and
		/// speed 0, and then its page state is reset.
		/// </summary>
		private static void goToOnlineScores()
		{
			onlineScores = 1;
			onlineScoresTrack = 0;
			onlineScoresMirror = false;
			onlineScoresReverse = false;
			onlineScoresGlobal = true;
			onlineScoresCC = 0;
			resetOnlineScoresPage();
		}

		/// <summary>
		/// Changes the orientation of an ongoing tournament using the same parsing as
		/// setTournamentOrientation, always stored in the quick-race slot.
		/// </summary>
		private static void setOngoingTournamentOrientation(string orientation)
		{
			Tournament.mirror = ((orientation == "Mirror") || (orientation == "Mirror and Reverse"));
			Tournament.reverse = ((orientation == "Reverse") || (orientation == "Mirror and Reverse"));
			storageStructure.lastQRMirror = Tournament.mirror;
			storageStructure.lastQRReverse = Tournament.reverse;
		}
		
		/// <summary>
		/// Same search as trackChanged, but the match goes to Tournament.track for an ongoing
		/// tournament.
		/// </summary>
		private static void ongoingTournamentTrackChanged(string track)
		{
			for(int i = 0; i < TrackConstants.numberOfTracks; ++i)
			{
				if(tracksNamesWithNumberPrefixes[i] == track)
				{
					Tournament.track = i;
					storageStructure.lastQRTrack = i;
					showTrackBackground(i);
					break;
				}
			}
		}
		
		/// <summary>
		/// Reads back what setTournamentSpeed stored for the current type; any other type gets an
		/// empty string.
		/// </summary>
		private static string getDefaultSpeed()
		{
			if(tournamentType == Tournament.TournamentType.GrandPrix)
			{
				return intToSpeed(storageStructure.lastGPSpeed);
			}
			
			if(tournamentType == Tournament.TournamentType.TimeTrial)
			{
				return intToSpeed(storageStructure.lastTTSpeed);
			}
			
			if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				return intToSpeed(storageStructure.lastQRSpeed);
			}
			
			if(tournamentType == Tournament.TournamentType.XBoxLive)
			{
				return intToSpeed(storageStructure.lastXLSpeed);
			}
			
			return "";
		}
		
		/// <summary>
		/// Turns a stored speed code into menu text: 0 is "50cc", 1 "100cc", -1 "Any", and any
		/// other value, such as 2, becomes "150cc".
		/// </summary>
		private static string intToSpeed(int sourceSpeed)
		{
			if(sourceSpeed == 1)
			{
				return "100cc";
			}
			else if(sourceSpeed == 0)
			{
				return "50cc";
			}
			else if(sourceSpeed == -1)
			{
				return "Any";
			}
			else
			{
				return "150cc";
			}
		}
		
		/// <summary>
		/// Reads back the orientation flags stored by setTournamentOrientation; network and other
		/// types get an empty string.
		/// </summary>
		private static string getDefaultOrientation()
		{
			if(tournamentType == Tournament.TournamentType.GrandPrix)
			{
				return boolsToOrientation(storageStructure.lastGPMirror, storageStructure.lastGPReverse);
			}
			
			if(tournamentType == Tournament.TournamentType.TimeTrial)
			{
				return boolsToOrientation(storageStructure.lastTTMirror, storageStructure.lastTTReverse);
			}
			
			if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				return boolsToOrientation(storageStructure.lastQRMirror, storageStructure.lastQRReverse);
			}
			
			return "";
		}
		
		/// <summary>
		/// Reverses the parsing in setTournamentOrientation, so the text it returns parses back to
		/// the same pair. For example, (true, false) gives "Mirror".
		/// </summary>
		private static string boolsToOrientation(bool sourceMirror, bool sourceReverse)
		{
			if(sourceMirror && sourceReverse)
				return "Mirror and Reverse";
			
			if(sourceMirror)
				return "Mirror";
			
			if(sourceReverse)
				return "Reverse";
			
			return "Normal";
		}
		
		/// <summary>
		/// lastQRTrack is used directly as an index, so it must be a valid track index.
		/// trackChanged only stores indices it found in this same array.
		/// </summary>
		private static string getDefaultTrack()
		{
			return tracksNamesWithNumberPrefixes[storageStructure.lastQRTrack];
		}
		
		/// <summary>
		/// Laps are remembered only for quick race and network play, as lapsChanged stores them.
		/// </summary>
		private static string getDefaultLaps()
		{
			if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				return storageStructure.lastQRLaps.ToString();
			}
			
			if(tournamentType == Tournament.TournamentType.XBoxLive)
			{
				return storageStructure.lastXLLaps.ToString();
			}
			
			return "";
		}
		
		private static string getDefaultPowerups()
		{
			if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				return intToPowerups(storageStructure.lastQRPowerups);
			}
			
			if(tournamentType == Tournament.TournamentType.XBoxLive)
			{
				return intToPowerups(storageStructure.lastXLPowerups);
			}
			
			return "";
		}
		
		/// <summary>
		/// Turns a stored powerup code into menu text: 0 is "Off", 1 "On", -1 "Any", and any other
		/// value becomes "Insane".
		/// </summary>
		private static string intToPowerups(int sourcePowerups)
		{
			if(sourcePowerups == 1)
			{
				return "On";
			}
			else if(sourcePowerups == 0)
			{
				return "Off";
			}
			else if(sourcePowerups == -1)
			{
				return "Any";
			}
			else
			{
				return "Insane";
			}
		}
		
		/// <summary>
		/// Codes outside 0 to 5 give an empty string.
		/// </summary>
		private static string getDefaultCPUCars()
		{
			if(storageStructure.lastQRCPUCars == 0)
			{
				return "None";	
			}
			else if(storageStructure.lastQRCPUCars == 1)
			{
				return "Embarrassing";	
			}
			else if(storageStructure.lastQRCPUCars == 2)
			{
				return "Poor";	
			}
			else if(storageStructure.lastQRCPUCars == 3)
			{
				return "Average";	
			}
			else if(storageStructure.lastQRCPUCars == 4)
			{
				return "Good";	
			}
			else if(storageStructure.lastQRCPUCars == 5)
			{
				return "Awesome";	
			}
			
			return "";
		}
			
		/// <summary>
		/// -1 stands for no laps filter, as written by setXBoxLiveFilterLaps; any other value is
		/// shown as its number.
		/// </summary>
		private static string getDefaultLapsXBoxLiveSearch()
		{
			if(storageStructure.lastXLSearchLaps == -1)
			{
				return "Any";
			}
			else
			{
				return storageStructure.lastXLSearchLaps.ToString();
			}
		}
		
		private static string getDefaultPowerupsXBoxLiveSearch()
		{
			return intToPowerups(storageStructure.lastXLSearchPowerups);
		}
		
		/// <summary>
		/// Only 0 gives "XBox Live"; every other stored value is shown as "System Link".
		/// </summary>
		private static string getDefaultXBoxLiveNetworkType()
		{
			if(storageStructure.lastXLNetworkTypeForHostAndSearch == 0)
			{
				return "XBox Live";
			}
			else
			{
				return "System Link";
			}
		}
		
		private static string getDefaultXBoxLiveMaximumPlayers()
		{
			return storageStructure.lastXLMaximumPlayers.ToString();
		}
		
		private static string getDefaultXBoxLivePrivatePlayers()
		{
			return storageStructure.lastXLPrivatePlayers.ToString();
		}
		
		/// <summary>
		/// Uses intToSpeed, so a stored -1 is shown as "Any".
		/// </summary>
		private static string getDefaultSpeedXBoxLiveSearch()
		{
			return intToSpeed(storageStructure.lastXLSearchSpeed);
		}
		
		/// <summary>
		/// Each confirmation passes quitTournament as the callback beside the "Yes" button; "No"
		/// has no callback.
		/// </summary>
		private static void areYouSureQuitGrandPrix()
		{
			Message.setMessage("Quit Grand Prix", "Are you sure you want to quit the Grand Prix tournament?", "Yes", "No", 0, true, true, new Message.ButtonPress(quitTournament), null);
		}
		
		private static void areYouSureQuitTimeTrial()
		{
			Message.setMessage("Quit Time Trial", "Are you sure you want to quit the Time Trial tournament?", "Yes", "No", 0, true, true, new Message.ButtonPress(quitTournament), null);
		}
		
		private static void areYouSureQuitQuickRace()
		{
			Message.setMessage("Quit Quick Race", "Are you sure you want to quit the Quick Race tournament?", "Yes", "No", 0, true, true, new Message.ButtonPress(quitTournament), null);
		}
		
		/// <summary>
		/// For playerSelection 30 it only moves the selection to 31. Otherwise it resets zoom and
		/// ready state for all four players, deactivates their avatars, and returns to the title
		/// screen.
		/// </summary>
		private static void quitTournament()
		{
			if(playerSelection == 30)
			{
				playerSelection = 31;
			}
			else
			{
				for(int i = 0; i < 4; ++i)
				{
					TitleScreen.playerChangeZoom[i] = 60;
					TitleScreen.playerReady[i] = 0;
					Race.cars[i].avatar.deactivate();
				}
				
				returnToTitleScreen(false, false, false, false);
			}
		}
			
		/// <summary>
		/// Grand Prix, time trial and quick race ask for confirmation first; any other type sets
		/// playerSelection to 31 directly.
		/// </summary>
		private static void showQuitFromPlayerSelectMessage()
		{
			if(tournamentType == Tournament.TournamentType.GrandPrix)
			{
				areYouSureQuitGrandPrix();
			}
			else if(tournamentType == Tournament.TournamentType.TimeTrial)
			{
				areYouSureQuitTimeTrial();
			}
			else if(tournamentType == Tournament.TournamentType.QuickRace)
			{
				areYouSureQuitQuickRace();
			}
			else
			{
				playerSelection = 31;
			}
		}
		
		/// <summary>
		/// The stored codes do not follow menu order: Random is 0, Qualifying Lap 1 and Random Then
		/// Cycle 2. Unknown text changes nothing.
		/// </summary>
		private static void gridPositionsChanged(string gridPositions)
		{
			if(gridPositions == "Random")
			{
				TitleScreen.gridPositions = Race.GridPositions.Random;
				storageStructure.lastQRGridPositions = 0;
			}
			else if(gridPositions == "Random Then Cycle")
			{
				TitleScreen.gridPositions = Race.GridPositions.RandomThenCycle;
				storageStructure.lastQRGridPositions = 2;
			}
			else if(gridPositions == "Qualifying Lap")
			{
				TitleScreen.gridPositions = Race.GridPositions.QualifiedPosition;
				storageStructure.lastQRGridPositions = 1;
			}
		}
		
		/// <summary>
		/// Any stored value other than 0 or 2, including 1, reads back as "Qualifying Lap".
		/// </summary>
		private static string getDefaultGridPositions()
		{
			if(storageStructure.lastQRGridPositions == 0)
			{
				return "Random";	
			}
			else if(storageStructure.lastQRGridPositions == 2)
			{
				return "Random Then Cycle";	
			}
			
			return "Qualifying Lap";
		}

		/// <summary>
		/// Opens the title-safe adjustment at the stored offsets, with callbacks for confirming or
		/// cancelling the change.
		/// </summary>
		private static void setScreenEdges()
		{
			TitleSafe.activate(storageStructure.leftScreenOffset, storageStructure.topScreenOffset, new TitleSafe.ChangeTitleSafe(changeTitleSafeFromOptionsMenu), new TitleSafe.CancelTitleSafe(cancelTitleSafeFromOptionsMenu));
		}

		/// <summary>
		/// Opens the keyboard with the driver's current name as the starting text; the matching
		/// FromKeyboard method stores the result. Only slots 1 to 7 have editors here.
		/// </summary>
		private static void setDriver7Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the white CPU car.", storageStructure.CPUCarNames[7], new Input.KeyboardInputDelegateFunction(setDriver7NameFromKeyboard));
		}

		private static void setDriver6Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the aqua CPU car.", storageStructure.CPUCarNames[6], new Input.KeyboardInputDelegateFunction(setDriver6NameFromKeyboard));
		}
		
		private static void setDriver5Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the orange CPU car.", storageStructure.CPUCarNames[5], new Input.KeyboardInputDelegateFunction(setDriver5NameFromKeyboard));
		}

		private static void setDriver4Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the purple CPU car.", storageStructure.CPUCarNames[4], new Input.KeyboardInputDelegateFunction(setDriver4NameFromKeyboard));
		}
		
		private static void setDriver3Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the yellow CPU car.", storageStructure.CPUCarNames[3], new Input.KeyboardInputDelegateFunction(setDriver3NameFromKeyboard));
		}
		
		private static void setDriver2Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the green CPU car.", storageStructure.CPUCarNames[2], new Input.KeyboardInputDelegateFunction(setDriver2NameFromKeyboard));
		}
		
		private static void setDriver1Name()
		{
			Input.getKeyboardInput(0, "Enter name", "Enter the name of the driver of the blue CPU car.", storageStructure.CPUCarNames[1], new Input.KeyboardInputDelegateFunction(setDriver1NameFromKeyboard));
		}
		
		/// <summary>
		/// Names longer than 20 characters are cut to their first 20; each edit counts toward
		/// optionsChanged.
		/// </summary>
		private static void setDriver7NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[7] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver6NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[6] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver5NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[5] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver4NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[4] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver3NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[3] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver2NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[2] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver1NameFromKeyboard(string name)
		{
			storageStructure.CPUCarNames[1] = ((name.Length > 20) ? name.Substring(0, 20) : name);
			++TitleScreen.optionsChanged;
		}

		/// <summary>
		/// "Random" is stored as 0 and "Male" as 1; any other text, including "Female", is stored
		/// as 2.
		/// </summary>
		private static void setDriver7Gender(string gender)
		{
			storageStructure.CPUCarGenders[7] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver6Gender(string gender)
		{
			storageStructure.CPUCarGenders[6] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver5Gender(string gender)
		{
			storageStructure.CPUCarGenders[5] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver4Gender(string gender)
		{
			storageStructure.CPUCarGenders[4] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver3Gender(string gender)
		{
			storageStructure.CPUCarGenders[3] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver2Gender(string gender)
		{
			storageStructure.CPUCarGenders[2] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		private static void setDriver1Gender(string gender)
		{
			storageStructure.CPUCarGenders[1] = ((gender == "Random") ? (byte)0 : ((gender == "Male") ? (byte)1 : (byte)2));
			++TitleScreen.optionsChanged;
		}
		
		/// <summary>
		/// Mirrors the setter: 0 is "Random", 1 "Male", and any other value "Female".
		/// </summary>
		private static string getDriver7Gender()
		{
			if(storageStructure.CPUCarGenders[7] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[7] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver6Gender()
		{
			if(storageStructure.CPUCarGenders[6] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[6] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver5Gender()
		{
			if(storageStructure.CPUCarGenders[5] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[5] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver4Gender()
		{
			if(storageStructure.CPUCarGenders[4] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[4] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver3Gender()
		{
			if(storageStructure.CPUCarGenders[3] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[3] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver2Gender()
		{
			if(storageStructure.CPUCarGenders[2] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[2] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		private static string getDriver1Gender()
		{
			if(storageStructure.CPUCarGenders[1] == 0)
			{
				return "Random";
			}
			else if(storageStructure.CPUCarGenders[1] == 1)
			{
				return "Male";
			}
			else
			{
				return "Female";
			}
		}
		
		/// <summary>
		/// Only the exact text "On" enables vibration; anything else turns it off.
		/// </summary>
		private static void controllerVibrationOptionChanged(string vibration)
		{
			storageStructure.controllerVibration = (vibration == "On");
			++TitleScreen.optionsChanged;
		}
		
		private static string getDefaultControllerVibrationOption()
		{
			if(storageStructure.controllerVibration)
			{
				return "On";
			}
			else
			{
				return "Off";
			}
		}
		
		private static void inRaceMusicOptionChanged(string inRaceMusic)
		{
			storageStructure.inRaceMusic = (inRaceMusic == "On");
			++TitleScreen.optionsChanged;
		}

		/// <summary>
		/// The number comes from the text before the first '%': "80%" becomes 80. Text without '%'
		/// makes IndexOf return -1, and Substring then throws an ArgumentOutOfRangeException.
		/// </summary>
		private static void inRaceSoundEffectsVolumeChanged(string inRaceSoundEffects)
		{
			storageStructure.inRaceSoundEffectVolume = Convert.ToInt16(inRaceSoundEffects.Substring(0, inRaceSoundEffects.IndexOf('%')));
			++TitleScreen.optionsChanged;
		}
		
		private static string getDefaultInRaceMusicOption()
		{
			if(storageStructure.inRaceMusic)
			{
				return "On";
			}
			else
			{
				return "Off";
			}
		}

		/// <summary>
		/// Adds back the '%' that inRaceSoundEffectsVolumeChanged strips, so the text matches the
		/// menu's option strings.
		/// </summary>
		private static string getDefaultInRaceSoundEffectsVolume()
		{
			return storageStructure.inRaceSoundEffectVolume.ToString() + "%";
		}
		
		/// <summary>
		/// Resets the edit counter on entry; each options setter below adds one to it.
		/// </summary>
		private static void goToOptionsScreen()
		{
			optionsChanged = 0;
		}
		
		/// <summary>
		/// Saves only when the counter has passed totalOptions since goToOptionsScreen set it to 0.
		/// </summary>
		private static void returnFromOptionsScreen()
		{
			if(optionsChanged > totalOptions)
			{
				save();
			}
		}

		/// <summary>
		/// Takes 13 off the edit counter on entering the CPU driver names screen, which raises the
		/// count needed before returnFromOptionsScreen saves.
		/// </summary>
		private static void goToCPUDriverNames()
		{
			optionsChanged -= 13;
		}
		
		private static string getGPTrackOrder()
		{
			if(storageStructure.lastGPTracksRandom == true)
			{
				return "Random";
			}
			else
			{
				return "Fixed";
			}
		}
		
		private static string getTTTrackOrder()
		{
			if(storageStructure.lastTTTracksRandom == true)
			{
				return "Random";
			}
			else
			{
				return "Fixed";
			}
		}
		
		/// <summary>
		/// Unlike the other options setters, the track order setters do not add to optionsChanged.
		/// </summary>
		private static void setGPTrackOrder(string trackOrder)
		{
			storageStructure.lastGPTracksRandom = (trackOrder == "Random");
		}
		
		private static void setTTTrackOrder(string trackOrder)
		{
			storageStructure.lastTTTracksRandom = (trackOrder == "Random");
		}
		
		/// <summary>
		/// Saves before leaving, so the stored choices are written even when no option counter was
		/// involved.
		/// </summary>
		private static void saveAndReturnToMainMenu()
		{
			save();
			returnToTitleScreen(false, false, false, false);
		}
		
		/// <summary>
		/// As with the other On/Off options, only "On" enables it, and each change adds to the edit
		/// counter.
		/// </summary>
		private static void ghostCarsOptionChanged(string ghostCars)
		{
			storageStructure.ghostCars = (ghostCars == "On");
			++TitleScreen.optionsChanged;
		}
		
		private static string getDefaultGhostCarsOption()
		{
			if(storageStructure.ghostCars)
			{
				return "On";
			}
			else
			{
				return "Off";
			}
		}

		private static void inRaceMapsOptionChanged(string inRaceMaps)
		{
			storageStructure.inRaceMaps = (inRaceMaps == "On");
			++TitleScreen.optionsChanged;
		}

		private static void showVoicesOptionChanged(string showVoices)
		{
			storageStructure.showNetworkVoices = (showVoices == "On");
			++TitleScreen.optionsChanged;
		}
		
		private static string getDefaultInRaceMapsOption()
		{
			if(storageStructure.inRaceMaps)
			{
				return "On";
			}
			else
			{
				return "Off";
			}
		}

		private static string getDefaultShowVoicesOption()
		{
			if(storageStructure.showNetworkVoices)
			{
				return "On";
			}
			else
			{
				return "Off";
			}
		}

		/// <summary>
		/// Finds the stored gamer index for player 0's gamer tag, or -1 if it is not stored. With a
		/// match it fills the 3 by 4 trophy table with formatted times, and long.MaxValue becomes
		/// an empty string because no time is recorded. With no match the table is left as it was.
		/// </summary>
		private static void goToTrophiesScreen()
		{
			trophiesScreen = 1;
			trophiesAndStatisticsScreenGamerIndex = -1;
			
			for(int i = 0; i < storageStructure.gamerTags.Count; ++i)
			{
				if(storageStructure.gamerTags[i] == Input.getGamerTagPlayerIndex(0))
				{
					trophiesAndStatisticsScreenGamerIndex = i;
					break;
				}
			}
			
			if(trophiesAndStatisticsScreenGamerIndex != -1)
			{
				for(int i = 0; i < 3; ++i)
				{
					for(int j = 0; j < 4; ++j)
					{
						if(storageStructure.timeTrialTournamentTimes[trophiesAndStatisticsScreenGamerIndex][i, j] == long.MaxValue)
						{
							trophyTimeTrialTimes[i, j] = "";
						}
						else
						{
							trophyTimeTrialTimes[i, j] = Race.timeToString("", storageStructure.timeTrialTournamentTimes[trophiesAndStatisticsScreenGamerIndex][i, j], -1).ToString();
						}
					}
				}
			}
		}

		/// <summary>
		/// Trophies and statistics need a signed-in player 0, since goToTrophiesScreen looks up
		/// that player's gamer tag.
		/// </summary>
		private static bool trophiesAndStatisticsScreensEnabled()
		{
			if(!Input.playerSignedIn(0))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
