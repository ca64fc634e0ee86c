using System;
using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    /// <summary>
    /// A class which represents a boundingsphere.
    /// </summary>
    public class XnIBoundingSphere : AbstractBoundingVolume
    {
        /// <summary>
        /// The encapsuled boundingsphere.
        /// </summary>
        BoundingSphere sphere;

        /// <summary>
        /// The X-component of the sphere's center.
        /// </summary>
        public float CenterX
        {
            get { return sphere.Center.X; }
            // Writes the sphere directly, unlike Center, which goes through base.Translate.
            set { sphere.Center.X = value; }
        }

        /// <summary>
        /// The Y-component of the sphere's center.
        /// </summary>
        public float CenterY
        {
            get { return sphere.Center.Y; }
            set { sphere.Center.Y = value; }
        }

        /// <summary>
        /// The Z-component of the sphere's center.
        /// </summary>
        public float CenterZ
        {
            get { return sphere.Center.Z; }
            set { sphere.Center.Z = value; }
        }

        /// <summary>
        /// 'new' hides the base member, so a base-typed reference does not reach it. The setter
        /// translates by the difference: (1,2,3) set to (4,2,3) translates by (3,0,0).
        /// </summary>
        public new Vector3 Center
        {
            get { return sphere.Center; }
            set { base.Translate(value - sphere.Center);}
        }

        /// <summary>
        /// The radius of the sphere.
        /// </summary>
        public float Radius
        {
            get { return sphere.Radius; }
            // Stored as given, without any range check.
            set { sphere.Radius = value; }
        }

        /// <summary>
        /// The encapsuled boundingbox.
        /// </summary>
        public BoundingSphere Volume { get { return sphere; } }

        /// <summary>
        /// Creates a new boundingbox.
        /// </summary>
        /// <param name="center">Center point of the sphere.</param>
        /// <param name="radius">Radius of the sphere.</param>
        public XnIBoundingSphere(Vector3 center, float radius) : base() {
            sphere = new BoundingSphere(center, radius);
        }

        /// <summary>
        /// Test two boundingsphere for intersection.
        /// </summary>
        /// <param name="otherOne">Boundingsphere to test intersection with.</param>
        /// <param name="correctness">Degree of accuracy for intersecton testing. – Not used in this overload.</param>
        /// <returns>True if the two boundingspheres are intersection otherwise false.</returns>
        protected override bool Intersects(XnIBoundingSphere otherOne, TestCorrectness correctness) {
            // Anything but Disjoint counts as a hit, so touching, overlap and full containment all
            // return true.
            return sphere.Contains(otherOne.Volume) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Test two boundingsphere for intersection.
        /// </summary>
        /// <param name="otherOne">Boundingbox to test intersection with.</param>
        /// <param name="correctness">Degree of accuracy for intersecton testing. – Not used in this overload.</param>
        /// <returns>True if the boundingsphere and boundingbox are intersection otherwise false.</returns>
        public override bool Intersects(BoundingBox otherOne, TestCorrectness correctness) {
            // correctness is ignored; the exact sphere-box test is always used.
            return sphere.Intersects(otherOne);
        }

        /// <summary>
        /// Test two boundingsphere for intersection.
        /// </summary>
        /// <param name="otherOne">Boundingsphere to test intersection with.</param>
        /// <param name="correctness">Degree of accuracy for intersecton testing. – Not used in this overload.</param>
        /// <returns>True if the two boundingspheres are intersection otherwise false.</returns>
        public override bool Intersects(BoundingSphere otherOne, TestCorrectness correctness) {
            return sphere.Contains(otherOne) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Test the boundingsphere against a plane.
        /// </summary>
        /// <param name="otherOne">Plane to test intersection against.</param>
        /// <returns>The type of intersection.</returns>
        public override PlaneIntersectionType Intersects(Plane otherOne)
        {
            return sphere.Intersects(otherOne);
        }

        public override RayCastResult Intersects(RayCastResult pickingValue) {
            if (!IsSeeByCamera(pickingValue)) { return null; }

            Nullable<float> dist = sphere.Intersects(pickingValue.TestRay);
            if (!dist.HasValue) { return null; }
            
            pickingValue.BoundingVolume = this;
            return pickingValue;
        }

        /// <summary>
        /// correctness is ignored here.
        /// </summary>
        protected override bool Intersects(XnIBoundingBox otherOne, TestCorrectness correctness) {
            return Volume.Intersects(otherOne.Volume);
        }

        protected override bool Intersects(XnIBoundingModel otherOne, TestCorrectness correctness) {
            // The model decides how to use correctness. The casts select the base-typed overload.
            return ((AbstractBoundingVolume)otherOne).Intersects((AbstractBoundingVolume)this, correctness);
        }

        public override void Transform(Matrix transformation)
        {
            sphere = sphere.Transform(transformation);
        }

        /// <summary>
        /// Gets the surrounding BoundingBox of this boundingsphere.
        /// </summary>
        /// <returns>The surrounding BoundingBox of this boundingsphere</returns>
        public override BoundingBox GetSurroundingBox()
        {
            // The result spans Center ± Radius on each axis. Centre (0,1,0) with radius 2 gives
            // min (-2,-1,-2) and max (2,3,2).
            return BoundingBox.CreateFromSphere(sphere);
        }

        /// <summary>
        /// Draws the boundingsphere in the scene.
        /// </summary>
        /// <param name="cam">Camera from where to draw from.</param>
        public override void Draw(AbstractCamera cam)
        {
            Vector4 Color;
            // Debug colour shows whether the physics manager reports an intersection.
            if (PhysicManagement.GetInstance().CheckIntersectionsExist(this))
                Color = XnIBoundingModel.BBColorIntersection.ToVector4();
            else
                Color = XnIBoundingModel.BBColorNoIntersection.ToVector4();
            DebugDraw.DrawSphere(cam, sphere, Color);
        }
    }
}
