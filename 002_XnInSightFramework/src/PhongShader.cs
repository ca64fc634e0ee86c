using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace XnInSightFramework
{
    /// <summary>
    /// This class implements the phong lighting model for a model mesh part.
    /// An ambient pass is drawn first, then the lights are added in passes of up to 4 lights.
    /// </summary>
    public class PhongShader : Shader
    {
        #region Variables
        /// <summary>
        /// If set to true all lights in the Light Manager will be used to render a part
        /// if not set to true only the 4 nearest lights will be used to draw a part.
        /// </summary>
        bool renderAllLights;

        /// <summary>
        /// This list will contain the sorted light list before the shader's lighting call.
        /// </summary>
        List<Light> ndSortedLights;

        /// <summary>
        /// Set by SetMaterialToUse and read only in BeginColorPass, so the material type must be
        /// set before BeginColorPass for the right technique to be chosen.
        /// </summary>
        private Material.MaterialType _materialTypeToDraw;
        #endregion


        /// <summary>
        /// The render states the passes switch between.
        /// </summary>
        internal static readonly DepthStencilState DepthLessEqual = new DepthStencilState() { DepthBufferFunction = CompareFunction.LessEqual };
        private static readonly DepthStencilState DepthLessEqualNoWrite = new DepthStencilState() { DepthBufferFunction = CompareFunction.LessEqual, DepthBufferWriteEnable = false };
        private static readonly BlendState AddLight = new BlendState() { ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One };

        #region Constructor
        /// <summary>
        /// Constructor of the PhongShader
        /// </summary>
        public PhongShader()
            : base(true)
        {
            // ContentManager hands back one shared instance per asset, so the effect is cloned to
            // keep this shader's parameter values separate from other users of the loaded effect.
            Effect loadEffect = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("Phong");
            _effect = loadEffect.Clone();

            // Some standart parameter settings like the default material and zeroed matrices

            _effect.Parameters["matWorld"].SetValue(Matrix.Identity);
            _effect.Parameters["matInvWorld"].SetValue(Matrix.Identity);

            _effect.Parameters["matView"].SetValue(Matrix.Identity);
            _effect.Parameters["matProjection"].SetValue(Matrix.Identity);

            _effect.Parameters["cameraPosition"].SetValue(new Vector3(0, 0, 0));

            _effect.Parameters["materialAmbient"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialDiffuse"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialSpecular"].SetValue(new Vector4(1, 1, 1, 1));
            _effect.Parameters["materialShiny"].SetValue(1.0f);

            // Four light slots, matching the four-lights-per-pass batching in
            // DrawModelMeshPartColorPass; all start zeroed.
            for (int i = 0; i < 4; i++)
            {
                _effect.Parameters["lights"].Elements[i].StructureMembers["position"].SetValue(
                    Vector4.Zero);

                _effect.Parameters["lights"].Elements[i].StructureMembers["color"].SetValue(
                    Vector4.Zero);

                _effect.Parameters["lights"].Elements[i].StructureMembers["range"].SetValue(0.0f);
                _effect.Parameters["lights"].Elements[i].StructureMembers["falloff"].SetValue(0.0f);
            }

            _effect.Parameters["DiffuseMap"].SetValue((Texture2D)null);
            _effect.Parameters["NormalMap"].SetValue((Texture2D)null);
            _effect.Parameters["HeightMap"].SetValue((Texture2D)null);

            // Default technique until BeginColorPass picks one from the material type.
            _effect.CurrentTechnique = _effect.Techniques["ColorMapMaterial"];
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the effect to the color rendering mode. This method also sets the correct
        /// graphics device render states.
        /// Use this method every frame before using any DrawModelMeshPart functions.
        /// Call this method before the Begin of the Color render Targe and after the binding of the
        /// Color render Targe.
        /// </summary>
        public override void BeginColorPass()
        {
            device = XnInSightGame.GetInstance().GraphicsDevice;
            // One/One additive blending lets each lighting pass add its lights on top of what is
            // already drawn. DrawModelMeshPartColorPass switches blending off for the ambient pass
            // and back on afterwards.
            device.BlendState = AddLight;

            // LessEqual rather than Less, so the lighting passes still pass the depth test on the
            // exact depth the ambient pass wrote for the same geometry.
            device.DepthStencilState = DepthLessEqual;

            // The normal-mapped variants share a technique with their base type. A type matching
            // none of these keeps the previous technique.
            if (_materialTypeToDraw == Material.MaterialType.ColorMaterial)
            {
                _effect.CurrentTechnique = _effect.Techniques["ColorMaterial"];
            }
            else if (_materialTypeToDraw == Material.MaterialType.ColorMaterialWithNormalMap)
            {
                _effect.CurrentTechnique = _effect.Techniques["ColorMaterial"];
            }
            else if (_materialTypeToDraw == Material.MaterialType.ColorMapMaterial)
            {
                _effect.CurrentTechnique = _effect.Techniques["ColorMapMaterial"];
            }
            else if (_materialTypeToDraw == Material.MaterialType.ColorMapMaterialWithNormalMap)
            {
                _effect.CurrentTechnique = _effect.Techniques["ColorMapMaterial"];
            }
            // The technique is fixed from here until End, so a material type change after this
            // call only affects technique choice at the next BeginColorPass.
        }

        /// <summary>
        /// Ends the color rendering pass. Call this method after every frame after using
        /// DrawModelMeshPart functions.
        /// Call this method before and the Color Render Target.
        /// </summary>
        public override void EndColorPass()
        {
        }

        /// <summary>
        /// Draws a model mesh part the the color rendering pass.
        /// Adds a material property and can use normal and height maps.
        /// Implements the phong lighting model.
        /// </summary>
        /// <param name="mesh">The model mesh to draw.</param>
        /// <param name="part">The mesh part to draw.</param>
        public override void DrawModelMeshPartColorPass(ModelMesh mesh, ModelMeshPart part, Vector3 modelPositon, float optionalModelRadius)
        {

            // The ambient pass writes depth and overwrites color without blending, laying down the
            // base that the lighting passes add to.
            device.DepthStencilState = DepthLessEqual;
            device.BlendState = BlendState.Opaque;

            _effect.CurrentTechnique.Passes["Ambient"].Apply();

            DrawHelper(mesh, part);


            // Lighting passes blend additively and do not write depth, so they only brighten
            // surfaces the ambient pass left visible.
            device.BlendState = AddLight;
            device.DepthStencilState = DepthLessEqualNoWrite;

            LightManager lightManager = LightManager.GetInstance();

            int numberOfDirectionalLights = lightManager.DirectionalLights.Count;

            // clever algorithm to ensure that on each pass there are __maxium__ 4 lights

            if (!renderAllLights)
            {
                if (numberOfDirectionalLights > lightManager.MaxDirectionalLights)
                    numberOfDirectionalLights = lightManager.MaxDirectionalLights;
            }

            int numberOfNonDirectionalLights = lightManager.NonDirectionalLights.Count;

            if (!renderAllLights)
            {
                if (numberOfNonDirectionalLights > lightManager.MaxNonDirectionalLights)
                    numberOfNonDirectionalLights = lightManager.MaxNonDirectionalLights;

                // The sorted list is refreshed only when the light count is capped. The loop below
                // reads it at indices 0 up to the capped count.
                ndSortedLights = lightManager.GetNonDirectionalLightsToDraw(modelPositon,
                    optionalModelRadius);
            }

            // lightsToCalculate counts the filled slots of the current batch. It is not reset
            // between the two loops, so both kinds of light share a batch. Example: 3 directional
            // plus 2 other lights give one pass with 4 lights, then a final pass with 1.
            int lightsToCalculate = 0;
            int index = 0;

            while (numberOfDirectionalLights != 0)
            {
                lightManager.DirectionalLights[index++].ApplyLight(
                    _effect.Parameters["lights"].Elements[lightsToCalculate++]);

                numberOfDirectionalLights--;

                if (lightsToCalculate == 4)
                {
                    _effect.Parameters["lightsToCalculate"].SetValue(4);
                    _effect.CurrentTechnique.Passes["Lighting"].Apply();

                    DrawHelper(mesh, part);

                    lightsToCalculate = 0;
                }
            }

            // Only the list index restarts; the partly filled batch carries over.
            index = 0;
            while (numberOfNonDirectionalLights != 0)
            {
                if (renderAllLights)
                {
                    lightManager.NonDirectionalLights[index++].ApplyLight(
                    _effect.Parameters["lights"].Elements[lightsToCalculate++]);
                }
                else
                {
                    ndSortedLights[index++].ApplyLight(
                   _effect.Parameters["lights"].Elements[lightsToCalculate++]);
                }

                numberOfNonDirectionalLights--;

                if (lightsToCalculate == 4)
                {
                    _effect.Parameters["lightsToCalculate"].SetValue(4);
                    _effect.CurrentTechnique.Passes["Lighting"].Apply();

                    DrawHelper(mesh, part);

                    lightsToCalculate = 0;
                }
            }

            // Draws the leftover batch of 1 to 3 lights. With no lights at all, only the ambient
            // pass is drawn.
            if (lightsToCalculate != 0)
            {
                _effect.Parameters["lightsToCalculate"].SetValue(lightsToCalculate);
                _effect.CurrentTechnique.Passes["Lighting"].Apply();

                DrawHelper(mesh, part);

            }
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Allows to set all lights in the light manager to render or just the 4 nearest lights
        /// to the part.
        /// </summary>
        public bool RenderAllLights
        {
            get { return renderAllLights; }
            set { renderAllLights = value; }
        }

        /// <summary>
        /// Sets the material that will be used to draw the next mesh model.
        /// Only sets effect material parameters.
        /// </summary>
        /// <param name="value"></param>
        public override void SetMaterialToUse(Material value)
        {
            // A null material falls back to the first standard material.
            if (value == null)
            {
                value = Material.StandardMaterials[0];
            }

            _materialTypeToDraw = value.Type;


            // Textures are bound only when their flag is set. Otherwise the texture from a
            // previously drawn material stays bound in the effect. Color-only types never touch
            // DiffuseMap or SpecularMap.
            if (value.Type == Material.MaterialType.ColorMaterial || value.Type == Material.MaterialType.ColorMaterialWithNormalMap)
            {
                _effect.Parameters["materialAmbient"].SetValue(value.AmbientColor);
                _effect.Parameters["materialDiffuse"].SetValue(value.DiffuseColor);
                _effect.Parameters["materialSpecular"].SetValue(value.SpecularColor);
                _effect.Parameters["materialShiny"].SetValue(value.Shiny);

                _effect.Parameters["normalmapping"].SetValue(value.NormalMapping);
                _effect.Parameters["parallaxmapping"].SetValue(value.ParallaxNormalMapping);

                if (value.NormalMapping == true)
                    _effect.Parameters["NormalMap"].SetValue(value.NormalMap);

                if (value.ParallaxNormalMapping == true)
                    _effect.Parameters["HeightMap"].SetValue(value.HeightMap);
            }

            if (value.Type == Material.MaterialType.ColorMapMaterial || value.Type == Material.MaterialType.ColorMapMaterialWithNormalMap)
            {
                _effect.Parameters["materialAmbient"].SetValue(value.AmbientColor);
                _effect.Parameters["materialDiffuse"].SetValue(value.DiffuseColor);
                _effect.Parameters["materialSpecular"].SetValue(value.SpecularColor);
                _effect.Parameters["materialShiny"].SetValue(value.Shiny);

                _effect.Parameters["normalmapping"].SetValue(value.NormalMapping);
                _effect.Parameters["parallaxmapping"].SetValue(value.ParallaxNormalMapping);

                if (value.ColorMapping == true)
                    _effect.Parameters["DiffuseMap"].SetValue(value.ColorMap);

                if (value.SpecularMapping == true)
                    _effect.Parameters["SpecularMap"].SetValue(value.SpecularMap);

                if (value.NormalMapping == true)
                    _effect.Parameters["NormalMap"].SetValue(value.NormalMap);

                if (value.ParallaxNormalMapping == true)
                    _effect.Parameters["HeightMap"].SetValue(value.HeightMap);
            }

        }
        #endregion

    }
}
