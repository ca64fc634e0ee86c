/*
 * Loads each listed effect, font, texture and model through the game's embedded content manager
 * and requires every one to exist. Fonts must also give a positive width for a sample string, and
 * models must have at least one mesh, so an asset that loads but holds nothing still fails.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XnInSightFramework.Tests
{
    public class ContentTests : GameTest
    {
        [Fact]
        public void EveryEmbeddedAssetLoads()
        {
            var content = GameFixture.Game.EmbeddedContent;
            foreach (string effect in new[] { "Standard", "Phong", "Drawing", "DrawScreenQuad", "Bloom", "GaussianBlur", "BlackWhite" })
                Assert.NotNull(content.Load<Effect>(effect));
            foreach (string font in new[] { "DebugText", "F_Menu" })
                Assert.True(content.Load<SpriteFont>(font).MeasureString("Score 12").X > 0);
            foreach (string texture in new[] { "ArrowLeft", "ArrowRight", "ArrowLeftSelected", "ArrowRightSelected", "cursor_cross", "DrawingSampleTexture", "PlayerOne", "PlayerTwo", "PlayerThree", "PlayerFour", "Keyboard" })
                Assert.NotNull(content.Load<Texture2D>(texture));
            foreach (string model in new[] { "sphere", "coords", "fighter" })
                Assert.NotEmpty(content.Load<Model>(model).Meshes);
        }
    }
}
