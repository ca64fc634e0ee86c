/*
 * Feeds keyboard and mouse states straight into the InputSystem singleton and checks the events
 * the player-one keyboard-and-mouse ControlUnit raises. That unit is shared by every test in the
 * run, so each test subscribes a handler, feeds frames and then unsubscribes. The last test undoes
 * its mouse toggle before it ends, for the same reason.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XnInSightFramework.Tests
{
    /// <summary>
    /// Keyboard and mouse reach the keyboard-and-mouse ControlUnit (player one here, no pads)
    /// through the InputSystem, as gamepad-style events.
    /// </summary>
    public class InputTests : GameTest
    {
        /// <summary>
        /// One input frame: the InputSystem sees exactly the listed keys and no mouse buttons, then
        /// the ControlManager updates its units with a 16 ms step.
        /// </summary>
        static void Frame(params Keys[] keys)
        {
            InputSystem.getInstance().Update(new KeyboardState(keys), new MouseState());
            ControlManager.getInstance().Update(0.016f);
        }

        [Fact]
        public void KeyEdgesBecomePressedHeldReleased()
        {
            ControlUnit unit = ControlManager.getInstance().PlayerControls(PlayerIndex.One);
            Assert.Equal(ControlUnit.ControlType.KeysAndMouse, unit.InputType);
            var seen = new List<InputEventArgs>();
            ControlUnit.onAHandler handler = (s, e) => seen.Add(e);
            unit.onA += handler;
            // Two empty frames come first so Enter's first frame is a clean press edge, whatever
            // an earlier test left held.
            Frame();
            Frame();
            Frame(Keys.Enter);
            Frame(Keys.Enter);
            Frame();
            unit.onA -= handler;

            // Enter down, down, up gives Pressed, Held, Released: one event on each edge and one
            // while held. The idle frames raise nothing.
            Assert.Equal(new[] { InputState.Pressed, InputState.Held, InputState.Released }, seen.ConvertAll(e => e.state).ToArray());
            // A pressed button reports range (1,0), and the release reports zero.
            Assert.Equal(new Vector2(1, 0), seen[0].range);
            Assert.Equal(Vector2.Zero, seen[2].range);
            Assert.Equal(PlayerIndex.One, seen[0].player);
        }

        [Fact]
        public void DriveKeysGiveAUnitStickOnceAFrame()
        {
            ControlUnit unit = ControlManager.getInstance().PlayerControls(PlayerIndex.One);
            var seen = new List<Vector2>();
            ControlUnit.onLeftThumbStickHandler handler = (s, e) => seen.Add(e.range);
            unit.onLeftThumbStick += handler;
            // With W and A held, the test expects a normalised diagonal with X = -1/√2 ≈ -0.7071
            // and Y = +0.7071, so W drives +Y and A drives -X.
            Frame(Keys.W, Keys.A);
            // Adding D cancels A and leaves (0,1). Each frame delivers one stick event, even with
            // three drive keys held.
            Frame(Keys.W, Keys.A, Keys.D);
            unit.onLeftThumbStick -= handler;

            Assert.Equal(2, seen.Count);
            Assert.Equal(-0.7071f, seen[0].X, 3);
            Assert.Equal(0.7071f, seen[0].Y, 3);
            Assert.Equal(new Vector2(0, 1), seen[1]);
        }

        [Fact]
        public void MouseButtonFiresTheRightTrigger()
        {
            ControlUnit unit = ControlManager.getInstance().PlayerControls(PlayerIndex.One);
            var seen = new List<InputState>();
            ControlUnit.onRightTriggerHandler handler = (s, e) => seen.Add(e.state);
            unit.onRightTrigger += handler;
            // MouseState arguments are x, y, wheel, then the left, middle, right, X1 and X2
            // buttons, so only the right button is down at (10,10). The next state releases it,
            // which gives Pressed then Released without any ControlManager update.
            MouseState down = new MouseState(10, 10, 0, ButtonState.Released, ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released);
            InputSystem.getInstance().Update(new KeyboardState(), down);
            InputSystem.getInstance().Update(new KeyboardState(), new MouseState());
            unit.onRightTrigger -= handler;

            Assert.Equal(new[] { InputState.Pressed, InputState.Released }, seen.ToArray());
        }

        [Fact]
        public void KeysGatheredForOneStickAreDroppedWhenAToggleNamesAStickWithNoHandler()
        {
            // A separate unit for player four, built from its own key list, so the shared
            // player-one unit is untouched. W is among the keys it gathers.
            ControlUnit unit = new ControlUnit(PlayerIndex.Four, Keys.Left, Keys.Right, Keys.Up, Keys.Down,
                Keys.Enter, Keys.Back, Keys.R, Keys.T, Keys.Q, Keys.E, Keys.Tab, Keys.Escape,
                Keys.LeftControl, Keys.RightControl, Keys.Home, Keys.LeftShift, Keys.Space, Keys.A, Keys.D, Keys.W, Keys.S);
            var seen = new List<Vector2>();
            unit.onLeftThumbStick += (s, e) => seen.Add(e.range);
            MouseState middle = new MouseState(0, 0, 0, ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            InputSystem.getInstance().Update(new KeyboardState(Keys.W), middle);
            // The middle button's release hands the mouse to the left stick, after W was gathered.
            InputSystem.getInstance().Update(new KeyboardState(Keys.W), new MouseState());
            // If the unit's own update kept the gathered W, it would deliver (0,1). The test
            // expects that value never to appear.
            unit.Update(0.016f);
            Assert.DoesNotContain(new Vector2(0, 1), seen);
            // Another click gives every keyboard-and-mouse unit its mouse stick back.
            InputSystem.getInstance().Update(new KeyboardState(), middle);
            InputSystem.getInstance().Update(new KeyboardState(), new MouseState());
        }
    }
}
