using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    /// <summary>
    /// Low-level input event: the key or mouse button it concerns, its state and a range. Down
    /// events carry (1, 0) and releases (0, 0), as the gamepad path of ControlUnit does.
    /// </summary>
    public class LowInputEventArgs : EventArgs
    {
        public enum InputButtons
        {
            MouseLeftButton, MouseMiddleButton, MouseRightButton, MouseXButton1, MouseXButton2, MousePosition
        }

        public Keys pressedKey;
        public InputButtons pressedButton;
        public InputState state;
        public Vector2 range;

        public LowInputEventArgs(Keys pressedKey, InputButtons pressedButton, InputState state, Vector2 range)
        {
            this.pressedKey = pressedKey;
            this.pressedButton = pressedButton;
            this.state = state;
            this.range = range;
        }
    }

    /// <summary>
    /// Polls keyboard and mouse once a frame and raises an event per key and mouse button that is
    /// pressed, held or released, and one for the mouse position.
    /// </summary>
    public class InputSystem
    {
        private static InputSystem Instance;

        public delegate void KeyBoardHandler(object sender, LowInputEventArgs ie);
        public event KeyBoardHandler KeyBoardEvent;

        public delegate void MouseHandler(object sender, LowInputEventArgs ie);
        public event MouseHandler MouseEvent;

        private KeyboardState _recentKeyboard;
        private MouseState _recentMouse;

        public static InputSystem getInstance()
        {
            if (Instance == null)
                Instance = new InputSystem();
            return Instance;
        }

        private InputSystem()
        {
            _recentKeyboard = Keyboard.GetState();
            _recentMouse = Mouse.GetState();
        }

        public void Update()
        {
            Update(Keyboard.GetState(), Mouse.GetState());
        }

        /// <summary>
        /// Compares the given states with the previous poll. The mouse position is reported every
        /// frame: while the mouse is locked as its movement since the last frame, in half window
        /// sizes, and the mouse goes back to the window centre; otherwise as its place in the
        /// window from -1 to 1. Y grows downward in both.
        /// </summary>
        public void Update(KeyboardState keyboard, MouseState mouse)
        {
            if (KeyBoardEvent != null)
            {
                foreach (Keys key in keyboard.GetPressedKeys())
                {
                    KeyBoardEvent(this, new LowInputEventArgs(key, 0, _recentKeyboard.IsKeyDown(key) ? InputState.Held : InputState.Pressed, new Vector2(1, 0)));
                }
                foreach (Keys key in _recentKeyboard.GetPressedKeys())
                {
                    if (keyboard.IsKeyUp(key))
                        KeyBoardEvent(this, new LowInputEventArgs(key, 0, InputState.Released, new Vector2(0, 0)));
                }
            }
            _recentKeyboard = keyboard;

            if (MouseEvent != null)
            {
                RaiseButton(LowInputEventArgs.InputButtons.MouseLeftButton, mouse.LeftButton, _recentMouse.LeftButton);
                RaiseButton(LowInputEventArgs.InputButtons.MouseMiddleButton, mouse.MiddleButton, _recentMouse.MiddleButton);
                RaiseButton(LowInputEventArgs.InputButtons.MouseRightButton, mouse.RightButton, _recentMouse.RightButton);
                RaiseButton(LowInputEventArgs.InputButtons.MouseXButton1, mouse.XButton1, _recentMouse.XButton1);
                RaiseButton(LowInputEventArgs.InputButtons.MouseXButton2, mouse.XButton2, _recentMouse.XButton2);

                Rectangle window = XnInSightGame.GetInstance().Window.ClientBounds;
                Vector2 half = new Vector2(Math.Max(1, window.Width / 2), Math.Max(1, window.Height / 2));
                Vector2 range;
                if (ControlManager.getInstance().MouseLock)
                {
                    range = (new Vector2(mouse.X, mouse.Y) - half) / half;
                    Mouse.SetPosition((int)half.X, (int)half.Y);
                    mouse = Mouse.GetState();
                }
                else
                {
                    range = new Vector2(mouse.X, mouse.Y) / half - Vector2.One;
                }
                MouseEvent(this, new LowInputEventArgs(0, LowInputEventArgs.InputButtons.MousePosition, InputState.Held, range));
            }
            _recentMouse = mouse;
        }

        private void RaiseButton(LowInputEventArgs.InputButtons button, ButtonState current, ButtonState recent)
        {
            if (current == ButtonState.Pressed)
                MouseEvent(this, new LowInputEventArgs(0, button, recent == ButtonState.Pressed ? InputState.Held : InputState.Pressed, new Vector2(1, 0)));
            else if (recent == ButtonState.Pressed)
                MouseEvent(this, new LowInputEventArgs(0, button, InputState.Released, new Vector2(0, 0)));
        }
    }
}
