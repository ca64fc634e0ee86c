/*
 * Keeps one shared physics manager that advances registered collision test rules, records which
 * bounding volumes currently overlap, and holds the collections of volumes offered for picking.
 * The private constructor subscribes to the static collision and collision-left events of
 * AbstractBoundingVolume, so every volume's events feed one table keyed by handle in which each
 * side of an overlapping pair lists the other. Callers get the instance through GetInstance,
 * register rules and pickable volumes, then call Update with the frame time. The query methods
 * read the table that the event handlers maintain, and Clear empties everything while keeping the
 * single-volume list as the first pickable collection.
 */
using System;
using System.Collections.Generic;
namespace XnInSightFramework
{
    public class PhysicManagement
    {

        #region Constructor Zone

        /// <summary>
        /// Created on the first call to GetInstance and reused after that.
        /// </summary>
        private static PhysicManagement instance = null;

        
        public static PhysicManagement GetInstance()
        {
            if (instance == null)
            {
                instance = new PhysicManagement();
            }
            return instance;
        }
        private PhysicManagement()
        {
            _collisionTestRules = new List<CollisionTestRule>();
            _boundingBoxIntersections = new Dictionary<int, List<int>>();
            // The constructor runs once, so the handlers are attached once; Clear does not detach
            // them, so collisions keep filling the table after a Clear.
            AbstractBoundingVolume.CollisionEvent += new AbstractBoundingVolume.CollisionDetectedHandler(OnIncomingCollisionEvent);
            AbstractBoundingVolume.CollisionLeftEvent += new AbstractBoundingVolume.CollisionLeftHandler(OnIncomingCollisionLeftEvent);

            _pickableObjects = new List<AbstractBoundingVolumeCollection>();
            _pickableSingleObjects = new BoundingVolumeList();
            // Putting the single-volume list first means volumes added one at a time show up in
            // PickableObjects beside whole collections.
            _pickableObjects.Add(_pickableSingleObjects);
        }
        #endregion
        #region Fields Zone

        private List<CollisionTestRule> _collisionTestRules;
        /// <summary>
        /// The handlers keep this symmetric (if A lists B, B lists A) and drop a key once its list
        /// empties, so a present key means at least one overlap.
        /// </summary>
        private Dictionary<int, List<int>> _boundingBoxIntersections;

        private List<AbstractBoundingVolumeCollection> _pickableObjects;
        private BoundingVolumeList _pickableSingleObjects;
        #endregion

        public void Update(float dt)
        {
            // Rules run in the order they were added; the list must not change while this loop
            // runs, since modifying a List during foreach throws.
            foreach (CollisionTestRule rule in _collisionTestRules)
            {
                rule.Update(dt);
            }
        }

        public void AddCollisionTestRule(CollisionTestRule newRule)
        {
            _collisionTestRules.Add(newRule);
        }

        public void AddPickableBoundingVolume(AbstractBoundingVolume pickableVolume)
        {
            _pickableSingleObjects.Add(pickableVolume);
        }
        public void AddPickableBoundingVolumeCollections(AbstractBoundingVolumeCollection pickingCollection)
        {
            _pickableObjects.Add(pickingCollection);
        }


        /// <summary>
        /// Nothing happens for a volume with no recorded overlap. Example: with {A:[B,C], B:[A],
        /// C:[A,D], D:[C]}, deleting A leaves {C:[D], D:[C]}.
        /// </summary>
        public void DeleteAllBoundingVolumesIntersections(AbstractBoundingVolume volume)
        {
            if (_boundingBoxIntersections.ContainsKey(volume.Handle))
            {
                // Every entry is scanned, not only A's partners.
                foreach (KeyValuePair<int, List<int>> insec in _boundingBoxIntersections)
                {
                    if (insec.Value.Contains(volume.Handle))
                    {
                        insec.Value.Remove(volume.Handle);
                    }
                }
                // A partner left with no overlap loses its key too, as in
                // OnIncomingCollisionLeftEvent, so CheckIntersectionsExist turns false for it.
                foreach (int partner in _boundingBoxIntersections[volume.Handle])
                    if (_boundingBoxIntersections.ContainsKey(partner) && _boundingBoxIntersections[partner].Count == 0)
                        _boundingBoxIntersections.Remove(partner);
                _boundingBoxIntersections.Remove(volume.Handle);
            }

        }

