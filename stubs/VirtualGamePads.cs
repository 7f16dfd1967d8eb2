// Stand-in for the Xbox 360 controller: SDL virtual game controllers, attached through the SDL library
// MonoGame itself loaded, so that MonoGame's own GamePad.GetState reports them like real pads.
// Pad One is attached at start and driven from the keyboard while the game window has focus:
//   arrow keys = DPad, Enter = A, Escape = B, X = X, Y = Y, Space = Start, Backspace = Back,
//   Q = left shoulder, E = right shoulder, Z = left trigger, C = right trigger.
// Keys press nothing while the guide (e.g. its on-screen keyboard) is open.
// Tests attach pads One to Four, detach them, and press buttons, sticks and triggers through the internal calls.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    public static unsafe class VirtualGamePads
    {
        // SDL's game controller button order, which SDL maps by itself for a virtual controller of 15 buttons.
        static readonly Buttons[] buttonOrder =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        // Axes: left x, left y, right x, right y, left trigger, right trigger.
        const int leftXAxis = 0, rightXAxis = 2, leftTriggerAxis = 4, rightTriggerAxis = 5;
        const int joystickTypeGameController = 1;
        const int getEvent = 2;
        const uint joyDeviceAdded = 0x605, joyDeviceRemoved = 0x606, controllerDeviceRemoved = 0x654;
        // Axis, ball, hat and button events of joysticks and controllers: MonoGame reads the pads' state instead.
        static readonly uint[] unreadEvents = { 0x600, 0x601, 0x602, 0x603, 0x604, 0x650, 0x651, 0x652 };

        static readonly IntPtr[] joysticks = new IntPtr[4];
        static readonly int[] instanceIds = new int[4];

        static delegate* unmanaged[Cdecl]<int, int, int, int, int> attachVirtual;
        static delegate* unmanaged[Cdecl]<int, int> detachVirtual;
        static delegate* unmanaged[Cdecl]<int, IntPtr> open;
        static delegate* unmanaged[Cdecl]<IntPtr, void> close;
        static delegate* unmanaged[Cdecl]<IntPtr, int> instanceId;
        static delegate* unmanaged[Cdecl]<int> numJoysticks;
        static delegate* unmanaged[Cdecl]<int, int> deviceInstanceId;
        static delegate* unmanaged[Cdecl]<IntPtr, int, byte, int> setButton;
        static delegate* unmanaged[Cdecl]<IntPtr, int, short, int> setAxis;
        static delegate* unmanaged[Cdecl]<void> update;
        static delegate* unmanaged[Cdecl]<byte*, int, int, uint, uint, int> peepEvents;
        static delegate* unmanaged[Cdecl]<IntPtr> getError;
        static delegate* unmanaged[Cdecl]<uint, int, byte> eventState;
        static MethodInfo addJoysticks, removeJoystick, removeGamePad;

        /// <summary>Attaches pad One and drives it from the keyboard. Call in the Game constructor.</summary>
        public static void Connect(Game game)
        {
            Attach(PlayerIndex.One);
            game.Components.Add(new KeyboardPad(game));
        }

        /// <summary>Attaches a pad. MonoGame gives it the lowest free player slot, so attach pads in order.</summary>
        internal static void Attach(PlayerIndex player)
        {
            int p = (int)player;
            if (joysticks[p] != IntPtr.Zero)
                return;
            load();
            int device = attachVirtual(joystickTypeGameController, 6, 15, 0);
            if (device < 0 || (joysticks[p] = open(device)) == IntPtr.Zero)
                throw new InvalidOperationException("SDL could not attach a virtual controller: " + Marshal.PtrToStringUTF8(getError()));
            instanceIds[p] = instanceId(joysticks[p]);
            // Triggers rest at the lowest value; older SDL starts every axis at 0 (a half-pressed trigger).
            setAxis(joysticks[p], leftTriggerAxis, short.MinValue);
            setAxis(joysticks[p], rightTriggerAxis, short.MinValue);
            deliverDeviceEvents();
            update();
        }

        /// <summary>Unplugs a pad.</summary>
        internal static void Detach(PlayerIndex player)
        {
            int p = (int)player;
            if (joysticks[p] == IntPtr.Zero)
                return;
            close(joysticks[p]);
            joysticks[p] = IntPtr.Zero;
            for (int i = 0; i < numJoysticks(); i++)
                if (deviceInstanceId(i) == instanceIds[p])
                {
                    detachVirtual(i);
                    break;
                }
            deliverDeviceEvents();
        }

        internal static void Press(PlayerIndex player, Buttons buttons) { setButtons(pad(player), buttons, true); update(); }
        internal static void Release(PlayerIndex player, Buttons buttons) { setButtons(pad(player), buttons, false); update(); }
        internal static void SetLeftThumbStick(PlayerIndex player, Vector2 value) { setStick(pad(player), leftXAxis, value); }
        internal static void SetRightThumbStick(PlayerIndex player, Vector2 value) { setStick(pad(player), rightXAxis, value); }
        internal static void SetLeftTrigger(PlayerIndex player, float value) { setTrigger(pad(player), leftTriggerAxis, value); }
        internal static void SetRightTrigger(PlayerIndex player, float value) { setTrigger(pad(player), rightTriggerAxis, value); }

        static IntPtr pad(PlayerIndex player)
        {
            IntPtr joystick = joysticks[(int)player];
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("Controller " + player + " is not attached.");
            return joystick;
        }

        // Buttons.LeftTrigger and Buttons.RightTrigger pull the trigger fully.
        static void setButtons(IntPtr joystick, Buttons buttons, bool down)
        {
            for (int i = 0; i < buttonOrder.Length; i++)
                if ((buttons & buttonOrder[i]) != 0)
                    setButton(joystick, i, down ? (byte)1 : (byte)0);
            if ((buttons & Buttons.LeftTrigger) != 0)
                setAxis(joystick, leftTriggerAxis, down ? short.MaxValue : short.MinValue);
            if ((buttons & Buttons.RightTrigger) != 0)
                setAxis(joystick, rightTriggerAxis, down ? short.MaxValue : short.MinValue);
        }

        static void setStick(IntPtr joystick, int xAxis, Vector2 value)
        {
            setAxis(joystick, xAxis, stickAxis(value.X));
            setAxis(joystick, xAxis + 1, stickAxis(-value.Y)); // SDL's y grows downwards
            update();
        }

        static short stickAxis(float value)
        {
            value = MathHelper.Clamp(value, -1f, 1f);
            return (short)(value < 0 ? value * 32768 : value * 32767);
        }

        static void setTrigger(IntPtr joystick, int axis, float value)
        {
            setAxis(joystick, axis, (short)Math.Round(-32768 + MathHelper.Clamp(value, 0f, 1f) * 65535));
            update();
        }

        // MonoGame learns of added and removed pads from SDL's event queue, which only Game.Run's loop reads;
        // take those events now and do with them what that loop does, so the change shows from this frame on,
        // also when the game is stepped with RunOneFrame.
        static void deliverDeviceEvents()
        {
            byte* sdlEvent = stackalloc byte[64];
            while (peepEvents(sdlEvent, 1, getEvent, joyDeviceAdded, joyDeviceRemoved) == 1)
            {
                if (*(uint*)sdlEvent == joyDeviceAdded)
                    addJoysticks.Invoke(null, null);
                else
                    removeJoystick.Invoke(null, new object[] { *(int*)(sdlEvent + 8) });
            }
            while (peepEvents(sdlEvent, 1, getEvent, controllerDeviceRemoved, controllerDeviceRemoved) == 1)
                removeGamePad.Invoke(null, new object[] { *(int*)(sdlEvent + 8) });
        }

        static void load()
        {
            if (attachVirtual != null)
                return;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary", flags).GetValue(null);
            addJoysticks = typeof(Joystick).GetMethod("AddDevices", flags);
            removeJoystick = typeof(Joystick).GetMethod("RemoveDevice", flags);
            removeGamePad = typeof(GamePad).GetMethod("RemoveDevice", flags);
            detachVirtual = (delegate* unmanaged[Cdecl]<int, int>)export(sdl, "SDL_JoystickDetachVirtual");
            open = (delegate* unmanaged[Cdecl]<int, IntPtr>)export(sdl, "SDL_JoystickOpen");
            close = (delegate* unmanaged[Cdecl]<IntPtr, void>)export(sdl, "SDL_JoystickClose");
            instanceId = (delegate* unmanaged[Cdecl]<IntPtr, int>)export(sdl, "SDL_JoystickInstanceID");
            numJoysticks = (delegate* unmanaged[Cdecl]<int>)export(sdl, "SDL_NumJoysticks");
            deviceInstanceId = (delegate* unmanaged[Cdecl]<int, int>)export(sdl, "SDL_JoystickGetDeviceInstanceID");
            setButton = (delegate* unmanaged[Cdecl]<IntPtr, int, byte, int>)export(sdl, "SDL_JoystickSetVirtualButton");
            setAxis = (delegate* unmanaged[Cdecl]<IntPtr, int, short, int>)export(sdl, "SDL_JoystickSetVirtualAxis");
            update = (delegate* unmanaged[Cdecl]<void>)export(sdl, "SDL_JoystickUpdate");
            peepEvents = (delegate* unmanaged[Cdecl]<byte*, int, int, uint, uint, int>)export(sdl, "SDL_PeepEvents");
            getError = (delegate* unmanaged[Cdecl]<IntPtr>)export(sdl, "SDL_GetError");
            eventState = (delegate* unmanaged[Cdecl]<uint, int, byte>)export(sdl, "SDL_EventState");
            // Nothing reads SDL's queue while a test steps frames with RunOneFrame, so every button and axis change
            // would stay queued there until the queue is full and drops the next pad's arrival: don't queue them.
            foreach (uint type in unreadEvents)
                eventState(type, 0);
            attachVirtual = (delegate* unmanaged[Cdecl]<int, int, int, int, int>)export(sdl, "SDL_JoystickAttachVirtual");
        }

        static void* export(IntPtr library, string name)
        {
            return (void*)NativeLibrary.GetExport(library, name);
        }

        // Presses pad One's buttons from the keyboard. Only keys that went down or up touch the pad,
        // so buttons pressed by other callers stay as they were set.
        sealed class KeyboardPad : GameComponent
        {
            static readonly Keys[] keys =
            {
                Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Escape, Keys.X, Keys.Y,
                Keys.Space, Keys.Back, Keys.Q, Keys.E, Keys.Z, Keys.C
            };
            static readonly Buttons[] buttons =
            {
                Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                Buttons.Start, Buttons.Back, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger
            };
            readonly bool[] held = new bool[keys.Length];
            KeyboardState previous;
            bool guideWasVisible;

            // Runs before the game's own input component reads the pads.
            public KeyboardPad(Game game) : base(game) { UpdateOrder = -1000; }

            public override void Update(GameTime gameTime)
            {
                KeyboardState now = Keyboard.GetState();
                IntPtr joystick = joysticks[0];
                // The key that closes the guide's keyboard (Enter, Escape) must not reach the game as well.
                bool guideVisible = Guide.IsVisible;
                bool open = joystick != IntPtr.Zero && Game.IsActive && !guideVisible && !guideWasVisible;
                guideWasVisible = guideVisible;
                bool changed = false;
                for (int i = 0; i < keys.Length; i++)
                {
                    bool down = now.IsKeyDown(keys[i]);
                    bool press = open && down && !previous.IsKeyDown(keys[i]);
                    bool release = held[i] && !(open && down);
                    if (joystick != IntPtr.Zero && (press || release))
                    {
                        setButtons(joystick, buttons[i], press);
                        changed = true;
                    }
                    held[i] = press || (held[i] && !release);
                }
                previous = now;
                if (changed)
                    update();
            }
        }
    }
}
