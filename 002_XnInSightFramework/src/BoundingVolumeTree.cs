using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
  /// <summary>
  /// Defines a tree structure to save bounding volumes in a way to  optimize collision detection.
  /// Collision detection will be faster if there are many elements in this volume collection.
  /// </summary>
  public class BoundingVolumeTree : AbstractBoundingVolumeCollection
  {
    #region fields
    /// <summary>
    /// A node is either a leaf holding _element with _children left null, or an inner node holding
    /// _children with _element left null. The constructor fixes which one.
    /// </summary>
    private bool _isLeaf;
    private AbstractBoundingVolume _element;
    private List<BoundingVolumeTree> _children;
    #endregion

    #region constructors
    /// <summary>
    /// Standard constructor.
    /// Should be replaced with constructor with parameter.
    /// </summary>
    public BoundingVolumeTree()
    {
      // Inner nodes start from the default box, with Min and Max at the origin, as the seed that
      // Add and UpdateBoundingVolume extend.
      _isLeaf = false;
      _children = new List<BoundingVolumeTree>();
      _collectionBox = new BoundingBox();
    }

    /// <summary>
    /// Constructor if only a single element is contained.
    /// </summary>
    /// <param name="element">contained element</param>
    public BoundingVolumeTree(AbstractBoundingVolume element)
    {
      // A leaf's box comes from its element. Children stays null for a leaf.
      _isLeaf = true;
      _element = element;
      _collectionBox = element.GetSurroundingBox();
    }

    #endregion

    #region member functions
    /// <summary>
    /// Add a BoundingVolumeTree to this tree.
    /// </summary>
    /// <param name="subTree">The tree to be added.</param>
    public void Add(BoundingVolumeTree subTree)
    {
      // Adding to a leaf is silently ignored.
      if (!_isLeaf)
      {
        _children.Add(subTree);
        // The box only grows here. Call UpdateBoundingVolume after elements move to recompute it.
        this._collectionBox = CollisionHelper.ExtendBoundingBox(this._collectionBox, subTree._collectionBox);
      }
    }

    /// <summary>
    /// Updates the surrounding box of this volume and its children.
    /// </summary>
    public override void UpdateBoundingVolume()
    {
      // Children are updated before their boxes are merged, so boxes are rebuilt from the leaves
      // up.
      if (_isLeaf)
      {
        _element.UpdateBoundingVolume();
        _collectionBox = Element.GetSurroundingBox();

      }
      else
      {
        // Reset before merging, so a box left over from earlier positions does not survive.
        _collectionBox = new BoundingBox();
        foreach (BoundingVolumeTree child in _children)
        {
          child.UpdateBoundingVolume();
          _collectionBox = CollisionHelper.ExtendBoundingBox(_collectionBox, child._collectionBox);
        }
      }
    }

    /// <summary>
    /// Removes unused intersections from collision manager.
    /// </summary>
    /// <param name="toRemove"></param>
    public override void RemoveIntersection(AbstractBoundingVolume toRemove)
    {

      if (this.IsLeaf)
        this._element.RemoveIntersection(toRemove);
      else
      {
        foreach (BoundingVolumeTree tree in this._children)
        {
          tree.RemoveIntersection(toRemove);
        }
      }
    }

    /// <summary>
    /// Removes unused intersections from collision manager.
    /// </summary>
    /// <param name="toRemove"></param>
    public override void RemoveIntersection(BoundingVolumeList toRemove)
    {
      if (this.IsLeaf)
        toRemove.RemoveIntersection(this._element);
      else
        foreach (BoundingVolumeTree tree in this._children)
          tree.RemoveIntersection(toRemove);
    }

    /// <summary>
    /// Removes unused intersections from collision manager.
    /// </summary>
    /// <param name="toRemove"></param>
    public override void RemoveIntersection(BoundingVolumeTree toRemove)
    {
      // Handles all four leaf/inner pairings. When only this node is a leaf, the roles swap so
      // recursion descends the inner tree.
      if (this.IsLeaf && toRemove.IsLeaf)
        this._element.RemoveIntersection(toRemove.Element);
      else if (!this.IsLeaf && !toRemove.IsLeaf)
        foreach (BoundingVolumeTree tree in this._children)
          tree.RemoveIntersection(toRemove);
      else if (!toRemove.IsLeaf)
        toRemove.RemoveIntersection(this);
      else
        foreach (BoundingVolumeTree tree in this._children)
          tree.RemoveIntersection(toRemove.Element);
    }

    /// <summary>
    /// Indicates if this element intersects with the passed volume. 
    /// </summary>
    /// <param name="volume">The volume to check.</param>
    /// <returns></returns>
    public override bool Intersects(AbstractBoundingVolume volume, TestCorrectness correctness)
    {
      if (!this._collisionEnable)
        return false;
      //optimization if this element is a leaf
      if (this.IsLeaf)
        return Element.Intersects(volume, correctness);

      //optimization if there is no intersection with surrounding box
      if (!volume.Intersects(_collectionBox, correctness))
      {
        // A miss on the surrounding box clears the intersections stored below this node for this
        // volume.
        this.RemoveIntersection(volume);
        return false;
      }

      //check for each child node and return true if ANY of the intersections return true.
      bool result = false;


      foreach (BoundingVolumeTree child in this.Children)
      {
        // Using result = result || child.Intersects(volume); does not work. 
        // The reason is, that if result is true all calculations of the expression are omitted.
        if (child.Intersects(volume, correctness))
          result = true;
      }
      return result;
    }

    /// <summary>
    /// Indicates if this element intersects with the passed volume collection.
    /// </summary>
    /// <param name="otherOne">The second volume collection to check.</param>
    /// <returns>true if any element of the list is colliding with any element of this volume collection, else false.</returns>
    public override bool Intersects(BoundingVolumeList otherOne, TestCorrectness correctness)
    {
      //optimization with boundingboxes
      if (this.IsLeaf)
        return otherOne.Intersects(Element, correctness);

      //optimization if there is no intersection with surrounding box
      if (!otherOne.TopLevelBox.Intersects(this._collectionBox))
      {
        this.RemoveIntersection(otherOne);
        return false;
      }

      bool result = false;
      //check for each child node and return true if ANY of the intersections return true.
      foreach (AbstractBoundingVolume volume in otherOne.VolumeList)
      {
        // The test comes first in the expression, so it runs for every volume even after a hit.
        // Its intersection bookkeeping therefore happens for all of them.
        result = this.Intersects(volume, correctness) || (result);
      }

      return result;
    }

    /// <summary>
    /// Indicates if this element intersects with the passed volume tree.
    /// </summary>
    /// <param name="otherOne">The second tree to check.</param>
    /// <returns>true if any element of both trees is colliding, else false.</returns>
    public override bool Intersects(BoundingVolumeTree otherOne, TestCorrectness correctness)
    {
      // not nice, but effective. There are ugly asymmetric branches, if this tree
      // is a leaf.

      //Standard case: if both trees are a leaf, check the elements.
      if (this.IsLeaf && otherOne.IsLeaf)
        return this.Element.Intersects(otherOne.Element, correctness);

      bool result = false;
      //optimization of collisioncheck (bounding boxes)
      //case  if this an other tree are a inner nodes.

      //if this on checks against other and some intersection is detected, 
      //this&other are exactly exchanged, due to improve speed
      if (!this.IsLeaf && !otherOne.IsLeaf)
      {
        //optimization if there is no intersection with surrounding box
        if (!otherOne.TopLevelBox.Intersects(this._collectionBox))
        {
          this.RemoveIntersection(otherOne);
          return false;
        }

        //check for each child node and return true if ANY of the intersections return true.
        foreach (BoundingVolumeTree child in otherOne.Children)
        {
          // The test is written first so it runs for every child even after result is true.
          result = Intersects(child, correctness) || (result);
        }
        return result;
      }
      else
      {
        // other one is the leaf node
        if (this.IsLeaf)
          return otherOne.Intersects(this, correctness);

        //or case this is the leaf node
        if (!otherOne.Element.GetSurroundingBox().Intersects(this.TopLevelBox))
        {
          this.RemoveIntersection(otherOne);
          return false;
        }

        result = false;

        //check for each child node and return true if ANY of the intersections return true.
        foreach (BoundingVolumeTree child in this.Children)
        {
          result = child.Intersects(otherOne.Element, correctness) || (result);
        }
        return result;
      }
    }

    /// <summary>
    /// Indicates if this element intersects with the given picking ray.
    /// </summary>
    /// <param name="pickingValues">The picking values to check.</param>
    /// <returns>The nearest intersection result, or null if nothing was hit.</returns>
    public override RayCastResult Intersects(RayCastResult pickingValues)
    {
      if (this.IsLeaf)
      {
        pickingValues = this.Element.Intersects(pickingValues);
        return pickingValues;
      }

      // Distance 0 marks "no hit yet". Each child gets the same incoming pickingValues, and the
      // smallest nonzero distance wins. If nothing replaced the marker, null is returned.
      RayCastResult result = new RayCastResult();
      RayCastResult temp = null;
      foreach (BoundingVolumeTree child in this.Children)
      {
        temp = child.Intersects(pickingValues);
        if (temp != null)
          if ((result.Distance == 0) || (result.Distance > temp.Distance))
            result.CopyValuesFrom(temp);
      }
      if (result.Distance == 0)
        return null;
      return result;
    }

    #region extra stuff

    public override bool ContainsBoundingVolume(AbstractBoundingVolume toCheck)
    {
      // Membership is decided by Handle, not by object reference.
      if (IsLeaf)
        return _element.Handle == toCheck.Handle;
      else
      {
        foreach (BoundingVolumeTree child in _children)
        {
          if (child.ContainsBoundingVolume(toCheck))
            return true;
        }
        return false;
      }
    }
    /// <summary>
    /// <see cref="AbstractBoundingVolumeCollection.Draw"/>
    /// </summary>
    /// <param name="cam"></param>
    public override void Draw(AbstractCamera cam)
    {
      Draw(cam, Color.White.ToVector4());
    }
    /// <summary>
    /// Draws box of BoundingVolumeTree.
    /// </summary>
    /// <param name="cam">Camera to draw in.</param>
    /// <param name="color">Color of box.</param>
    protected void Draw(AbstractCamera cam, Vector4 color)
    {
      if (IsLeaf)
        _element.Draw(cam);
      else
      {
        foreach (BoundingVolumeTree child in _children)
          child.Draw(cam, color * DebugDraw.BBColorScalePerLevel);
        DebugDraw.DrawBox(cam, _collectionBox, color);
      }
    }
    #endregion
    #endregion
    #region properties
    /// <summary>
    /// Returns the child nodes.
    /// </summary>
    public List<BoundingVolumeTree> Children
    {
      get { return this._children; }
    }

    /// <summary>
    /// True if Tree if a leaf node.
    /// </summary>
    public bool IsLeaf
    {
      get { return this._isLeaf; }
    }

    /// <summary>
    /// AbstractBoundingVolume if tree is a leaf only. Else null.
    /// </summary>
    public AbstractBoundingVolume Element
    {
      get { return this._element; }
    }

    #endregion
  }
}
