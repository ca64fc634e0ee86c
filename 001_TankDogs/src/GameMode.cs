/*
 * Abstract base for a match's rules: subclasses supply setup, scene and HUD drawing and the
 * shooting check. This base tracks elapsed time and a finished flag and raises events at start,
 * end, score and kill. StartGame clears the flag and EndGame sets it, so WinningCondition reads
 * true only between an EndGame and the next StartGame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using XnInSightFramework;

namespace TankDogs
{
    abstract class GameMode
    {
        protected Player[] _Players;
        protected MenuSelections _MenuSettings;
        protected Level _Level;

        protected Dictionary<string, Texture2D> _HudGraphics;
        protected Dictionary<string, Animated2DObject> _FeedbackSprites;

        private bool _WinningCondition;
        protected float _GameTime;

        public abstract void Initialise();
        public abstract void LoadContent();

        public event EventHandler<GenericEventArgs<Player>> OnPlayerScored;
        public event EventHandler<GenericEventArgs<Player>> OnPlayerKilled;
        public event EventHandler<EventArgs> OnStart;
        public event EventHandler<GenericEventArgs<int>> OnEnd;

        public abstract void DrawScene(AbstractCamera cam, PlayerIndex player);
        public abstract void DrawHud();
        public abstract bool PlayerAllowedToShot(Player ToCheck);

        public virtual void Update(float dt)
        {
            // Accumulates seconds across calls; nothing here resets it, StartGame included.
            _GameTime += dt;
        }

        public bool WinningCondition { get { return _WinningCondition; } }

        public virtual void StartGame()
        {
            _WinningCondition = false;

            // Each event is checked for null, so a mode with no listeners raises nothing.
            if (OnStart != null)
                OnStart(this, new EventArgs());
        }

        public virtual void EndGame(int winner)
        {
            _WinningCondition = true;

            if (OnEnd != null)
                OnEnd(this, new GenericEventArgs<int>(winner));
        }

        protected virtual void PlayerScored(Player Scored)
        {
            if (OnPlayerScored != null)
                OnPlayerScored(this, new GenericEventArgs<Player>(Scored));
        }

        protected virtual void PlayerKilled(Player KilledPlayer, Player By)
        {
            // The event carries only the killed player; the By argument is not passed on.
            if (OnPlayerKilled != null)
                OnPlayerKilled(this, new GenericEventArgs<Player>(KilledPlayer));
        }
    }
}
