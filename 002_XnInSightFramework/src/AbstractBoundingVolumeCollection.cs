using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
  /// <summary>
  /// Defines a base class for a collection of bounding volumes.
  /// </summary>
  public abstract class AbstractBoundingVolumeCollection
  {
    /// <summary>
    /// Defines the box being around all the AbstractBoundingVolumes grouped by this class.
    /// </summary>
    protected BoundingBox _collectionBox;
    /// <summary>
    /// Collision tests are on by default. While off, Intersects reports no hit for this collection.
    /// </summary>
    protected bool _collisionEnable = true;

    /// <summary>
    /// Gets or sets a value indicating whether [collision enable].
    /// </summary>
    /// <value><c>true</c> if [collision enable]; otherwise, <c>false</c>.</value>
    public bool CollisionEnable
    {
        get { return _collisionEnable; }
        set
        {
            _collisionEnable = value;
        }
    }
    /// <summary>
    /// Gets the boundingbox arround all subelements of the AbstractBoundingVolumeCollection
    /// </summary>
    public BoundingBox TopLevelBox
    {
      get
      {
        return _collectionBox;
      }
    }

    /// <summary>
    /// Dispatches on the runtime type of the argument to the typed overloads. Any other subclass
    /// yields false.
    /// </summary>
    public bool Intersects(AbstractBoundingVolumeCollection volume, TestCorrectness correctness)
    {
      if (!this.CollisionEnable)
        return false;

      if (volume is BoundingVolumeList)
        return Intersects((BoundingVolumeList)volume, correctness);
      return volume is BoundingVolumeTree && Intersects((BoundingVolumeTree)volume, correctness);
    }


    /// <summary>
    /// Updates the contained bounding volume.
    /// </summary>
    public abstract void UpdateBoundingVolume();

    public abstract bool ContainsBoundingVolume(AbstractBoundingVolume toCheck);

    /// <summary>
    /// Overloads let implementations take apart lists and trees on either side when clearing stored
    /// intersections.
    /// </summary>
    public abstract void RemoveIntersection(AbstractBoundingVolume toRemove);
    public abstract void RemoveIntersection(BoundingVolumeList toRemove);
    public abstract void RemoveIntersection(BoundingVolumeTree toRemove);

    public abstract void Draw(AbstractCamera cam);

    public abstract bool Intersects(AbstractBoundingVolume volume, TestCorrectness correctness);
    public abstract bool Intersects(BoundingVolumeList list, TestCorrectness correctness);
    public abstract bool Intersects(BoundingVolumeTree tree, TestCorrectness correctness);

    /// <summary>
    /// Ray picking returns a result rather than a bool, so callers can compare hit distances.
    /// </summary>
    public abstract RayCastResult Intersects(RayCastResult pickingValues);
  }
}
