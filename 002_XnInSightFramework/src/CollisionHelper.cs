using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    public static class CollisionHelper
    {
        /// <summary>
        /// The smallest box holding both boxes. A default box, both corners at the origin, is
        /// where the collections start and holds nothing yet.
        /// </summary>
        public static BoundingBox ExtendBoundingBox(BoundingBox box, BoundingBox other)
        {
            if (box.Min == Vector3.Zero && box.Max == Vector3.Zero)
                return other;
            return BoundingBox.CreateMerged(box, other);
        }
    }
}
