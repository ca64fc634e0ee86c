using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    public static class CollisionHelper
    {
        /// <summary>
        /// The smallest box holding both boxes.
        /// </summary>
        public static BoundingBox ExtendBoundingBox(BoundingBox box, BoundingBox other)
        {
            return BoundingBox.CreateMerged(box, other);
        }
    }
}
