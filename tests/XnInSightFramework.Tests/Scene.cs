/*
 * Helpers shared by the tests. There is a GameState whose drawing is a delegate and which counts
 * its loads and unloads, a camera set up on the full window, and entities built from embedded
 * models with a red material. Render shows one frame of such a state and reads back the forward
 * renderer's colour map. Each state is created with the GameStateManager singleton under a unique
 * name from Name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework.Tests
{
    /// <summary>
    /// Test scenes: a state that draws whatever the test hands it, a camera and loaded entities.
    /// </summary>
    public static class Scene
    {
        public class State : GameState
        {
            public Action<GameTime> Draw;
            public int Loads, Unloads;
            public State(string name) : base(name, GameStateManager.getInstance()) { Initialize(); }
            public override void DrawScene(GameTime gameTime) { if (Draw != null) Draw(gameTime); }
            public override void LoadContent() { Loads++; base.LoadContent(); }
            public override void UnloadContent() { Unloads++; base.UnloadContent(); }
        }

        /// <summary>
        /// The counter behind Name gives each state its own name, because all states share one
        /// manager for the whole run.
        /// </summary>
        static int count;
        public static string Name() { return "test" + count++; }

        public static StaticCam Camera(Vector3 position, Vector3 lookAt)
        {
            StaticCam cam = new StaticCam();
            // Field of view 45, near plane 1, far plane 5000, which reaches the sphere placed 400
            // behind the origin as well as the 1000-radius hill.
            cam.Initialize(GameFixture.Game.FullWindowViewport, 45, 1, 5000);
            cam.Position = position;
            cam.lookAt = lookAt;
            // Updated once before returning, so the new position and look-at take effect before
            // the first use.
            cam.Update(0);
            return cam;
        }

        public static Entity Entity(string model, float scale, Vector3 position)
        {
            Entity entity = new Entity();
            entity.Initialise();
            entity.Model = GameFixture.Game.EmbeddedContent.Load<Model>(model);
            entity.LoadContent(null);
            // The diffuse colour (0.9,0.2,0.2) is what makes the render test see a red-dominated
            // centre.
            entity.Material = new Material(new Vector4(0.1f, 0.1f, 0.1f, 1), new Vector4(0.9f, 0.2f, 0.2f, 1), Vector4.One, 10);
            entity.WorldMatrix = Matrix.CreateScale(scale);
            entity.Position = position;
            // The bounding volume is refreshed after scale and position are set, so picking and
            // collision see the placed model.
            entity.BoundingVolume.UpdateBoundingVolume();
            return entity;
        }

        /// <summary>
        /// Shows the scene through the game's own frame: the state becomes active and the renderer
        /// draws its depth and colour passes.
        /// </summary>
        public static Color[] Render(Action<GameTime> draw)
        {
            State state = new State(Name());
            state.Draw = draw;
            // The state is active for exactly one game frame and then cleared, and the colour map
            // is read only after that frame.
            GameStateManager.getInstance().ActiveGameState = state;
            GameFixture.Game.RunOneFrame();
            GameStateManager.getInstance().ActiveGameState = null;
            Texture2D colorMap = ForwardRenderer.GetInstance().ColorMap;
            Color[] pixels = new Color[colorMap.Width * colorMap.Height];
            colorMap.GetData(pixels);
            return pixels;
        }

        public static Color Pixel(Color[] pixels, int x, int y)
        {
            // Indexes by the back buffer width, so the array must be back-buffer sized, as the
            // colour map is.
            return pixels[y * GameFixture.Game.GraphicsDevice.PresentationParameters.BackBufferWidth + x];
        }
    }
}
