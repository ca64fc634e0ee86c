/*
 * Builds a tank for one player from the main menu choices stored under that player's number, and
 * holds its chassis, dog and weapon. Spawn, Kill, LoadContent, UnloadContent, Update and Draw each
 * pass on to these three parts in the same order, so the dog sees the chassis's new state and the
 * weapon sees the dog's. A bounding-volume tree gathers the three parts' volumes after their
 * content loads and is switched on and off with spawning and death. Speed, damage, defense and
 * health are a base value times each part's multiplier.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    enum LabradorColor
    {
        White, Beige, Brown, Black
    }

    class Tank
    {
        /// <summary>
        /// Owner must be set before the parts are built, since their constructors read it, as the
        /// Cannon does for its projectiles.
        /// </summary>
        Player _owner;
        Chassis _chassis;
        Dog _dog;
        Weapon _weapon;
        BoundingVolumeTree _boundingVolume;
        bool _isAlive;

        protected Vector3 velocity;
        protected LifeRing _lifeRing;

        //stats
        private float baseSpeed = 200f;
        private float baseDamage = 1f;
        private float baseDefense = 1f;
        private float baseHealth = 50f;


        public Tank(Player owner)
        {
            Owner = owner;
            velocity = new Vector3();
            // Each menu choice is read with a key of the player number plus a suffix, so every
            // player has their own set of selections.
            string chassisSelected = GameStateManager.getInstance().Mainmenu.MenuSelections.StringProperties[_owner.PlayerNumber.ToString() + "-Chassis"];
            string dog = GameStateManager.getInstance().Mainmenu.MenuSelections.StringProperties[_owner.PlayerNumber.ToString() + "-Dog"];
            string dogColor = GameStateManager.getInstance().Mainmenu.MenuSelections.StringProperties[_owner.PlayerNumber.ToString() + "-DogColor"];
            string weapon = GameStateManager.getInstance().Mainmenu.MenuSelections.StringProperties[_owner.PlayerNumber.ToString() + "-Weapon"];
            // Any color string other than Black, White or Brown, including Beige, leaves the dog
            // Beige.
            LabradorColor color = LabradorColor.Beige;
            if (dogColor == "Black")
                color = LabradorColor.Black;
            if (dogColor == "White")
                color = LabradorColor.White;
            if (dogColor == "Brown")
                color = LabradorColor.Brown;

            // "Buggy" selects the buggy chassis, and any other value falls back to chains.
            switch (chassisSelected)
            {
                case "Buggy":
                    Chassis = new Buggy(this);
                    break;
                default:
                    Chassis = new Chains(this);
                    break;
            }
            Dog = new Labrador(this, color);
            Weapon = new Cannon(this);
            _boundingVolume = new BoundingVolumeTree();
            _lifeRing = new LifeRing();
        }

        /// <summary>
        /// The alive flag is set first, and collision is turned back on after each part has handled
        /// the spawn point.
        /// </summary>
        public void Spawn(SpawnPoint spawnPoint)
        {
            IsAlive = true;
            Chassis.OnSpawn(spawnPoint);
            Dog.OnSpawn(spawnPoint);
            Weapon.OnSpawn(spawnPoint);
            _boundingVolume.CollisionEnable = true;
        }

        /// <summary>
        /// Turning collision off keeps a dead tank from being hit, and Draw then skips its parts.
        /// </summary>
        public void Kill()
        {
            IsAlive = false;
            Chassis.OnKill();
            Dog.OnKill();
            Weapon.OnKill();
            _boundingVolume.CollisionEnable = false;
        }

        public void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            this.Chassis.LoadContent(ContentManagerToLoadIn);
            this.Dog.LoadContent(ContentManagerToLoadIn);
            this.Weapon.LoadContent(ContentManagerToLoadIn);
            // The parts' bounding volumes are added only after their LoadContent, since the
            // volumes come from the loaded models.
            _boundingVolume.Add(new BoundingVolumeTree(Chassis.BoundingVolume));
            _boundingVolume.Add(new BoundingVolumeTree(Dog.BoundingVolume));
            _boundingVolume.Add(new BoundingVolumeTree(Weapon.BoundingVolume));

            ControlManager cm = ControlManager.getInstance();
            //add input handlers here
            cm.PlayerControls(this.Owner.PlayerNumber).onLeftThumbStick += new ControlUnit.onLeftThumbStickHandler(this.OnMovementInput);
            _lifeRing.LoadContent(ContentManagerToLoadIn);
        }

        public void UnloadContent()
        {
            this.Chassis.UnloadContent();
            this.Dog.UnloadContent();
            this.Weapon.UnloadContent();
            _lifeRing.UnloadContent();

            ControlManager cm = ControlManager.getInstance();
            // Removal works with a new delegate because delegates compare equal when target and
            // method match.
            cm.PlayerControls(this.Owner.PlayerNumber).onLeftThumbStick -= new ControlUnit.onLeftThumbStickHandler(this.OnMovementInput);
        }

        public void Update(float dt)
        {
            // Order matters: Cannon.Update reads the dog's world matrix, so the dog updates before
            // the weapon. The bounding volume updates after all three so it follows their new
            // poses.
            this.Chassis.Update(dt);
            this.Dog.Update(dt);
            this.Weapon.Update(dt);
            _boundingVolume.UpdateBoundingVolume();

            // The life ring follows the player's position and the chassis orientation, which are
            // taken after the chassis update.
            _lifeRing.Position = _owner.PlayerPosition;
            _lifeRing.WorldMatrix = _chassis.WorldMatrix;

            _lifeRing.Update(dt);
        }

        public void Draw(AbstractCamera cam)
        {
            if (_isAlive)
            {
                Chassis.Draw(cam);
                Dog.Draw(cam);
                Weapon.Draw(cam);
            }

            // Debug bounding volumes are drawn even for a dead tank.
            if (XnInSightGame.GetInstance().DebugFlag)
            {
                _boundingVolume.Draw(cam);
            }
        }

        public void DrawLifeRing(AbstractCamera cam)
        {
            if(_isAlive)
                _lifeRing.Draw(cam);
        }

        /// <summary>
        /// Stick input is ignored while dead or paused; otherwise its range goes straight to the
        /// chassis.
        /// </summary>
        private void OnMovementInput(Object sender, InputEventArgs ie)
        {
            if (!_isAlive)
                return;
            // Check if the game is not paused
            if (((TDGamePlayState)GameStateManager.getInstance().GamePlay).Pause)
            {
                return;
            }
            this.Chassis.Move(ie.range);
        }

        public Player Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public BoundingVolumeTree BoundingVolume
        {
            get
            {
                return _boundingVolume;
            }
        }

        public bool IsAlive
        {
            get
            {
                return _isAlive;
            }
            set
            {
                _isAlive = value;
            }
        }

        public float TankSpeed
        {
            // For example, multipliers of 1.2, 1.0 and 0.5 give 200 × 0.6 = 120. The getter
            // recomputes on each read, so part changes show up at once.
            get { return baseSpeed * this.Chassis.SpeedMultiplier * this.Dog.SpeedMultiplier * this.Weapon.SpeedMultiplier; }
        }

        public float TankDamage
        {
            get { return baseDamage * this.Chassis.DamageMultiplier * this.Dog.DamageMultiplier * this.Weapon.DamageMultiplier; }
        }
        public float TankDefense
        {
            get { return baseDefense * this.Chassis.DefenseMultiplier * this.Dog.DefenseMultiplier * this.Weapon.DefenseMultiplier; }
        }
        public float TankHealth
        {
            get { return baseHealth * this.Chassis.HealthMultiplier * this.Dog.HealthMultiplier * this.Weapon.HealthMultiplier; }
        }

        public Chassis Chassis
        {
            get { return _chassis; }
            set { _chassis = value; }
        }
        public Dog Dog
        {
            get { return _dog; }
            set { _dog = value; }
        }

        public Weapon Weapon
        {
            get { return _weapon; }
            set { _weapon = value; }
        }

        public Vector3 Velocity
        {
            get { return this.velocity; }
            set { this.velocity = value; }
        }

        public LifeRing LifeRing { get { return _lifeRing; } }
    }
}
