using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    /// <summary>
    /// One ControlUnit per connected gamepad, then one keyboard-and-mouse unit on the next player
    /// index. Layout of the keyboard unit: arrows for the d-pad, Enter for A, Backspace for B,
    /// Escape for Back, Tab for Start, W/A/S/D for the stick the mouse does not drive, the mouse
    /// for the other one, right mouse button or Space for the right trigger and left mouse button
    /// or Left Shift for the left trigger.
    /// </summary>
    public class ControlManager
    {
        private static ControlManager Instance;

        private List<ControlUnit> _units = new List<ControlUnit>();
        private bool _mouseLock;

        public static ControlManager getInstance()
        {
            if (Instance == null)
                Instance = new ControlManager();
            return Instance;
        }

        private ControlManager()
        {
            for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
            {
                if (GamePad.GetState(i).IsConnected)
                    _units.Add(new ControlUnit(i));
            }
            if (_units.Count < 4)
            {
                _units.Add(new ControlUnit((PlayerIndex)_units.Count,
                    Keys.Left, Keys.Right, Keys.Up, Keys.Down,
                    Keys.Enter, Keys.Back, Keys.R, Keys.T,
                    Keys.Q, Keys.E, Keys.Tab, Keys.Escape,
                    Keys.LeftControl, Keys.RightControl, Keys.Home,
                    Keys.LeftShift, Keys.Space,
                    Keys.A, Keys.D, Keys.W, Keys.S));
            }
        }

        /// <summary>
        /// Each unit is updated once a frame.
        /// </summary>
        public void Update(float dt)
        {
            foreach (ControlUnit unit in _units)
                unit.Update(dt);
        }

        public int NumberOfPlayers
        {
            get { return _units.Count; }
        }

        public ControlUnit PlayerControls(PlayerIndex player)
        {
            return _units[(int)player];
        }

        /// <summary>
        /// While set, the mouse is held in the window and its movement drives the stick.
        /// </summary>
        public bool MouseLock
        {
            get { return _mouseLock; }
            set { _mouseLock = value; }
        }
    }
}
