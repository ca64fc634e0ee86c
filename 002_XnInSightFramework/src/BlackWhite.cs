using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
  /// <summary>
  /// Encapsulates Objects for rendering the scene transformed into blackwhite colours.
  /// 
  /// Inherits directly from Posteffect.
  /// </summary>
  public class BlackWhite : Posteffect
  {
    /// <summary>
    /// Constructs a new instance. The viewport where this effect applies to is set to Covering the complete active Window.
    /// </summary>
    public BlackWhite()
      : base("ShaderFiles\\BlackWhite", true)
    {
      // Covers the full window. Use the other constructor to limit the effect to one scene
      // viewport.
      this._EffectedArea = XnInSightGame.GetInstance().FullWindowViewport;
    }

    /// <summary>
    /// Constructs a new instance. The viewport where this effect applies to is passed to the constructor.
    /// </summary>
    /// <param name="EffectedArea">Viewport to let the effect applie. Set this to the Viewport of the scene that is to be rendered
    /// into BlackWhite colorspace.</param>
    public BlackWhite(Viewport EffectedArea)
      : base("ShaderFiles\\BlackWhite", true)
    {
      this._EffectedArea = EffectedArea;
    }

    /// <summary>
    /// Performs the work needed to let the BlackWhite-effect take place.
    /// <br />The input textures are taken from the control textures of the input RenderTargets specified by this instance.
    /// The results are put into this instances _Output RenderTarget, where it can be acessed as texture.
    /// </summary>
    public override void CalculatePosteffectResult()
    {
      #region setup
      GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;

      // Saved so the previously bound target is rebound after drawing into _Output.
      RenderTargetBinding[] target = device.GetRenderTargets();

      device.SetRenderTarget(_Output);
      #endregion

      #region parameter setting
      // Only the first input texture is read. Its size also sets the quad mapping below.
      base.Parameters["InputTexture"].SetValue(_InputTextures[0]);
      #endregion

      #region drawing
      XnGraphicsHelper.DrawSnippetToFullScreenQuad(_EffectedArea, _InputTextures[0].Width, _InputTextures[0].Height, this);
      #endregion

      // If nothing was bound before, target is null, and passing null rebinds the back buffer.
      device.SetRenderTargets(target);

      // Read only after _Output is unbound, as a bound target cannot be read.
      _ResultTexture = _Output;
    }
  }
}
