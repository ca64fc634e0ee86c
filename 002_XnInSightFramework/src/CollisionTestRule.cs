/*
 * Runs intersection tests at a fixed rate between bounding volumes, collections of them, or lists
 * of collections. Each constructor records one pairing kind in _combination and fills only the
 * fields that kind uses. Update accumulates elapsed time and calls TestOnCollision once a period
 * has passed; TestOnCollision then dispatches on _combination to the matching Intersects calls.
 * Hertz stores its reciprocal in _updateTime, and Correctness is handed to every Intersects call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    public class CollisionTestRule
    {
        /// <summary>
        /// Records which of the six constructors built the rule. The left part is the receiver of
        /// Intersects and the right part is its argument.
        /// </summary>
        enum Combination
        {
            Collection_Collection,
            CollectionList_CollectionList,
            Element_Element,
            CollectionList_Collection,
            CollectionList_Element,
            Collection_Element,
        }

        /// <summary>
        /// Only the fields of the chosen combination are set, and the rest stay null. Mixed kinds
        /// reuse the first slots: CollectionList_Collection keeps its single collection in
        /// _firstCollection, and Collection_Element keeps its element in _firstElement.
        /// </summary>
        AbstractBoundingVolumeCollection _firstCollection;
        AbstractBoundingVolumeCollection _secondCollection;
        List<AbstractBoundingVolumeCollection> _firstGroup;
        List<AbstractBoundingVolumeCollection> _secondGroup;
        AbstractBoundingVolume _firstElement;
        AbstractBoundingVolume _secondElement;

        TestCorrectness _correctness;

        Combination _combination;

        /// <summary>
        /// time left after last update called. Should always be smaller than updateTime.
        /// </summary>
        float _timeLeft;

        /// <summary>
        /// Time until next update call (seconds).
        /// </summary>
        float _updateTime;


        /// <summary>
        /// Every constructor starts _timeLeft at 0, so the first test happens only after one full
        /// period. Hertz is set last and converts the rate to _updateTime.
        /// </summary>
        public CollisionTestRule(AbstractBoundingVolumeCollection one, AbstractBoundingVolumeCollection two, TestCorrectness correctness, float hertz)
        {
            _firstCollection = one;
            _secondCollection = two;
            _combination = Combination.Collection_Collection;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }

        public CollisionTestRule(List<AbstractBoundingVolumeCollection> one, List<AbstractBoundingVolumeCollection> two, TestCorrectness correctness, float hertz)
        {
            _firstGroup = one;
            _secondGroup = two;
            _combination = Combination.CollectionList_CollectionList;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }

        public CollisionTestRule(AbstractBoundingVolume one, AbstractBoundingVolume two, TestCorrectness correctness, float hertz)
        {
            _firstElement = one;
            _secondElement = two;
            _combination = Combination.Element_Element;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }

        public CollisionTestRule(List<AbstractBoundingVolumeCollection> one, AbstractBoundingVolumeCollection two, TestCorrectness correctness, float hertz)
        {
            _firstGroup = one;
            _firstCollection = two;
            _combination = Combination.CollectionList_Collection;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }

        public CollisionTestRule(List<AbstractBoundingVolumeCollection> one, AbstractBoundingVolume two, TestCorrectness correctness, float hertz)
        {
            _firstGroup = one;
            _firstElement = two;
            _combination = Combination.CollectionList_Element;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }

        public CollisionTestRule(AbstractBoundingVolumeCollection one, AbstractBoundingVolume two, TestCorrectness correctness, float hertz)
        {
            _firstCollection = one;
            _firstElement = two;
            _combination = Combination.Collection_Element;
            _timeLeft = 0;
            _correctness = correctness;
            this.Hertz = hertz;
        }


        /// <summary>
        /// Adds dt, tests at most once per call, then removes whole periods so that a long frame
        /// does not queue extra tests. Example at 10 Hz (_updateTime 0.1) with dt 0.25: 0.25 &gt;
        /// 0.1 triggers one test, then the loop leaves 0.15 and then 0.05. The comparison is
        /// strict, so a total of exactly one period waits for the next call.
        /// </summary>
        public void Update(float dt)
        {
            _timeLeft += dt;
            if (_timeLeft > _updateTime)
            {
                TestOnCollision();
            }
            while (_timeLeft > _updateTime)
            {
                _timeLeft -= _updateTime;
            }
        }


        /// <summary>
        /// Being public and virtual, a direct call runs a test without touching the timer. The
        /// list-to-list case tests every pair, so 3 by 4 collections make 12 Intersects calls, each
        /// with the first-group collection as receiver.
        /// </summary>
        public virtual void TestOnCollision()
        {
            if (_combination == Combination.Collection_Collection)
            {
                _firstCollection.Intersects(_secondCollection, _correctness);
            }
            else if (_combination == Combination.Collection_Element)
            {
                _firstCollection.Intersects(_firstElement, _correctness);
            }
            else if (_combination == Combination.CollectionList_Collection)
            {
                foreach (AbstractBoundingVolumeCollection coll in _firstGroup )
                {
                    coll.Intersects(_firstCollection, _correctness);
                }
            }
            else if (_combination == Combination.CollectionList_CollectionList)
            {
                foreach (AbstractBoundingVolumeCollection coll1 in _firstGroup)
                {
                    foreach (AbstractBoundingVolumeCollection coll2 in _secondGroup)
                    {
                        coll1.Intersects(coll2, _correctness);
                    }
                }
            }
            else if (_combination == Combination.CollectionList_Element)
            {
                foreach (AbstractBoundingVolumeCollection coll1 in _firstGroup)
                {
                    coll1.Intersects(_firstElement, _correctness);
                }
            }
            else if (_combination == Combination.Element_Element)
            {
                _firstElement.Intersects(_secondElement, _correctness);
            }
        }


        /// <summary>
        /// A new value takes effect at the next test, because each Intersects call reads
        /// _correctness at that moment.
        /// </summary>
        public TestCorrectness Correctness
        {
            get
            {
                return _correctness;
            }
            set
            {
                _correctness = value;
            }
        }


        /// <summary>
        /// Stored as a period in seconds, so 20 Hz becomes _updateTime 0.05. A rate of 0 maps to a
        /// one-second period, and the getter then returns 1 rather than 0.
        /// </summary>
        public float Hertz
        {
            get
            {
                return 1.0f / _updateTime;
            }
            set
            {
                if (value == 0)
                {
                    _updateTime = 1;
                }
                else
                {
                    _updateTime = 1.0f / value;
                }
            }
        }

    }
}
