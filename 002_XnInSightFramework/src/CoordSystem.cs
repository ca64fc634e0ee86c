/*
 * Entity that places the embedded "coords" model 300 units up the Y axis, fills its absolute bone
 * transforms and draws it with the first standard material; update and unload do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XnInSightFramework
{
    public class CoordSystem : Entity
    {
        #region Constructor
        public CoordSystem()
        {
            Initialise();
        }
        #endregion

        public override void Initialise()
        {
            base.Initialise();
            Position = new Vector3(0.0f, 300.0f, 0.0f);
        }

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            Model = XnInSightGame.GetInstance().EmbeddedContent.Load<Model>("coords");
            Bones = new Matrix[Model.Bones.Count];
            // The array is sized to the model's bone count first so CopyAbsoluteBoneTransformsTo
            // has a slot for every bone.
            Model.CopyAbsoluteBoneTransformsTo(Bones);

            Material = Material.StandardMaterials[0];

            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void UnloadContent()
        {
        }

        public override void Update(float dt)
        {

        }
    }
}
