using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using XnInSightFramework;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("TankDogs.Tests.ByName", "TankDogs.Tests")]

namespace TankDogs.Tests
{
    /// <summary>
    /// Runs a test class's tests in the order of their names: they share one running game.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// An SDL virtual game controller: the device stand-in for a second player, in the SDL library
    /// MonoGame loaded.
    /// </summary>
    public class Pad
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Desc
        {
            public ushort version, type, naxes, nbuttons, nhats, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLED, sendEffect;
        }

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtualEx(ref Desc desc);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();

        public const int A = 0, Back = 4, LeftShoulder = 9, Up = 11, Down = 12, Left = 13, Right = 14;
        public const int LeftY = 1, RightTrigger = 5, LeftTrigger = 4;
        IntPtr joystick;

        public Pad()
        {
            Desc desc = new Desc { version = 1, type = 1, naxes = 6, nbuttons = 15 };
            joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
            // Trigger axes run from -32768 (released) to 32767 (fully pulled).
            Axis(LeftTrigger, TriggerReleased);
            Axis(RightTrigger, TriggerReleased);
        }

        public const short TriggerReleased = -32768, TriggerPulled = 32767;

        public void Button(int button, bool down) { SDL_JoystickSetVirtualButton(joystick, button, (byte)(down ? 1 : 0)); SDL_JoystickUpdate(); }
        public void Axis(int axis, short value) { SDL_JoystickSetVirtualAxis(joystick, axis, value); SDL_JoystickUpdate(); }
    }

    /// <summary>
    /// The game as Program.Main starts it, with a virtual pad for player one and the keyboard for
    /// player two, at a small window.
    /// </summary>
    internal static class Play
    {
        public static readonly TDGameStateGame Game;
        public static readonly Pad Pad;

        static Play()
        {
            Game = new TDGameStateGame();
            Pad = new Pad();
            Game.RunOneFrame();
            GraphicsDeviceManager graphics = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 270;
            graphics.ApplyChanges();
            Frames(2);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Game.RunOneFrame();
        }

        /// <summary>
        /// Presses and releases a pad button over two frames.
        /// </summary>
        public static void Press(int button)
        {
            Pad.Button(button, true);
            Frames(1);
            Pad.Button(button, false);
            Frames(1);
        }

        /// <summary>
        /// A key of player two's keyboard, down for one frame; the frame's own poll releases it.
        /// </summary>
        public static void Key(Keys key)
        {
            InputSystem.getInstance().Update(new KeyboardState(key), new MouseState());
            Frames(1);
        }

        public static TDGamePlayState State { get { return (TDGamePlayState)GameStateManager.getInstance().GamePlay; } }
        public static DeathMatch Match { get { return (DeathMatch)State.GameMode; } }
        public static Player[] Players { get { return State.Players; } }
    }
}
