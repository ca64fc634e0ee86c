/*
 * Entity that draws the embedded "fighter" model with a fixed grey material, placed at (-150, 0,
 * 350) and scaled by ten, all set up in LoadContent before the base class loads; update and unload
 * do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace XnInSightFramework
{
    public class Ship : Entity
    {
        #region Constructor

        public Ship()
        {
            Initialise();
        }
        #endregion

        #region Virtual Method Implementations
        public override void Initialise()
        {
            base.Initialise();
        }

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {

            Model = XnInSightGame.GetInstance().EmbeddedContent.Load<Model>("fighter");


            // Low ambient, mid-grey diffuse and brighter specular, each with alpha 1, and
            // shininess 0.5.
            Material = new Material(
                new Vector4(0.05f, 0.05f, 0.05f, 1f),
                new Vector4(0.3f, 0.3f, 0.3f, 1.0f),
                new Vector4(0.6f, 0.6f, 0.6f, 1.0f),
                0.5f,
                null,
                null);


            Position = new Vector3(-150.0f, 0.0f, 350.0f);
            WorldMatrix *= Matrix.CreateScale(10.0f);
            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void UnloadContent()
        {
        }

        public override void Update(float dt)
        {

        }
        #endregion
    }
}
