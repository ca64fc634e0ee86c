/*
 * A ring model that spins about its Y axis and draws only some of its meshes, so it can show a
 * fraction, such as remaining life, as a count of segments. SetSegmentsByPercent maps a fraction
 * onto the 18 possible segments, and Draw renders that many meshes in model order.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    class LifeRing : Entity
    {
        private int _SegmentsToDraw;
        /// <summary>
        /// Spin built up over frames, applied in model space before the entity's world matrix.
        /// </summary>
        private Matrix _extraRotation = Matrix.Identity;

        public LifeRing()
            : base()
        {           
        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager ContentManagerToLoadIn)
        {
            this.Model = ContentManagerToLoadIn.Load<Model>("Models//LifeCircle");

            float shineness = 0.005f;
            Material = new Material(new Vector4(0f, 0f, 0f, 0f),
                new Vector4(0.6f, 0.05f, 0.05f, shineness),
                new Vector4(0f, 0f, 0f, 0f),
                5,
                null, null);

            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }
      
        public override void Update(float dt)
        {
            // Rotates at 1 radian per second about Y; the negative sign sets the direction.
            this._extraRotation *= Matrix.CreateRotationY(-dt);
            base.Update(dt);
        }

        public override void Draw(AbstractCamera cam)
        {
            ForwardRenderer.GetInstance().Shader = Shader;

            if (ForwardRenderer.GetInstance().ShaderNeedsMaterial)
            {
                Shader.SetMaterialToUse(this.Material);
            }

            // Spin, then orientation, then translation to Position, so the ring spins in place
            // about its own axis.
            Matrix worldMatrix = this._extraRotation * WorldMatrix * Matrix.CreateTranslation(Position);

            ForwardRenderer.GetInstance().Beginn();

            int meshNr = 0;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                // Draws only the first _SegmentsToDraw meshes: 0 draws none, and a value at or
                // above the mesh count draws all of them.
                if (meshNr == this._SegmentsToDraw)
                    break;

                // update shader stuff
                Shader.World = Bones[mesh.ParentBone.Index] * worldMatrix;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    ForwardRenderer.GetInstance().DrawModelMeshPartColorPass(mesh, part, Position, 0f);
                }
                meshNr++;
            }
            ForwardRenderer.GetInstance().End();

            if (XnInSightGame.GetInstance().DebugFlag == true)
            { BoundingVolume.Draw(cam); }
        }

        public void SetSegmentsByPercent(float percent)
        {
            if (0 > percent)
                percent = 0;
            if (percent > 1)
                percent = 1;
            // Clamps the fraction to 0..1 and rounds up, so 0.5 gives 9 segments and 0.01 gives 1;
            // any positive fraction shows at least one segment.
            this._SegmentsToDraw = (int)Math.Ceiling(this.MaxSegments * percent);
        }

        /// <summary>
        /// Unlike SetSegmentsByPercent, this setter does not clamp the value.
        /// </summary>
        public int SegmentsToDraw
        {
            get { return this._SegmentsToDraw; }
            set { this._SegmentsToDraw = value; }
        }

        public int MaxSegments
        {
            // A fixed count that is not read from the model.
            get { return 18; }
        }
    }
}
