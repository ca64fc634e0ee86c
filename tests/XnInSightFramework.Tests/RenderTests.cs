using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class RenderTests : GameTest
    {
        [Fact]
        public void PhongShadedModelAppearsWhereItStands()
        {
            int w = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            int h = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            Entity sphere = Scene.Entity("sphere", 50, Vector3.Zero);
            StaticCam cam = Scene.Camera(new Vector3(0, 0, 300), Vector3.Zero);
            Color[] pixels = Scene.Render(t => { cam.Begin(); sphere.Draw(cam); });

            Color centre = Scene.Pixel(pixels, w / 2, h / 2);
            Assert.True(centre.R > 100 && centre.R > centre.G, "sphere colour at the centre: " + centre);
            Assert.Equal(Color.Black, Scene.Pixel(pixels, 5, 5));
        }
    }
}
