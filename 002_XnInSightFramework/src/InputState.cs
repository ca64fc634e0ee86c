/*
 * Declares a three-valued enum whose values are Pressed, Released and Held.
 */
namespace XnInSightFramework
{
    public enum InputState
    {
        Pressed,
        Released,
        Held
    }
}
