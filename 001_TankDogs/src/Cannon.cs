/*
 * Aims and places a tank's cannon model every frame. Update puts the weapon at the dog's weapon
 * point and turns the target direction into the dog's frame. It then clamps the pitch and writes
 * two bone transforms: the barrel turns fully toward the target, while the base turns only about
 * the vertical axis. LoadContent must run before Update, because Update rebuilds both bones from
 * the rest poses that LoadContent saves. The muzzle point and direction that result are stored in
 * firePosition and fireDirection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    class Cannon : Weapon
    {
        private Matrix originalCannonMatrix;
        private Matrix originalBase2Matrix;
        /// <summary>
        /// Muzzle offset in the barrel bone's own space; Update carries it through the barrel bone,
        /// the world matrix and the weapon position to get the world-space fire point.
        /// </summary>
        private Vector3 _firePositionLocal = new Vector3(0f, 3.5f, -14.5f);
        /// <summary>
        /// Extra height added to the chassis dog point plus dog weapon point when finding the pivot
        /// the cannon sits on.
        /// </summary>
        private Vector3 _fineTunePositionOffset = new Vector3(0f, 10f, 0f);

        public Cannon(Tank tank) : base(tank)
        {
            _DamageMultiplier = 1.0f;
            _DamageMultiplier = 10.0f;
            this.fireDelay = 0.5f;
            this._projectiles = new CannonProjectiles(10, tank.Owner);

            Initialise();
        }

        public override void Initialise()
        {
            base.Initialise();
        }
        
        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            this.Model = ContentManagerToLoadIn.Load<Model>(@"Models\TankDogs\Weapons\Cannon");
            this.Material = new Material(
                new Vector4(0.05f, 0.05f, 0.05f, 1f),
                ContentManagerToLoadIn.Load<Texture2D>(@"Textures\TankDogs\Weapons\Cannon"),
                ContentManagerToLoadIn.Load<Texture2D>(@"Textures\TankDogs\Weapons\Cannon_specular"),
                 20, null, null);
            this.Position = this._tank.Owner.PlayerPosition ;
            base.LoadContent(ContentManagerToLoadIn);

            // Rest poses of both bones, read once after the bones are loaded. Update multiplies
            // each frame's rotation onto these rather than onto last frame's bones, so turns do
            // not pile up from frame to frame.
            originalCannonMatrix = this.Bones[this.Model.Meshes["Cannon"].ParentBone.Index];
            originalBase2Matrix = this.Bones[this.Model.Meshes["CannonBase2"].ParentBone.Index];
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            this.WorldMatrix = Matrix.Identity;
            this.WorldMatrix = this.WorldMatrix * this._tank.Dog.WorldMatrix;
            // Pivot in world orientation, then offset by the player position to give the cannon's
            // position.
            Vector3 pivotPosition = Vector3.Transform(this._tank.Chassis.DogPoint + this._tank.Dog.WeaponPoint + this._fineTunePositionOffset, this.WorldMatrix);
            this.Position = this._tank.Owner.PlayerPosition + pivotPosition;

            // The target direction is moved into the dog's frame, so the clamps below act as pitch
            // and sideways limits relative to the tank.
            Vector3 angle = this.Target - this.Position;
            angle = Vector3.Transform(angle, Matrix.Invert(this.WorldMatrix));
            angle.Normalize();
            // In front (negative Z) and within 0.75 sideways, the lowest allowed Y rises toward
            // the centre line. At X = 0.25 the floor is -0.15 + 0.5 × 0.5 = 0.1, at X = 0 it is
            // 0.225, and at |X| = 0.75 it meets the general floor of -0.15.
            if (angle.Z < 0 && System.Math.Abs(angle.X) < 0.75f && angle.Y < -0.15f + (0.75f - System.Math.Abs(angle.X)) * 0.5f)
                angle.Y = -0.15f + (0.75f - System.Math.Abs(angle.X)) * 0.5f;
            // The general pitch window keeps Y between -0.15 and 0.60 on the unit vector;
            // renormalizing afterwards shifts the final angle slightly.
            if (angle.Y < -0.15f)
                angle.Y = -0.15f;
            if (angle.Y > 0.60f)
                angle.Y = 0.60f;
            // A target straight above or below gives no heading, so the barrel keeps facing
            // forward; the cross product with Up below would break down otherwise.
            if (angle.X == 0.0f && angle.Z == 0.0f)
                angle.Z = -1.0f;
            angle.Normalize();
            Matrix m = Matrix.Identity;
            m.Forward = angle;
            // The barrel frame is built from the aim vector with world Up as reference, so it
            // carries both yaw and pitch.
            m.Right = Vector3.Normalize(Vector3.Cross(angle, Vector3.Up));
            m.Up = Vector3.Normalize(Vector3.Cross(m.Right, angle));
            this.Bones[this.Model.Meshes["Cannon"].ParentBone.Index] = this.originalCannonMatrix * m;

            // Dropping Y keeps only the heading, so the base turns flat about the vertical axis
            // while only the barrel tilts.
            angle.Y = 0.0f;
            angle.Normalize();
            m = Matrix.Identity;
            m.Forward = angle;
            m.Right = Vector3.Normalize(Vector3.Cross(angle, Vector3.Up));
            m.Up = Vector3.Up;
            this.Bones[this.Model.Meshes["CannonBase2"].ParentBone.Index] = this.originalBase2Matrix * m;

            // The muzzle point follows the posed barrel bone, so shots start at the barrel tip.
            // The direction is measured from there to the target, not from the pivot.
            this.firePosition = Vector3.Transform(this._firePositionLocal,(this.Bones[this.Model.Meshes["Cannon"].ParentBone.Index] * this.WorldMatrix) * Matrix.CreateTranslation(this.Position));
            this.fireDirection = Vector3.Normalize(this.Target - this.firePosition);
        }

        public override void Draw(AbstractCamera cam)
        {
            base.Draw(cam);
            this.Projectiles.Draw(cam);
        }
    }
}