        /// <summary>
        /// Throws KeyNotFoundException when the volume has no recorded overlap, so check
        /// CheckIntersectionsExist first; the returned list is the live one and changes with later
        /// events.
        /// </summary>
        public List<int> GetIntersectionsOfAnBoundingVolume(AbstractBoundingVolume volume)
        {
            return _boundingBoxIntersections[volume.Handle];
        }

        public bool CheckIntersectioOfTwoBoundingVolumes(AbstractBoundingVolume one, AbstractBoundingVolume two)
        {
            // Only one's list is read, which is enough because the table is symmetric.
            if (_boundingBoxIntersections.ContainsKey(one.Handle) && _boundingBoxIntersections[one.Handle].Contains(two.Handle))
            {
                return true;
            }
            return false;
        }
        public bool CheckIntersectionsExist(AbstractBoundingVolume one)
        {
            return _boundingBoxIntersections.ContainsKey(one.Handle);
        }

        public void Clear()
        {
            _collisionTestRules.Clear();
            _boundingBoxIntersections.Clear();
            _pickableObjects.Clear();
            // The existing list is emptied rather than replaced, so the same object can be
            // re-added at index 0 after the outer Clear removed it.
            _pickableSingleObjects.VolumeList.Clear();
            _pickableObjects.Add(_pickableSingleObjects);
        }

        /// <summary>
        /// Records the pair in both directions, and the Contains checks make repeated events add
        /// nothing. Example: A hits B gives {A:[B], B:[A]}; A then hits C gives {A:[B,C], B:[A],
        /// C:[A]}.
        /// </summary>
        private void OnIncomingCollisionEvent(object sender, CollisionEventArgs ie)
        {
            if (!_boundingBoxIntersections.ContainsKey(ie.VolumeOne.Handle))
            {
                List<int> temp = new List<int>();
                temp.Add(ie.VolumeTwo.Handle);
                _boundingBoxIntersections.Add(ie.VolumeOne.Handle, temp);
            }
            else
            {
                if (!_boundingBoxIntersections[ie.VolumeOne.Handle].Contains(ie.VolumeTwo.Handle))
                {
                    _boundingBoxIntersections[ie.VolumeOne.Handle].Add(ie.VolumeTwo.Handle);
                }
            }

            if (!_boundingBoxIntersections.ContainsKey(ie.VolumeTwo.Handle))
            {
                List<int> temp = new List<int>();
                temp.Add(ie.VolumeOne.Handle);
                _boundingBoxIntersections.Add(ie.VolumeTwo.Handle, temp);
            }
            else
            {
                if (!_boundingBoxIntersections[ie.VolumeTwo.Handle].Contains(ie.VolumeOne.Handle))
                {
                    _boundingBoxIntersections[ie.VolumeTwo.Handle].Add(ie.VolumeOne.Handle);
                }
            }

        }
        /// <summary>
        /// Undoes each direction and removes keys left empty. Continuing the example, A leaving B
        /// gives {A:[C], C:[A]}; a pair never recorded changes nothing.
        /// </summary>
        private void OnIncomingCollisionLeftEvent(object sender, CollisionLeftEventArgs ie)
        {
            if (_boundingBoxIntersections.ContainsKey(ie.VolumeOne.Handle))
            {
                if (_boundingBoxIntersections[ie.VolumeOne.Handle].Contains(ie.VolumeTwo.Handle))
                {
                    _boundingBoxIntersections[ie.VolumeOne.Handle].Remove(ie.VolumeTwo.Handle);
                }
                if (_boundingBoxIntersections[ie.VolumeOne.Handle].Count == 0)
                {
                    _boundingBoxIntersections.Remove(ie.VolumeOne.Handle);
                }
            }
            if (_boundingBoxIntersections.ContainsKey(ie.VolumeTwo.Handle))
            {
                if (_boundingBoxIntersections[ie.VolumeTwo.Handle].Contains(ie.VolumeOne.Handle))
                {
                    _boundingBoxIntersections[ie.VolumeTwo.Handle].Remove(ie.VolumeOne.Handle);
                }
                if (_boundingBoxIntersections[ie.VolumeTwo.Handle].Count == 0)
                {
                    _boundingBoxIntersections.Remove(ie.VolumeTwo.Handle);
                }
            }
        }

#region Properties
        /// <summary>
        /// Returns the live list, so callers that edit it change what is pickable.
        /// </summary>
        public List<AbstractBoundingVolumeCollection> PickableObjects
        {
            get { return _pickableObjects; }
        }
#endregion 

    }
}
