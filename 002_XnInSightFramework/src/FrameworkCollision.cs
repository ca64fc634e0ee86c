/*
 * Defines two event payloads, each carrying a pair of bounding volumes and a world position. They
 * hold the same data and differ only by type, so an event can be declared for one kind or the
 * other.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace XnInSightFramework
{
    public class CollisionEventArgs : EventArgs
    {
        public AbstractBoundingVolume VolumeOne;
        public AbstractBoundingVolume VolumeTwo;
        public Vector3 CollisionPosition;

        public CollisionEventArgs(AbstractBoundingVolume volumeOne, AbstractBoundingVolume volumeTwo, Vector3 position)
        {
            VolumeOne = volumeOne;
            VolumeTwo = volumeTwo;
            CollisionPosition = position;
        }
    }

    /// <summary>
    /// Has the same fields and constructor as CollisionEventArgs, but is a distinct type.
    /// </summary>
    public class CollisionLeftEventArgs : EventArgs
    {
        public AbstractBoundingVolume VolumeOne;
        public AbstractBoundingVolume VolumeTwo;
        public Vector3 CollisionPosition;

        public CollisionLeftEventArgs(AbstractBoundingVolume volumeOne, AbstractBoundingVolume volumeTwo, Vector3 position)
        {
            VolumeOne = volumeOne;
            VolumeTwo = volumeTwo;
            CollisionPosition = position;
        }
    }
}
