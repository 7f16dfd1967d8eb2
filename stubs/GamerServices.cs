// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (the Xbox's sign-in, profiles and guide):
// one local offline profile is signed in on PlayerIndex.One; the guide's message boxes are written to the
// standard output and stay open until a button's number (1..n) is typed in the game window, or Escape closes
// them with no button; its on-screen keyboard takes the text typed into the game window; and the marketplace
// refuses as it does for a profile that is not signed in to Xbox Live. The game runs in trial mode.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum NotificationPosition { TopCenter }

    public enum MessageBoxIcon { Error }

    public enum GamerPresenceMode
    {
        ChallengeMode, CustomizingPlayer, LocalVersus, OnlineVersus, Paused, PracticeMode, TryingForRecord
    }

    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() : base("The gamer does not have the privilege for this operation.") { }
        public GamerPrivilegeException(string message) : base(message) { }
        public GamerPrivilegeException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The IAsyncResult of every Begin*/End* pair of the stand-ins. The callback runs once, when the operation completes.</summary>
    internal sealed class AsyncOperation : IAsyncResult
    {
        readonly AsyncCallback callback;
        readonly object gate = new object();
        ManualResetEvent waitHandle;
        object result;
        Exception error;

        internal AsyncOperation(AsyncCallback callback, object asyncState)
        {
            this.callback = callback;
            AsyncState = asyncState;
        }

        public object AsyncState { get; private set; }
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (gate)
                {
                    if (waitHandle == null) waitHandle = new ManualResetEvent(IsCompleted);
                    return waitHandle;
                }
            }
        }

        /// <summary>Completes the operation and runs the callback on the calling thread.</summary>
        internal void Complete(object result, Exception error, bool synchronously)
        {
            lock (gate)
            {
                if (IsCompleted) throw new InvalidOperationException("The operation has already completed.");
                this.result = result;
                this.error = error;
                CompletedSynchronously = synchronously;
                IsCompleted = true;
                if (waitHandle != null) waitHandle.Set();
            }
            if (callback != null) callback(this);
        }

        /// <summary>Starts an operation that completes at once, inside the Begin* call, with the given result.</summary>
        internal static AsyncOperation Completed(object result, Exception error, AsyncCallback callback, object asyncState)
        {
            AsyncOperation operation = new AsyncOperation(callback, asyncState);
            operation.Complete(result, error, true);
            return operation;
        }

        /// <summary>The End* half: waits for completion, then returns the result or throws the operation's error.</summary>
        internal static T End<T>(IAsyncResult asyncResult)
        {
            AsyncOperation operation = asyncResult as AsyncOperation;
            if (operation == null) throw new ArgumentException("The IAsyncResult did not come from the matching Begin call.", "asyncResult");
            if (!operation.IsCompleted) operation.AsyncWaitHandle.WaitOne();
            if (operation.error != null) throw operation.error;
            return (T)operation.result;
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        /// <summary>A read-only view of the list: later changes to the list show through.</summary>
        internal GamerCollection(List<T> gamers) : base(gamers) { }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(List<SignedInGamer> gamers) : base(gamers) { }

        public new SignedInGamer this[int index]
        {
            get { return base[index]; }
        }

        /// <summary>The gamer signed in on that controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                for (int i = 0; i < Count; i++)
                    if (base[i].PlayerIndex == index) return base[i];
                return null;
            }
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers
        {
            get { return SignedInGamer.Collection; }
        }

        public string Gamertag { get; protected internal set; }

        /// <summary>Reads the gamer's profile. The profile is there at once; it has no gamer picture.</summary>
        public virtual IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            return AsyncOperation.Completed(new GamerProfile(), null, callback, asyncState);
        }

        public virtual GamerProfile EndGetProfile(IAsyncResult result)
        {
            return AsyncOperation.End<GamerProfile>(result);
        }
    }

    public sealed class GamerProfile : IDisposable
    {
        internal GamerProfile() { }

        public int GamerScore { get; internal set; }

        bool disposed;

        /// <summary>Local profiles here carry no gamer picture.</summary>
        public Stream GetGamerPicture()
        {
            if (disposed) throw new ObjectDisposedException("GamerProfile");
            throw new InvalidOperationException("This profile has no gamer picture.");
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public sealed class GamerPrivileges
    {
        readonly SignedInGamer gamer;

        internal GamerPrivileges(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>Online sessions need a profile signed in to Xbox Live.</summary>
        public bool AllowOnlineSessions
        {
            get { return gamer.IsSignedInToLive; }
        }
    }

    public sealed class GamerPresence
    {
        internal GamerPresence() { }

        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public sealed class GameDefaults
    {
        internal GameDefaults() { }

        public bool AccelerateWithButtons { get; internal set; }
        public bool BrakeWithButtons { get; internal set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public sealed class SignedInGamer : Gamer
    {
        static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();
        internal static readonly SignedInGamerCollection Collection = new SignedInGamerCollection(signedIn);
        // Sign-ins and sign-outs wait here until GamerServicesComponent.Update announces them,
        // which it does once the game listens to SignedIn.
        static readonly Queue<EventArgs> pendingEvents = new Queue<EventArgs>();

        static SignedInGamer()
        {
            // The local offline profile, signed in from the start.
            SignIn(PlayerIndex.One, Environment.UserName);
        }

        /// <summary>Without SignIn, the gamer is not in SignedInGamers: a profile of another machine (a network peer).</summary>
        internal SignedInGamer(PlayerIndex playerIndex, string gamertag)
        {
            PlayerIndex = playerIndex;
            Gamertag = gamertag;
            Privileges = new GamerPrivileges(this);
            Presence = new GamerPresence();
            GameDefaults = new GameDefaults();
        }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }
        public GameDefaults GameDefaults { get; private set; }

        /// <summary>Signs a local offline profile in on the controller (the guide's sign-in); SignedIn follows from the next Update.</summary>
        internal static SignedInGamer SignIn(PlayerIndex playerIndex, string gamertag)
        {
            List<SignedInGamer> list = signedIn;
            if (Collection[playerIndex] != null) throw new InvalidOperationException("A gamer is already signed in on " + playerIndex + ".");

            SignedInGamer gamer = new SignedInGamer(playerIndex, gamertag);
            int at = 0;
            while (at < list.Count && list[at].PlayerIndex < playerIndex) at++;
            list.Insert(at, gamer);
            lock (pendingEvents) pendingEvents.Enqueue(new SignedInEventArgs(gamer));
            return gamer;
        }

        /// <summary>Signs out the gamer on the controller; SignedOut follows from the next Update.</summary>
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = Collection[playerIndex];
            if (gamer == null) return;
            signedIn.Remove(gamer);
            lock (pendingEvents) pendingEvents.Enqueue(new SignedOutEventArgs(gamer));
        }

        internal static void RaisePendingEvents()
        {
            if (SignedIn == null) return;

            while (true)
            {
                EventArgs e;
                lock (pendingEvents)
                {
                    if (pendingEvents.Count == 0) return;
                    e = pendingEvents.Dequeue();
                }

                if (e is SignedInEventArgs)
                {
                    EventHandler<SignedInEventArgs> handler = SignedIn;
                    if (handler != null) handler(null, (SignedInEventArgs)e);
                }
                else
                {
                    EventHandler<SignedOutEventArgs> handler = SignedOut;
                    if (handler != null) handler(null, (SignedOutEventArgs)e);
                }
            }
        }
    }

    /// <summary>Runs the guide: announces sign-ins and follows the keys of the on-screen keyboard.</summary>
    public class GamerServicesComponent : GameComponent
    {
        GameWindow window;

        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            window = Game.Window;
            if (window != null) window.TextInput += Guide.OnTextInput;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            SignedInGamer.RaisePendingEvents();
            Guide.Update();
            Microsoft.Xna.Framework.Net.NetworkSession.RaiseCompletedCallbacks();
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && window != null)
            {
                window.TextInput -= Guide.OnTextInput;
                window = null;
            }
            base.Dispose(disposing);
        }
    }

    public static class Guide
    {
        /// <summary>The game is the trial version; only a test lifts it.</summary>
        internal static bool SimulateTrialMode = true;

        static readonly object gate = new object();
        static AsyncOperation keyboard;
        static readonly StringBuilder keyboardText = new StringBuilder();
        static AsyncOperation messageBox;
        static int messageBoxButtons;
        // Enter and Escape keys held down while the keyboard or a message box opened, or that closed one: their repeats are not
        // typed, and the guide stays up until they are released so the game does not take them as a press.
        static readonly List<Keys> guideKeysDown = new List<Keys>();

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { lock (gate) return keyboard != null || messageBox != null || guideKeysDown.Count > 0; }
        }

        public static NotificationPosition NotificationPosition { get; set; }

        /// <summary>Opens the keyboard with defaultText in it. Typed characters are added, Backspace removes the last one,
        /// Enter completes with the text and Escape cancels (EndShowKeyboardInput then returns null).</summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
            AsyncCallback callback, object state)
        {
            lock (gate)
            {
                if (keyboard != null || messageBox != null) throw new InvalidOperationException("The guide is already visible.");
                keyboard = new AsyncOperation(callback, state);
                keyboardText.Clear();
                keyboardText.Append(defaultText ?? "");
                holdGuideKeys();
                return keyboard;
            }
        }

        static void holdGuideKeys()
        {
            KeyboardState keys = Keyboard.GetState();
            guideKeysDown.Clear();
            if (keys.IsKeyDown(Keys.Enter)) guideKeysDown.Add(Keys.Enter);
            if (keys.IsKeyDown(Keys.Escape)) guideKeysDown.Add(Keys.Escape);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return AsyncOperation.End<string>(result);
        }

        /// <summary>The game window's TextInput handler: what is typed goes into the open keyboard or message box.</summary>
        internal static void OnTextInput(object sender, TextInputEventArgs e)
        {
            AsyncOperation finished;
            object text;
            lock (gate)
            {
                if (keyboard == null && messageBox == null) return;
                if (e.Key != Keys.None && guideKeysDown.Contains(e.Key)) return;

                char c = e.Character;
                bool escape = c == (char)27 || e.Key == Keys.Escape;
                if (messageBox != null)
                {
                    // a button's number chooses it; Escape closes the box with none, as the guide's B did
                    if (!escape && (c < '1' || c >= '1' + messageBoxButtons)) return;
                    text = escape ? null : (int?)(c - '1');
                    Console.WriteLine(escape ? "Escape" : c.ToString());
                }
                else if (c == '\r' || c == '\n' || e.Key == Keys.Enter)
                {
                    text = keyboardText.ToString();
                }
                else if (escape)
                {
                    text = null;
                }
                else
                {
                    if (c == '\b')
                    {
                        if (keyboardText.Length > 0) keyboardText.Length--;
                    }
                    else if (!char.IsControl(c))
                    {
                        keyboardText.Append(c);
                    }
                    return;
                }

                finished = keyboard ?? messageBox;
                keyboard = null;
                messageBox = null;
                if (e.Key != Keys.None && !guideKeysDown.Contains(e.Key)) guideKeysDown.Add(e.Key);
            }
            finished.Complete(text, null, false);
        }

        /// <summary>Called each frame by GamerServicesComponent: forgets guide keys that have been released.</summary>
        internal static void Update()
        {
            lock (gate)
            {
                if (guideKeysDown.Count == 0) return;
                KeyboardState keys = Keyboard.GetState();
                guideKeysDown.RemoveAll(k => keys.IsKeyUp(k));
            }
        }

        /// <summary>The title of the last message box shown, and the button a test chooses for the next one
        /// (null: the box stays open for the player).</summary>
        internal static string LastMessageBoxTitle;
        internal static int? NextMessageBoxAnswer;

        /// <summary>Writes the box to the standard output and leaves it open until the player types a button's
        /// number in the game window (Escape: no button, EndShowMessageBox then returns null).</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            lock (gate)
            {
                if (keyboard != null || messageBox != null) throw new InvalidOperationException("The guide is already visible.");
                LastMessageBoxTitle = title;
                if (NextMessageBoxAnswer == null)
                {
                    messageBox = new AsyncOperation(callback, state);
                    StringBuilder box = new StringBuilder().AppendLine().AppendLine(title).AppendLine(text);
                    messageBoxButtons = 0;
                    foreach (string button in buttons)
                        box.AppendLine("  " + ++messageBoxButtons + ". " + button);
                    Console.Write(box.Append("Type 1-" + messageBoxButtons + " in the game window to choose, Escape to close: "));
                    holdGuideKeys();
                    return messageBox;
                }
            }
            int? answer = NextMessageBoxAnswer;
            NextMessageBoxAnswer = null;
            return AsyncOperation.Completed(answer, null, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return AsyncOperation.End<int?>(result);
        }

        /// <summary>The profiles here are not signed in to Xbox Live, so the marketplace is refused.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException("The marketplace needs a profile signed in to Xbox Live.");
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
        }
    }
}
