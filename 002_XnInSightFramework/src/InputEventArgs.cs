/*
 * Carries the player index, input state and a two-component range value to input event handlers,
 * all filled by the constructor.
 */
using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    public class InputEventArgs : System.EventArgs
    {
        public InputState state;
        public Vector2 range;
        public PlayerIndex player;

        public InputEventArgs(PlayerIndex player, InputState state, Vector2 range)
        {
            this.player = player;
            this.state = state;
            this.range = range;
        }
    }
}
