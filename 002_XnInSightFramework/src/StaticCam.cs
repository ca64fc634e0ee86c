using Microsoft.Xna.Framework;

namespace XnInSightFramework
{
    /// <summary>
    /// Always looks to the same point in space. Rotation is constant.
    /// </summary>
    public class StaticCam : AbstractCamera
    {
    }
}
