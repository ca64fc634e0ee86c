/*
 * Keeps entities in a dictionary keyed by name and hands content loading, per-frame updates and
 * drawing on to each of them in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace XnInSightFramework
{
    /// <summary>
    /// Entities by name; loads, updates and draws them all.
    /// </summary>
    public class EntityCollection
    {
        private Dictionary<string, Entity> _collection = new Dictionary<string, Entity>();

        public void addEntity(string name, Entity entity)
        {
            // Dictionary.Add throws on a name already present, so each name can be registered only
            // once.
            _collection.Add(name, entity);
        }

        public void LoadContent(ContentManager contentManager)
        {
            foreach (Entity entity in _collection.Values)
                entity.LoadContent(contentManager);
        }

        public void update(float dt)
        {
            foreach (Entity entity in _collection.Values)
                entity.Update(dt);
        }

        public void drawEntities(AbstractCamera cam)
        {
            foreach (Entity entity in _collection.Values)
                entity.Draw(cam);
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it alter what is loaded, updated
        /// and drawn.
        /// </summary>
        public Dictionary<string, Entity> Collection
        {
            get { return _collection; }
        }
    }
}
