using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    /// <summary>
    /// A place in the level where an entity can appear
    /// </summary>
    public struct SpawnPoint
    {
        /// <summary>
        /// Plain fields in a struct, so assigning a SpawnPoint copies both vectors.
        /// </summary>
        public Vector3 Position;
        public Vector3 Orientation;
    }
}
