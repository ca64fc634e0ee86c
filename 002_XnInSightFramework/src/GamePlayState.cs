/*
 * Defines a game state that adds no behavior beyond what GameState provides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XnInSightFramework
{
    public class GamePlayState : GameState 
    {
        /// <summary>
        /// Passes the name and manager straight to the GameState constructor and does nothing else.
        /// </summary>
        public GamePlayState (string name, GameStateManager gameStateManager) : 
            base (name, gameStateManager) 
        {

        }
    }
}
