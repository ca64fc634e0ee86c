using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XnInSightFramework;

namespace TankDogs
{
    /// <summary>
    /// The level's visible ground: an entity drawing the landscape model, whose mesh "Landscape" is
    /// what picking reports when the cursor rests on the ground.
    /// </summary>
    class Terrain : Entity
    {
        private string _ModelPath;

        public Terrain(string modelPath)
        {
            _ModelPath = modelPath;
            Initialise();
        }

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            Model = ContentManagerToLoadIn.Load<Model>(_ModelPath);
            base.LoadContent(ContentManagerToLoadIn);
        }
    }
}
