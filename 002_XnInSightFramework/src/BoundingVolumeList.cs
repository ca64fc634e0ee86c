using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Eine einfache Liste von Muster-Bounding Boxen.
    /// </summary>
    public class BoundingVolumeList : AbstractBoundingVolumeCollection
    {
        protected List<AbstractBoundingVolume> _volumes;

        /// <summary>
        /// Liste der einzelnen Bounding Volumes.
        /// </summary>
        public List<AbstractBoundingVolume> VolumeList {get{ return _volumes; }}

        /// <summary>
        /// Neue Liste von Bounding Volumes erzeugen.
        /// </summary>
        public BoundingVolumeList()
        {
            // The collection box starts as a default box with both corners at the origin.
            _volumes = new List<AbstractBoundingVolume>();
            _collectionBox = new BoundingBox();
        }

        /// <summary>
        /// Fügt diese Boundingbox zur Liste der Bounding Volumes hinzu.
        /// </summary>
        /// <param name="newOne">New Box to add.</param>
        public void Add(AbstractBoundingVolume newOne)
        {
            _volumes.Add(newOne);
            // The collection box is extended, not rebuilt. UpdateBoundingVolume rebuilds it.
            _collectionBox = CollisionHelper.ExtendBoundingBox(_collectionBox, newOne.GetSurroundingBox());
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        public override void UpdateBoundingVolume()
        {
            // Each child is updated before its box is read. Otherwise the collection box would use
            // the child's old box.
            _collectionBox = new BoundingBox();
            foreach (AbstractBoundingVolume vol in VolumeList)
            {
                vol.UpdateBoundingVolume();
                _collectionBox = CollisionHelper.ExtendBoundingBox(_collectionBox, vol.GetSurroundingBox());
            }
        }

        public override void RemoveIntersection(AbstractBoundingVolume toRemove)
        {
            foreach (AbstractBoundingVolume volume in _volumes)
            {
                volume.RemoveIntersection(toRemove);
            }
        }
        public override void RemoveIntersection(BoundingVolumeList toRemove)
        {
            foreach (AbstractBoundingVolume volume in _volumes)
            {
                foreach (AbstractBoundingVolume otherVolume in toRemove.VolumeList)
                {
                    volume.RemoveIntersection(otherVolume);
                }
            }
        }
        public override void RemoveIntersection(BoundingVolumeTree toRemove)
        {
            toRemove.RemoveIntersection(this);
        }
        /// <param name="otherOne">Other Box, where "this" should be compared against.</param>
        /// <returns>If both boxes intersect.</returns>
        public override bool Intersects(AbstractBoundingVolume volume, TestCorrectness correctness)
        {
            // With collisions disabled, nothing ever intersects this list.
            if (!_collisionEnable)
                return false;
            // If the volume misses the whole collection, stored intersections with it are cleared
            // in every child.
            if (!volume.Intersects(_collectionBox, correctness))
            {
                RemoveIntersection(volume);
                return false;
            }
            bool intersects = false;
            foreach (AbstractBoundingVolume vol in VolumeList)
            {
                // The loop does not stop at the first hit, so every child's Intersects runs.
                intersects = vol.Intersects(volume, correctness) ? true : intersects;
            }
            return intersects;
        }

        /// <summary>
        /// In case of this object is not a box.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <returns></returns>
        public override bool Intersects(BoundingVolumeList otherOne, TestCorrectness correctness)
        {
            // With collisions disabled on either list, nothing intersects.
            if (!_collisionEnable || !otherOne.CollisionEnable)
                return false;
            if (!_collectionBox.Intersects(otherOne.TopLevelBox))
            {
                // On a miss, intersections between every pair of children in the two lists are
                // cleared.
                RemoveIntersection(otherOne);
                return false;
            }
            bool intersects = false;
            foreach (AbstractBoundingVolume volume in VolumeList)
            {
                foreach (AbstractBoundingVolume otherVolume in otherOne.VolumeList)
                {
                    intersects = volume.Intersects(otherVolume, correctness) ? true : intersects;
                }
            }
            return intersects;
        }
        /// <summary>
        /// In case of this object is not a box.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <returns></returns>
        public override bool Intersects(BoundingVolumeTree volumeTree, TestCorrectness correctness)
        {
            return volumeTree.Intersects(this, correctness);
        }

        /// <summary>
        /// In case of this object is not a box.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <returns></returns>
        public override RayCastResult Intersects(RayCastResult pickingValues)
        {
            RayCastResult minHit = new RayCastResult();
            RayCastResult currentHit = null;
            foreach (AbstractBoundingVolume volume in VolumeList)
            {
                currentHit = volume.Intersects(pickingValues);
                if (currentHit != null)
                {
                    if (minHit.Distance == 0 || minHit.Distance > currentHit.Distance)
                    {
                        // A child may return the caller's pickingValues object, which the next
                        // child overwrites, so the values are copied.
                        minHit.CopyValuesFrom(currentHit);
                    }
                }
            }
            // A Distance of 0 means no child reported a hit.
            if (minHit.Distance == 0)
            {
                return null;
            }
            return minHit;          
        }

        public override bool ContainsBoundingVolume(AbstractBoundingVolume toCheck)
        {
            // Only direct children are checked, not volumes inside nested collections.
            return _volumes.Contains(toCheck);
        }

        /// <summary>
        /// Zeichnet jedes einzelne Volumen in Liste und deren umgebende Box.
        /// </summary>
        public override void Draw(AbstractCamera cam)
        {
            foreach (AbstractBoundingVolume volume in _volumes)
            {
                volume.Draw(cam);
            }
            DebugDraw.DrawBox(cam, TopLevelBox, Color.White.ToVector4());
        }
    }
}
