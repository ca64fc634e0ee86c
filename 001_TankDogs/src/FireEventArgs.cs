/*
 * Event data carrying the player who fired, set at construction.
 */
using System;

namespace TankDogs
{
    class FireEventArgs : EventArgs
    {
        public Player PlayerWhoFired;

        public FireEventArgs(Player PlayerWhoFired)
        {
            this.PlayerWhoFired = PlayerWhoFired;
        }
    }
}
