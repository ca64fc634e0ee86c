using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Wraps an XNA BoundingBox for the collision and picking system.
    /// </summary>
    public class XnIBoundingBox : AbstractBoundingVolume
    {   
        private BoundingBox box;

        //Constructors
        /// <summary>
        /// Creates a new empty boundingbox
        /// </summary>
        public XnIBoundingBox() : base() {
            // The default XNA box has Min and Max both at the origin.
            box = new BoundingBox();
        }

        /// <summary>
        /// Creates a new boundingbox
        /// </summary>
        /// <param name="min">Minimum point of the boundingbox</param>
        /// <param name="max">Maximum point of the boundingbox</param>
        public XnIBoundingBox(Vector3 min, Vector3 max) {
            box = new BoundingBox(min, max);
        }

        //Static methods
        /// <summary>
        /// Creates the smallest boundingbox that contains all given points
        /// </summary>
        /// <param name="points">Points the boundingbox has to contain</param>
        /// <returns>The boundingbox around the points</returns>
        public static XnIBoundingBox CreateFromPoints(IEnumerable<Vector3> points) {
            XnIBoundingBox result = new XnIBoundingBox();
            result.box = BoundingBox.CreateFromPoints(points);
            return result;
        }

        /// <summary>
        /// Get the points of the boundingbox
        /// </summary>
        /// <returns>All 8 Points of the boundingbox</returns>
        public Vector3[] GetCorners() {
            return box.GetCorners();
        }

        /// <summary>
        /// Get the points of the boundingbox
        /// </summary>
        /// <param name="corners">Array to put the points in, array has to be at least size 8!</param>
        public void GetCorners(Vector3[] corners) {
            // The array must hold at least 8 elements.
            box.GetCorners(corners);
        }

        //Normal methods
        //For Collisions
        protected override bool Intersects(XnIBoundingBox otherOne, TestCorrectness correctness) {
            // For box and sphere tests, correctness is ignored and the plain volume test is used.
            return Volume.Intersects(otherOne.Volume);
        }

        protected override bool Intersects(XnIBoundingSphere otherOne, TestCorrectness correctness) {
            return Volume.Intersects(otherOne.Volume);
        }

        protected override bool Intersects(XnIBoundingModel otherOne, TestCorrectness correctness) {
            // The model decides how to use correctness. Casting both sides to
            // AbstractBoundingVolume calls the base-typed overload rather than this one.
            return ((AbstractBoundingVolume)otherOne).Intersects((AbstractBoundingVolume)this, correctness);
        }

        ////--- Für alle Standard-Typen
        public override bool Intersects(BoundingBox otherOne, TestCorrectness correctness) {
            return Volume.Intersects(otherOne);
        }
        
        public override bool Intersects(BoundingSphere otherOne, TestCorrectness correctness) {
            return Volume.Intersects(otherOne);
        }

        public override RayCastResult Intersects(RayCastResult pickingValue) {
            // Volumes the picking camera does not see are skipped before the ray test.
            if (!IsSeeByCamera(pickingValue)) { return null; }
            
            Nullable<float> dist = Volume.Intersects(pickingValue.TestRay);
            if (!dist.HasValue) { return null; }

            // The hit distance along the ray is written into the same result object, which is then
            // returned.
            pickingValue.Distance = (float)dist;
            pickingValue.BoundingVolume = this;
            return pickingValue;
        }
        
        public override PlaneIntersectionType Intersects(Plane otherOne) {
            return Volume.Intersects(otherOne);
        }


        //Others
        public override BoundingBox GetSurroundingBox() {
            // BoundingBox is a struct, so callers get a copy and cannot change this box through
            // it.
            return box;
        }

        public override void Draw(AbstractCamera cam) {
            Vector4 color;
            if (PhysicManagement.GetInstance().CheckIntersectionsExist(this))
                color = XnIBoundingModel.BBColorIntersection.ToVector4();
            else
                color = XnIBoundingModel.BBColorNoIntersection.ToVector4();
            // Debug colour shows whether the physics manager currently reports an intersection for
            // this volume.
            DebugDraw.DrawBox(cam, box, color);
        }

        //Accessors
        /// <summary>
        /// The minimum point of the boundingbox
        /// </summary>
        public Vector3 Min
        {
            get { return box.Min; }
            // Stored as given; the box tests assume Min <= Max on every axis.
            set { box.Min = value; }
        }

        /// <summary>
        /// The maximum point of the boundingbox
        /// </summary>
        public Vector3 Max
        {
            get { return box.Max; }
            set { box.Max = value; }
        }

        /// <summary>
        /// The encapsuled boundingbox
        /// </summary>
        public BoundingBox Volume { get { return box; } }
    }
}
