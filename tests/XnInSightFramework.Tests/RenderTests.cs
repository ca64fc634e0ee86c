/*
 * Renders through the shared game and reads pixels back to check three things: a lit model draws
 * in place, the screen-quad effect copies a texture, and the greyscale, Gaussian blur and bloom
 * post effects change an image as expected. Helpers build textures on the CPU, run a Posteffect
 * over them and copy its ResultTexture back. Another helper resizes the back buffer by flipping
 * FullScreenEnable, so the resize test can check that targets are replaced and an effect's area
 * scales.
 */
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
            // The material's diffuse colour is mostly red, so the centre must be red-dominated,
            // while the corner lies beyond the sphere and stays black.
            Color[] pixels = Scene.Render(t => { cam.Begin(); sphere.Draw(cam); });

            Color centre = Scene.Pixel(pixels, w / 2, h / 2);
            Assert.True(centre.R > 100 && centre.R > centre.G, "sphere colour at the centre: " + centre);
            Assert.Equal(Color.Black, Scene.Pixel(pixels, 5, 5));
        }
    
        /// <summary>
        /// Fills a square texture from a per-pixel function, row by row, with y selecting the row.
        /// </summary>
        static Texture2D Image(int size, System.Func<int, int, Color> color)
        {
            Texture2D texture = new Texture2D(GameFixture.Game.GraphicsDevice, size, size);
            Color[] data = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    data[y * size + x] = color(x, y);
            texture.SetData(data);
            return texture;
        }

        /// <summary>
        /// Runs a post effect over the whole input by setting its area to the input's size, then
        /// reads the result at the result texture's own dimensions.
        /// </summary>
        static Color[] Result(Posteffect effect, Texture2D input)
        {
            effect.SetInputTexture(0, input);
            effect.EffectedArea = new Viewport(0, 0, input.Width, input.Height);
            effect.CalculatePosteffectResult();
            Color[] pixels = new Color[effect.ResultTexture.Width * effect.ResultTexture.Height];
            effect.ResultTexture.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void ScreenQuadCopiesItsTexture()
        {
            // Left half red, right half blue. Pixels 10 and 50 of row 32 sample each half away
            // from the border, so a flipped or shifted quad fails.
            Texture2D input = Image(64, (x, y) => x < 32 ? Color.Red : Color.Blue);
            RenderTarget2D target = new RenderTarget2D(GameFixture.Game.GraphicsDevice, 64, 64);
            GameFixture.Game.GraphicsDevice.SetRenderTarget(target);
            Effect quad = GameFixture.Game.EmbeddedContent.Load<Effect>("DrawScreenQuad");
            quad.Parameters["InputTexture"].SetValue(input);
            XnGraphicsHelper.DrawFullScreenQuad(quad);
            // The render target is unset before GetData reads it back.
            GameFixture.Game.GraphicsDevice.SetRenderTarget(null);
            Color[] pixels = new Color[64 * 64];
            target.GetData(pixels);
            Assert.Equal(Color.Red, pixels[32 * 64 + 10]);
            Assert.Equal(Color.Blue, pixels[32 * 64 + 50]);
        }

        /// <summary>
        /// Resizes as the full-screen toggle does: the back buffer takes the preferred size and the
        /// game raises OnWindowResize.
        /// </summary>
        static void Resize(int width, int height)
        {
            // Flipping FullScreenEnable applies the new preferred size. The flag itself stays
            // flipped, so two calls return it to where it began.
            GraphicsDeviceManager graphics = (GraphicsDeviceManager)GameFixture.Game.Services.GetService(typeof(IGraphicsDeviceManager));
            graphics.PreferredBackBufferWidth = width;
            graphics.PreferredBackBufferHeight = height;
            GameFixture.Game.FullScreenEnable = !GameFixture.Game.FullScreenEnable;
        }

        [Fact]
        public void ResizeReplacesTheTargetsAndScalesAnEffectsArea()
        {
            // Kept so the old colour map can be checked as disposed once the resize swaps in new
            // targets.
            Texture2D colorMap = ForwardRenderer.GetInstance().ColorMap;
            GaussianBlur blur = new GaussianBlur();
            RenderTarget2D output = blur.EffectOutput;
            // Setting a viewport replaces the effect's output target, so the first output is
            // disposed, and the new one is taken for the resize check.
            blur.SetViewport(new Viewport(640, 0, 640, 360));
            Assert.True(output.IsDisposed);
            output = blur.EffectOutput;

            Resize(640, 360);
            Rectangle area = blur.EffectedArea.Bounds;
            Resize(1280, 720);
            // Captured between the two resizes: the area (640,0,640,360) became (320,0,320,180) at
            // 640x360, scaling with the back buffer.
            Assert.Equal(new Rectangle(320, 0, 320, 180), area);
            Assert.True(output.IsDisposed);
            Assert.True(colorMap.IsDisposed);
            Assert.Equal(1280, ForwardRenderer.GetInstance().ColorMap.Width);
        }

        [Fact]
        public void VertexIteratorStopsOnTheLastVertex()
        {
            // Two position-colour vertices. The iterator reads the position of each, and HasNext
            // turns false on the second rather than after it.
            VertexBuffer buffer = new VertexBuffer(GameFixture.Game.GraphicsDevice, VertexPositionColor.VertexDeclaration, 2, BufferUsage.None);
            buffer.SetData(new[] { new VertexPositionColor(new Vector3(1, 2, 3), Color.White), new VertexPositionColor(new Vector3(4, 5, 6), Color.White) });
            Utils.VertexElementUseageIterator positions = new Utils.VertexElementUseageIterator(buffer, VertexPositionColor.VertexDeclaration, VertexElementUsage.Position, 0);
            Assert.Equal(new[] { 1f, 2f, 3f }, positions.Element);
            Assert.True(positions.HasNext());
            positions.Next();
            Assert.Equal(new[] { 4f, 5f, 6f }, positions.Element);
            Assert.False(positions.HasNext());
        }

        [Fact]
        public void BlackWhiteTurnsColoursGrey()
        {
            // A uniform (200,40,10) image must come out with equal channels. The 50 to 120 band
            // accepts any usual greyscale of this colour, such as the plain average of 83.
            Color[] pixels = Result(new BlackWhite(), Image(64, (x, y) => new Color(200, 40, 10)));
            Color c = pixels[32 * 64 + 32];
            Assert.True(c.R == c.G && c.G == c.B && c.R > 50 && c.R < 120, c.ToString());
        }

        /// <summary>
        /// A back-buffer-sized image with a white 8x8 square in the middle.
        /// </summary>
        static Texture2D BrightSquare(Color background, out int w, out int h)
        {
            w = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            h = GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
            int cx = w / 2, cy = h / 2;
            Texture2D input = new Texture2D(GameFixture.Game.GraphicsDevice, w, h);
            Color[] data = new Color[w * h];
            for (int i = 0; i < data.Length; i++)
                data[i] = System.Math.Abs(i % w - cx + 0.5f) < 4 && System.Math.Abs(i / w - cy + 0.5f) < 4 ? Color.White : background;
            input.SetData(data);
            return input;
        }

        /// <summary>
        /// Unlike Result, the effect keeps the viewport it was built with, and the output is read
        /// at the input's size. Both tests therefore build the effect over the whole back buffer.
        /// </summary>
        static Color[] Pixels(Posteffect effect, Texture2D input)
        {
            effect.SetInputTexture(0, input);
            effect.CalculatePosteffectResult();
            Color[] pixels = new Color[input.Width * input.Height];
            effect.ResultTexture.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void GaussianBlurSpreadsABrightDot()
        {
            int w, h;
            Texture2D input = BrightSquare(Color.Black, out w, out h);
            Color[] pixels = Pixels(new GaussianBlur(new Viewport(0, 0, w, h)), input);
            // Nine pixels out is 6 beyond the square's last white column or row, so any red there
            // came from the blur. The centre dims below 255 as the square spreads, and a far
            // corner stays black.
            Assert.True(pixels[(h / 2) * w + w / 2 + 9].R > 5, "no spread to the side");
            Assert.True(pixels[(h / 2 + 9) * w + w / 2].R > 5, "no spread downward");
            Assert.True(pixels[(h / 2) * w + w / 2].R < 255);
            Assert.Equal(0, pixels[10 * w + 10].R);
        }

        [Fact]
        public void BloomBrightensAroundBrightPixels()
        {
            int w, h;
            Texture2D input = BrightSquare(new Color(20, 20, 20), out w, out h);
            Color[] pixels = Pixels(new Bloom(new Viewport(0, 0, w, h)), input);
            // Twelve pixels right is 9 past the square yet still brighter than the grey
            // background. Far from the square, the background value of 20 must pass through
            // unchanged.
            Assert.True(pixels[(h / 2) * w + w / 2 + 12].R > 20, "no glow beside the bright square");
            Assert.Equal(20, pixels[10 * w + 10].R);
        }
    }
}
