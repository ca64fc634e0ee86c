/*
 * An event payload carrying one value of any type in Arg.
 */
using System;

namespace XnInSightFramework
{
    public class GenericEventArgs<T> : EventArgs
    {
        public T Arg;

        public GenericEventArgs(T Argument)
        {
            this.Arg = Argument;
        }
    }
}
