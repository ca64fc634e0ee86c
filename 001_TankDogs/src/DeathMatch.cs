using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    /// <summary>
    /// Every tank against every other: a shell hitting another player's tank costs it health by
    /// the shooter's damage over the target's defense; a tank at zero health dies, its killer
    /// scores and it respawns after a short delay. The first score to reach the menu's WinCrit
    /// wins.
    /// </summary>
    class DeathMatch : GameMode
    {
        private const float RespawnDelay = 3.0f;

        private int[] _Scores;
        private float[] _Health;
        private float[] _RespawnTimer;
        private int _WinCrit;
        private int _Winner = -1;
        private SpriteFont _Font;

        /// <summary>
        /// Takes the players, the level and the winning score from the game states, listens to
        /// every player's shells and tests them against the other players' tanks.
        /// </summary>
        public override void Initialise()
        {
            TDGamePlayState play = (TDGamePlayState)GameStateManager.getInstance().GamePlay;
            _Players = play.Players;
            _Level = play.CurrentLevel;
            _MenuSettings = GameStateManager.getInstance().Mainmenu.MenuSelections;
            _WinCrit = _MenuSettings.IntProperties["WinCrit"];

            _Scores = new int[_Players.Length];
            _Health = new float[_Players.Length];
            _RespawnTimer = new float[_Players.Length];
            _HudGraphics = new Dictionary<string, Texture2D>();
            _FeedbackSprites = new Dictionary<string, Animated2DObject>();

            foreach (Player shooter in _Players)
            {
                shooter.PlayerTank.Weapon.Projectiles.OnHit += OnHit;
                foreach (Player target in _Players)
                {
                    // Box level and every frame: a shell passing a tank part is caught, and the
                    // shell's own ray test then decides the hit.
                    if (target != shooter)
                        PhysicManagement.GetInstance().AddCollisionTestRule(new CollisionTestRule(target.PlayerTank.BoundingVolume,
                            shooter.PlayerTank.Weapon.Projectiles.BoundlingVolume, TestCorrectness.MeshBox, 100f));
                }
            }
        }

        public override void LoadContent()
        {
            _Font = XnInSightGame.GetInstance().EmbeddedContent.Load<SpriteFont>("F_Menu");
            foreach (string feedback in new[] { "Hit", "Kill" })
            {
                Animated2DObject sprite = new Animated2DObject("Textures\\TankDogs\\HUD\\" + feedback);
                sprite.LoadContent(XnInSightGame.GetInstance().Content);
                sprite.AddAnimationKey(0, 0, 0, 120, 60, new Vector4(1, 1, 1, 1));
                sprite.AddAnimationKey(0.8f, 0, -40, 180, 90, new Vector4(1, 1, 1, 0));
                _FeedbackSprites.Add(feedback, sprite);
            }
        }

        /// <summary>
        /// Spawns every tank at a spawn point with full health and clears the scores.
        /// </summary>
        public override void StartGame()
        {
            _Winner = -1;
            for (int i = 0; i < _Players.Length; i++)
            {
                _Scores[i] = 0;
                _RespawnTimer[i] = 0;
                Respawn(i, i);
            }
            base.StartGame();
        }

        public override void EndGame(int winner)
        {
            _Winner = winner;
            base.EndGame(winner);
        }

        private void Respawn(int player, int spawnPoint)
        {
            _Players[player].Spawn(_Level.SpawnPoints[spawnPoint % _Level.SpawnPoints.Count]);
            _Health[player] = _Players[player].PlayerTank.TankHealth;
            _Players[player].PlayerTank.LifeRing.SetSegmentsByPercent(1);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            for (int i = 0; i < _Players.Length; i++)
            {
                if (_Players[i].PlayerTank.IsAlive)
                    continue;
                _RespawnTimer[i] -= dt;
                // Respawns one spawn point further on than the last time, by the number of deaths.
                if (_RespawnTimer[i] <= 0)
                    Respawn(i, i + (int)(_GameTime / RespawnDelay));
            }
            foreach (Animated2DObject sprite in _FeedbackSprites.Values)
                sprite.Update(dt);
        }

        private void OnHit(object sender, HitEventArgs e)
        {
            Player target = OwnerOf(e.Target);
            if (target == null || target == e.Scorer || !target.PlayerTank.IsAlive || WinningCondition)
                return;

            int targetIndex = Array.IndexOf(_Players, target);
            int scorerIndex = Array.IndexOf(_Players, e.Scorer);
            _Health[targetIndex] -= e.Scorer.PlayerTank.TankDamage / target.PlayerTank.TankDefense;
            target.PlayerTank.LifeRing.SetSegmentsByPercent(_Health[targetIndex] / target.PlayerTank.TankHealth);
            Feedback("Hit", e.Scorer);

            if (_Health[targetIndex] > 0)
                return;

            target.Kill();
            _RespawnTimer[targetIndex] = RespawnDelay;
            _Scores[scorerIndex]++;
            Feedback("Kill", e.Scorer);
            PlayerScored(e.Scorer);
            PlayerKilled(target, e.Scorer);
            if (_Scores[scorerIndex] >= _WinCrit)
                EndGame(scorerIndex);
        }

        /// <summary>
        /// The player whose chassis, dog or weapon the volume belongs to, or null.
        /// </summary>
        private Player OwnerOf(AbstractBoundingVolume volume)
        {
            XnIBoundingModel model = volume as XnIBoundingModel;
            if (model == null)
                return null;
            if (model.BaseEntity is Chassis)
                return ((Chassis)model.BaseEntity).Tank.Owner;
            if (model.BaseEntity is Dog)
                return ((Dog)model.BaseEntity).Tank.Owner;
            if (model.BaseEntity is Weapon)
                return ((Weapon)model.BaseEntity).Tank.Owner;
            return null;
        }

        private void Feedback(string name, Player shown)
        {
            Viewport screen = shown.PlayerScreen;
            _FeedbackSprites[name].Play(screen.X + screen.Width / 2, screen.Y + screen.Height / 3, screen.Width / 640f);
        }

        public override void DrawScene(AbstractCamera cam, PlayerIndex player)
        {
            foreach (Player p in _Players)
                p.PlayerTank.DrawLifeRing(cam);
        }

        /// <summary>
        /// Each player's score in the corner of their screen, the hit and kill sprites, and the
        /// winner once the match is over.
        /// </summary>
        public override void DrawHud()
        {
            SpriteBatch sb = XnInSightGame.GetInstance().GlobalSpriteBatch;
            sb.Begin();
            for (int i = 0; i < _Players.Length; i++)
            {
                Viewport screen = _Players[i].PlayerScreen;
                sb.DrawString(_Font, "Score " + _Scores[i] + " / " + _WinCrit, new Vector2(screen.X + 10, screen.Y + 10), Color.White);
                if (i == _Winner)
                {
                    string text = "Player " + (i + 1) + " wins!";
                    Vector2 size = _Font.MeasureString(text);
                    sb.DrawString(_Font, text, new Vector2(screen.X + (screen.Width - size.X) / 2, screen.Y + (screen.Height - size.Y) / 2), Color.Gold);
                }
            }
            sb.End();
            foreach (Animated2DObject sprite in _FeedbackSprites.Values)
                sprite.Draw();
        }

        public override bool PlayerAllowedToShot(Player ToCheck)
        {
            return !WinningCondition && ToCheck.PlayerTank.IsAlive;
        }

        public int[] Scores
        {
            get { return _Scores; }
        }
    }
}
