using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    /// <summary>
    /// This class encapsualtes the calculation of a postprocessed rendertarget
    /// </summary>
    public abstract class Posteffect : Effect {
        protected RenderTarget2D _Output;
        protected Texture2D _ResultTexture;
        protected Viewport _EffectedArea;

        protected bool[] _InputSlotIsActive;
        protected Texture2D[] _InputTextures;

        /// <summary>
        /// Initializes a Posteffect instance
        /// </summary>
        /// <param name="EffectFile">Path and filename to the shaderfile the instance has to represent</param>
        /// <param name="isFullFrame">Specifies if the rendertarget is of window size or of the same size as the input</param>
        public Posteffect(String EffectFile, Boolean isFullFrame)
            : base(XnInSightGame.GetInstance().GraphicsDevice, XnInSightGame.GetInstance().Content.Load<Effect>(EffectFile).CloneTechnique()) {
            // 1x1 until an input is set or the window is resized.
            _Output = new RenderTarget2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1, 1, SurfaceFormat.Color);

            _EffectedArea = new Viewport(0,0, 1, 1);
            _ResultTexture = null;

            // Sixteen input slots, so SlotIndex must be 0–15.
            _InputSlotIsActive = new Boolean[16];
            _InputTextures = new Texture2D[16];
            for (Int32 i = 0; i < 16; i++) { _InputSlotIsActive[i] = false; }
            for (Int32 i = 0; i < 16; i++) { _InputTextures[i] = null; }

            if (isFullFrame) {
                GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
                // Full-frame effects resize _Output to the back buffer on every resize. Setting an
                // input also resizes it, to that input's size.
                XnInSightGame.GetInstance().OnWindowResize += (s, e) => 
                {
                    _Output = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, device.PresentationParameters.BackBufferFormat);
                };
            }
        }

        /// <summary>
        /// Sets the inputTextures and recalculates the outputTexture
        /// </summary>
        /// <param name="inputTexture">The input to blur</param>
        public void SetInputTexture(Int32 SlotIndex, Texture2D inputTexture) {
            _InputTextures[SlotIndex] = inputTexture;
            if (inputTexture != null) {
                // _Output is recreated only when a slot becomes active. Replacing the texture of
                // an active slot keeps the old size.
                if (!_InputSlotIsActive[SlotIndex]) {
                    _InputSlotIsActive[SlotIndex] = true;

                    _Output = new RenderTarget2D(GraphicsDevice, inputTexture.Width, inputTexture.Height, 1, inputTexture.Format);
                    _EffectedArea = new Viewport(0, 0, inputTexture.Width, inputTexture.Height);
                }
            }
            else {
                if (_InputSlotIsActive[SlotIndex]) {
                    _InputSlotIsActive[SlotIndex] = false;

                    Int32 Index = 0;
                    // The scan stops only at an active slot, so another slot must still be active
                    // when one is cleared.
                    for (; _InputSlotIsActive[Index] == false; Index++);

                    // _Output takes the size and format of the lowest active slot.
                    _Output = new RenderTarget2D(GraphicsDevice, _InputTextures[Index].Width, _InputTextures[Index].Height, 1, _InputTextures[Index].Format);
                    _EffectedArea = new Viewport(0, 0, _InputTextures[Index].Width, _InputTextures[Index].Height);
                }
            }
        }

        /// <summary>
        /// Calculate the Result by blurring the input
        /// </summary>
        public abstract void CalculatePosteffectResult();

        /// <summary>
        /// The target resolution the ResultTexture is big
        /// </summary>
        public Viewport EffectedArea { get { return _EffectedArea; } set { _EffectedArea = value; } }
        /// <summary>
        /// The inputTexture that will be blurred
        /// </summary>
        public Texture2D[] InputTextures { get { return _InputTextures; } set { _InputTextures = value; } }
        /// <summary>
        /// The outputTexture (only! valid after calling CalcBlending!)
        /// </summary>
        public Texture2D ResultTexture { get { return _ResultTexture; } }
    }
}
