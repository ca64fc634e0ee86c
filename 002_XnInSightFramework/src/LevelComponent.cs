using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// This class represents a piecec of static geometries on screen.
    /// </summary>
    public class LevelComponent : Entity
    {
        protected string               _ModelPath;
        protected TestCorrectness      _CollisionTestMethod;

        /// <summary>
        /// Initialize the level component
        /// </summary>
        /// <param name="ModelPath">Path to the model</param>
        /// <param name="CollisionTestMethod">Method how to do the collision tests</param>
        public LevelComponent(string ModelPath, TestCorrectness CollisionTestMethod)
        {
            // Both fields are assigned before Initialise, so they are already set if it reads
            // them.
            this._ModelPath = ModelPath;
            this._CollisionTestMethod = CollisionTestMethod;
            Initialise();
        }
       
        /// <summary>
        /// Load the model if not already loaded
        /// </summary>
        /// <param name="ContentManagerToLoadIn">The preloaded model if exists or null if not</param>
        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            // A Model assigned before loading is kept; _ModelPath is used only when Model is null.
            // Base loading runs afterwards so it sees the model.
            if (Model == null) { Model = ContentManagerToLoadIn.Load<Model>(_ModelPath); }
            base.LoadContent(ContentManagerToLoadIn);
        }

        /// <summary>
        /// Accessor of the testcorrectness for colission detection
        /// </summary>
        public TestCorrectness CollisionTestMethod { get { return _CollisionTestMethod; } }
    }
}
