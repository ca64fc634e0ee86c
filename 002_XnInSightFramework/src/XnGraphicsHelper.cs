/*
 * Static helpers that draw a textured rectangle with a given effect, built from four vertices and
 * two triangles. The public overloads differ only in how the rectangle and its texture region are
 * given: as the clip-space full screen, as fractions of the target with a top-left origin, as
 * pixels, or as texel rectangles of a source texture. Each overload converts its input to
 * clip-space positions and texture coordinates and hands the vertices to Draw. Draw shifts them by
 * half a pixel, turns off depth writes and blending, applies the chosen pass and then restores the
 * previous depth and blend states. Every overload without a pass argument passes null, so Draw
 * uses the first pass of the effect's current technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    public class XnGraphicsHelper
    {
        #region Full Screen Quad

        public static void DrawFullScreenQuad(Effect EffectToUse, EffectPass PassToUse)
        {
            // Corners go in the order bottom-left, top-left, top-right, bottom-right, which is the
            // order Draw's index list expects.
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            vertices[0].Position = new Vector3(-1f, -1f, 0f);
            vertices[1].Position = new Vector3(-1f, 1f, 0f);
            vertices[2].Position = new Vector3(1f, 1f, 0f);
            vertices[3].Position = new Vector3(1f, -1f, 0f);

            // Texture v runs downward while clip-space y runs upward, so the bottom-left corner
            // samples (0,1).
            vertices[0].TextureCoordinate = new Vector2(0f, 1f);
            vertices[1].TextureCoordinate = new Vector2(0f, 0f);
            vertices[2].TextureCoordinate = new Vector2(1f, 0f);
            vertices[3].TextureCoordinate = new Vector2(1f, 1f);

            Draw(ref vertices, EffectToUse, PassToUse);

        }

        public static void DrawFullScreenQuad(Effect EffectToUse)
        {
            DrawFullScreenQuad(EffectToUse, null);
        }

        #endregion

        #region NPC Quad

        // MSDN -> four corner vertices are (0,0,0)(1,0,0) (1,1,0) (0,1,0)

        public static void DrawNPCQuad(Vector2 Position, Vector2 Size, Effect EffectToUse, EffectPass PassToUse, bool TexCoordFullScreen)
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            // With TexCoordFullScreen, the texture coordinates equal the quad's own rectangle, so
            // a screen-sized texture is sampled at the same place the quad covers. Otherwise the
            // whole texture is stretched over the quad.
            if (TexCoordFullScreen)
            {
                // Texture coordinates can vary from [0,0] to [1,1].
                vertices[0].TextureCoordinate = Position + new Vector2(0, Size.Y);
                vertices[1].TextureCoordinate = Position;
                vertices[2].TextureCoordinate = Position + new Vector2(Size.X, 0);
                vertices[3].TextureCoordinate = Position + new Vector2(Size.X, Size.Y);
            }
            else
            {
                vertices[0].TextureCoordinate = new Vector2(0f, 1f);
                vertices[1].TextureCoordinate = new Vector2(0f, 0f);
                vertices[2].TextureCoordinate = new Vector2(1f, 0f);
                vertices[3].TextureCoordinate = new Vector2(1f, 1f);
            }

            // Position and Size are fractions of the target with y measured down from the top, and
            // 1 - y flips that into an upward axis. For Position (0.25, 0.25) and Size (0.5, 0.5),
            // corner 0 becomes (0.25, 0.25) here and (-0.5, -0.5) after the mapping below, and
            // corner 2 ends at (0.5, 0.5).
            vertices[0].Position = new Vector3(Position.X, 1f - Position.Y - Size.Y, 0f);
            vertices[1].Position = new Vector3(Position.X, 1f - Position.Y, 0f);
            vertices[2].Position = new Vector3(Position.X + Size.X, 1f - Position.Y, 0f);
            vertices[3].Position = new Vector3(Position.X + Size.X, 1f - Position.Y - Size.Y, 0f);

            //  [0,1] -> [-1,1] to fit into the NPC-Quad.
            vertices[0].Position = (vertices[0].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[1].Position = (vertices[1].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[2].Position = (vertices[2].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[3].Position = (vertices[3].Position * 2) - new Vector3(1f, 1f, 0f);

            Draw(ref vertices, EffectToUse, PassToUse);
        }

        public static void DrawNPCQuad(Vector2 Position, Vector2 Size, Effect EffectToUse, bool TexCoordFullScreen)
        {
            DrawNPCQuad(Position, Size, EffectToUse, null, TexCoordFullScreen);
        }

        #endregion

        #region Screen Coord Quad

        public static void DrawScreenCoordQuad(int x, int y, int width, int height, Effect effectToUse, EffectPass PassToUse, bool TexCoordFullScreen)
        {
            // Pixels become fractions of the back buffer. With a 1280-pixel-wide back buffer, x =
            // 320 becomes 0.25.
            float x_Factor = 1f / XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth;
            float y_Factor = 1f / XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight;
            Vector2 Position = new Vector2(x * x_Factor, y * y_Factor);
            Vector2 Size = new Vector2(width * x_Factor, height * y_Factor);
            DrawNPCQuad(Position, Size, effectToUse, PassToUse, TexCoordFullScreen);
        }

        public static void DrawScreenCoordQuad(int x, int y, int width, int height, Effect effectToUse, bool TexCoordFullScreen)
        {
            DrawScreenCoordQuad(x, y, width, height, effectToUse, null, TexCoordFullScreen);
        }

        #endregion

        #region Draw Snippet To Quad made from Viewport

        public static void DrawSnippetToQuad(int SnippedX, int SnippedY, int SnippedWidth, int SnippedHeight, int SourceWidth, int SourceHeight,
                                             int QuadX, int QuadY, int QuadWidth, int QuadHeight, Effect EffectToUse, EffectPass PassToUse)
        {
            // The snippet is measured against the source texture size, which yields texture
            // coordinates in [0,1].
            Vector2 OneOverSourceSize = new Vector2(1f / SourceWidth, 1f / SourceHeight);
            Vector2 SnippedPos = new Vector2(SnippedX * OneOverSourceSize.X, SnippedY * OneOverSourceSize.Y);
            Vector2 SnippedSize = new Vector2(SnippedWidth * OneOverSourceSize.X, SnippedHeight * OneOverSourceSize.Y);

            // The quad is measured against the render target bound at slot 0, so a render target
            // must be set whenever this overload is called.
            Vector2 OneOverTargetSize = new Vector2( 1f /  CurrentTarget().Width, 
                1f / CurrentTarget().Height);
            Vector2 QuadPos = new Vector2(QuadX * OneOverTargetSize.X, QuadY * OneOverTargetSize.Y);
            Vector2 QuadSize = new Vector2(QuadWidth * OneOverTargetSize.X, QuadHeight * OneOverTargetSize.Y);

            DrawSnippetToQuad(SnippedPos, SnippedSize, QuadPos, QuadSize, EffectToUse, PassToUse);
        }

        public static void DrawSnippetToQuad(int SnippedX, int SnippedY, int SnippedWidth, int SnippedHeight, int SourceWidth, int SourceHeight,
                                             int QuadX, int QuadY, int QuadWidth, int QuadHeight, Effect EffectToUse)
        {
            DrawSnippetToQuad(SnippedX, SnippedY, SnippedWidth, SnippedHeight, SourceWidth, SourceHeight, QuadX, QuadY, QuadWidth, QuadHeight, EffectToUse, null);
        }

        #endregion

        #region Draw Snippet To Full Screen Quad

        public static void DrawSnippetToFullScreenQuad(Viewport Viewport, int SourceWidth, int SourceHeight, Effect EffectToUse, EffectPass PassToUse)
        {
            Vector2 OneOverSourceSize = new Vector2(1f / SourceWidth, 1f / SourceHeight);
            // The viewport rectangle picks the part of the source texture shown across the whole
            // screen. A 400x300 viewport at (400, 0) of an 800x600 source gives position (0.5, 0)
            // and size (0.5, 0.5).
            Vector2 SnippedPos = new Vector2(Viewport.X * OneOverSourceSize.X, Viewport.Y * OneOverSourceSize.Y);
            Vector2 SnippedSize = new Vector2(Viewport.Width * OneOverSourceSize.X, Viewport.Height * OneOverSourceSize.Y);
            
            DrawSnippetToFullScreenQuad(SnippedPos, SnippedSize, EffectToUse, PassToUse);
        }

        public static void DrawSnippetToFullScreenQuad(Viewport Viewport, int SourceWidth, int SourceHeight, Effect EffectToUse)
        {
            DrawSnippetToFullScreenQuad(Viewport, SourceWidth, SourceHeight, EffectToUse, null);
        }

        #endregion

        #region Draw Snippet To Quad using OGL TexCoords

        public static void DrawSnippetToQuad(Vector2 SnippedPos, Vector2 SnippedSize, Vector2 QuadPosition, Vector2 QuadSize, Effect EffectToUse, EffectPass PassToUse)
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            // Snippet coordinates are in texture space with v pointing down, so corner 0 at the
            // bottom takes the snippet's lower edge.
            vertices[0].TextureCoordinate = SnippedPos + new Vector2(0, SnippedSize.Y);
            vertices[1].TextureCoordinate = SnippedPos;
            vertices[2].TextureCoordinate = SnippedPos + new Vector2(SnippedSize.X, 0);
            vertices[3].TextureCoordinate = SnippedPos + new Vector2(SnippedSize.X, SnippedSize.Y);

            // Uses the same conversion from a top-left origin to clip space as DrawNPCQuad.
            vertices[0].Position = new Vector3(QuadPosition.X, 1f - QuadPosition.Y - QuadSize.Y, 0f);
            vertices[1].Position = new Vector3(QuadPosition.X, 1f - QuadPosition.Y, 0f);
            vertices[2].Position = new Vector3(QuadPosition.X + QuadSize.X, 1f - QuadPosition.Y, 0f);
            vertices[3].Position = new Vector3(QuadPosition.X + QuadSize.X, 1f - QuadPosition.Y - QuadSize.Y, 0f);

            //  [0,1] -> [-1,1] to fit into the NPC-Quad.
            vertices[0].Position = (vertices[0].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[1].Position = (vertices[1].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[2].Position = (vertices[2].Position * 2) - new Vector3(1f, 1f, 0f);
            vertices[3].Position = (vertices[3].Position * 2) - new Vector3(1f, 1f, 0f);

            Draw(ref vertices, EffectToUse, PassToUse);
        }

        public static void DrawSnippetToQuad(Vector2 SnippedPos, Vector2 SnippedSize, Vector2 QuadPosition, Vector2 QuadSize, Effect EffectToUse)
        {
            DrawSnippetToQuad(SnippedPos, SnippedSize, QuadPosition, QuadSize, EffectToUse, null);
        }

        public static void DrawSnippetToFullScreenQuad(Vector2 SnippedPos, Vector2 SnippedSize, Effect EffectToUse, EffectPass PassToUse)
        {
            VertexPositionTexture[] vertices = new VertexPositionTexture[4];

            //Create a fullscreen quad
            vertices[0].Position = new Vector3(-1f, -1f, 0f);
            vertices[1].Position = new Vector3(-1f, 1f, 0f);
            vertices[2].Position = new Vector3(1f, 1f, 0f);
            vertices[3].Position = new Vector3(1f, -1f, 0f);

            // Only the texture region varies here; the positions always cover the full screen.
            vertices[0].TextureCoordinate = SnippedPos + new Vector2(0, SnippedSize.Y);
            vertices[1].TextureCoordinate = SnippedPos;
            vertices[2].TextureCoordinate = SnippedPos + new Vector2(SnippedSize.X, 0);
            vertices[3].TextureCoordinate = SnippedPos + new Vector2(SnippedSize.X, SnippedSize.Y);

            Draw(ref vertices, EffectToUse, PassToUse);
        }

        public static void DrawSnippetToFullScreenQuad(Vector2 SnippedPos, Vector2 SnippedSize, Effect EffectToUse)
        {
            DrawSnippetToFullScreenQuad(SnippedPos, SnippedSize, EffectToUse, null);
        }

        #endregion

        /// <summary>
        /// The render target bound at slot 0.
        /// </summary>
        private static RenderTarget2D CurrentTarget()
        {
            // GetRenderTargets returns an empty array while drawing to the back buffer, so
            // indexing slot 0 requires a bound target.
            return (RenderTarget2D)XnInSightGame.GetInstance().GraphicsDevice.GetRenderTargets()[0].RenderTarget;
        }

        /// <summary>
        /// Shifts the passed vertices in place. Every caller builds a fresh array, so the shift
        /// never accumulates.
        /// </summary>
        private static void Draw(ref VertexPositionTexture[] vertices, Effect EffectToUse, EffectPass PassToUse)
        {

            int[] indices = new int[6];

            // Handle vertices offset, applied by directX (not OpenGL)
            // Point(0, 0) lies in the left upper corner
            float backbufferWidth,backbufferHeight;
            // The pixel size comes from the bound render target if there is one, and from the back
            // buffer otherwise.
            if (XnInSightGame.GetInstance().GraphicsDevice.GetRenderTargets().Length == 0)
            {
                backbufferWidth   = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferWidth;
                backbufferHeight  = XnInSightGame.GetInstance().GraphicsDevice.PresentationParameters.BackBufferHeight;
            }
            else
            {
                backbufferWidth = CurrentTarget().Width;
                backbufferHeight = CurrentTarget().Height;
            }
                // Clip space spans 2 units across the width, so 1/width is half a pixel. For an
                // 800-pixel target the vertices move 0.00125 left, and by the matching
                // height-based amount up, which lines texel centres up with pixel centres under
                // the Direct3D rule noted above.
                float x_Factor = 1f / backbufferWidth;
            float y_Factor = 1f / backbufferHeight;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Position.X -= x_Factor;
                vertices[i].Position.Y += y_Factor;
            }

            // Two triangles, 0-1-2 and 2-3-0, share the diagonal from the top-right to the
            // bottom-left corner.
            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 2;
            indices[4] = 3;
            indices[5] = 0;

            GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
            
            //save states
            // The quad must not overwrite the depth buffer. Depth testing itself is left as the
            // caller set it.
            DepthStencilState oldDepthState = device.DepthStencilState;
            // A new state object copies the caller's depth test settings with writing switched
            // off. The caller's own state object is left untouched so it can be put back
            // afterwards.
            device.DepthStencilState = new DepthStencilState() { DepthBufferEnable = oldDepthState.DepthBufferEnable, DepthBufferFunction = oldDepthState.DepthBufferFunction, DepthBufferWriteEnable = false };

            BlendState oldBlendState = device.BlendState;
            // With opaque blending, the pass output replaces the target pixels whatever blend
            // state the caller had set.
            device.BlendState = BlendState.Opaque;

            if (PassToUse == null)
                EffectToUse.CurrentTechnique.Passes[0].Apply();
            else
                PassToUse.Apply();

            // Draws straight from the user array without a vertex buffer: 4 vertices and 2
            // triangles.
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, 2);

            //restore saved states
            device.DepthStencilState = oldDepthState;
            // The previous state objects are put back, so callers keep their own depth and blend
            // setup after the quad is drawn.
            device.BlendState = oldBlendState;

        }
    }
}
