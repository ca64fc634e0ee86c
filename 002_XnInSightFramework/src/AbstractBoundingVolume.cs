using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
  /// <summary>
  /// Every instance takes the next handle from a static counter and registers itself in
  /// AllBoundingVolumes. Intersections seen by this volume are kept per partner handle in
  /// _intersections.
  /// </summary>
  public abstract class AbstractBoundingVolume
  {
    private static int handleCounter;
    public static Dictionary<int, AbstractBoundingVolume> AllBoundingVolumes = new Dictionary<int, AbstractBoundingVolume>();
    private Dictionary<int, AbstractBoundingVolume> _intersections;
    private int _handle;
    private bool _collisionEnable = true;
    public int Handle { get { return _handle; } }

    public bool CollisionEnable
    {
      get
      {
        return _collisionEnable;
      }
      set
      {
        _collisionEnable = value;
        // Only disabling clears recorded pairs. Enabling again adds none back, so contacts are
        // found anew on the next Intersects test.
        if (!_collisionEnable)
        {
          PhysicManagement.GetInstance().DeleteAllBoundingVolumesIntersections(this);
        }
      }
    }

    public AbstractBoundingVolume()
    {
      _handle = handleCounter++;
      _intersections = new Dictionary<int, AbstractBoundingVolume>();

      // Dictionary.Add throws on a duplicate key, so handles must stay unique for as long as the
      // static map holds them.
      AllBoundingVolumes.Add(_handle, this);
    }

    #region Events
    public delegate void CollisionDetectedHandler(object sender, CollisionEventArgs ie);
    public delegate void CollisionLeftHandler(object sender, CollisionLeftEventArgs ie);

    /// <summary>
    /// create once for your game which detects all starting collisions
    /// </summary>
    public static event CollisionDetectedHandler CollisionEvent;

    /// <summary>
    /// create once for your game which detects all ending collisions
    /// </summary>
    public static event CollisionLeftHandler CollisionLeftEvent;

    /// <summary>
    /// create for each object which cares about collisions
    /// </summary>
    public event EventHandler<CollisionEventArgs> OnCollision;
    #endregion

    protected abstract bool Intersects(XnIBoundingBox otherOne, TestCorrectness correctness);
    protected abstract bool Intersects(XnIBoundingSphere otherOne, TestCorrectness correctness);
    protected abstract bool Intersects(XnIBoundingModel otherOne, TestCorrectness correctness);

    public bool Intersects(AbstractBoundingVolume otherOne, TestCorrectness correctness)
    {
      bool result = false;
      // A disabled side never intersects. Model is tested before box and sphere, so a volume
      // matching several of these types is handled as a model. Any other type leaves result false.
      if (CollisionEnable == false || otherOne.CollisionEnable == false)
      {
        result = false;
      } // else is not needed as this expression is false in other cases, so it won't execute
      else if (otherOne is XnIBoundingModel)
      {
        result = this.Intersects((XnIBoundingModel)otherOne, correctness);
      }
      else if (otherOne is XnIBoundingBox)
      {
        result = this.Intersects((XnIBoundingBox)otherOne, correctness);
      }
      else if (otherOne is XnIBoundingSphere)
      {
        result = this.Intersects((XnIBoundingSphere)otherOne, correctness);
      }

      // On a miss, the single | in the else branch runs both Remove calls, so the pair is cleared
      // on both sides. The leave event fires only if one side had recorded it.
      if (result == true)
      {
        // Stored only on this side. The indexer overwrites, so repeated hits on the same partner
        // add no duplicate.
        _intersections[otherOne.Handle] = otherOne;
        // Raised on every positive test, not just on first contact.
        if (CollisionEvent != null)
          CollisionEvent(this, new CollisionEventArgs(this, otherOne, Vector3.Zero));

        if (OnCollision != null)
        {
          OnCollision(this, new CollisionEventArgs(this, otherOne, Vector3.Zero));
        }

        if (otherOne.OnCollision != null)
        {
          // The sender is still this volume, but the arguments name the partner first.
          otherOne.OnCollision(this, new CollisionEventArgs(otherOne, this, Vector3.Zero));
        }
      }
      // A collision ends only for a pair that collided; either side may have recorded it.
      else if ((_intersections.Remove(otherOne.Handle) | otherOne._intersections.Remove(_handle)) && CollisionLeftEvent != null)
      {
        CollisionLeftEvent(this, new CollisionLeftEventArgs(this, otherOne, Vector3.Zero));
      }

      return result;
    }

    // those 2 functions are the general case functions, doing the work as first test
    public abstract bool Intersects(BoundingBox box, TestCorrectness correctness);

    public abstract bool Intersects(BoundingSphere sphere, TestCorrectness correctness);

    // third general one:
    public abstract PlaneIntersectionType Intersects(Plane plane);

    public abstract RayCastResult Intersects(RayCastResult pickingValues);

    public virtual RayCastResult IntersectPerTriangle(RayCastResult pickingValues)
    { return pickingValues; }

    /// <summary>
    /// Tells the caller if this object is seen by the camera
    /// </summary>
    /// <returns>
    ///   true = is seen
    /// + false = is not seen
    /// </returns>
    public bool IsSeeByCamera(RayCastResult pickingValues)
    {
      // if compareValues.FilterCamara is null, there you simple don't need to make an optimation
      if (pickingValues.CameraPickedFrom == null || pickingValues.CameraPickedFrom.CanSee(GetSurroundingBox()))
      {
        // Without a camera everything counts as seen.
        return true;
      }

      return false;
    }

    public abstract BoundingBox GetSurroundingBox();

    public virtual void UpdateBoundingVolume()
    { }

    #region Operators with Containment Types
    public virtual void Transform(Matrix transformation)
    { }

    protected void Translate(Vector3 translation)
    {
      // Goes through Transform, so a subclass that keeps the empty Transform ignores translation
      // too.
      Transform(Matrix.CreateTranslation(translation));
    }
    #endregion

    public void RemoveIntersection(AbstractBoundingVolume toRemove)
    {
      if ((_intersections.Remove(toRemove.Handle) | toRemove._intersections.Remove(_handle)) && CollisionLeftEvent != null)
      {
        CollisionLeftEvent(this, new CollisionLeftEventArgs(this, toRemove, Vector3.Zero));
      }
    }

    /// <summary>
    /// This function is used for debugging purorses only.
    /// It Draws the Bounding Volume to the screen so you can see it
    /// </summary>
    /// <param name="cam">A Camera is needed to determin from where to draw that volume</param>
    public abstract void Draw(AbstractCamera cam);
  }
}
