/*
 * Holds the colour, shininess and texture settings of a surface and records which texture maps are
 * present. Each constructor fills in colours and textures and picks a MaterialType. The two colour
 * constructors use ColorMaterial and the texture constructor uses ColorMapMaterial; the first and
 * third switch to their WithNormalMap variant when given a non-null normal map. Texture setters
 * also raise boolean flags, which are read back through the mapping properties.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    public class Material
    {
        /// <summary>
        /// These are the four combinations of flat colour or colour map, with or without a normal
        /// map. Height and specular maps do not change the type.
        /// </summary>
        public enum MaterialType
        {
            ColorMaterial,
            ColorMaterialWithNormalMap,
            ColorMapMaterial,
            ColorMapMaterialWithNormalMap
        };

        protected Vector4 _ambientColor;
        protected Vector4 _diffuseColor;
        protected Vector4 _specularColor;
        protected float _shiny;

        protected Texture2D _colorMap;
        protected Texture2D _normalMap;
        protected Texture2D _heightMap;
        protected Texture2D _specularMap;

        protected bool _colorMapping;
        protected bool _specularMapping;
        protected bool _normalMapping;
        protected bool _parallaxNormalMapping;
        protected MaterialType _type;

        /// <summary>
        /// Two shared colour-only materials with white specular and shininess 20. The second has a
        /// reddish diffuse colour and an ambient alpha of 0.5. Because they are static instances,
        /// changing one through its setters changes it for every user.
        /// </summary>
        public static Material[] StandardMaterials =
        {
            new Material(new Vector4(.04f, .035f, .1f,1f),new Vector4(.8f, .8f, .8f,1f),new Vector4(1f, 1f, 1f,1f),20,null,null),
            new Material(new Vector4(.1f, .035f, .035f,.5f),new Vector4(.8f, .4f, .4f,1f),new Vector4(1f, 1f, 1f,1f),20,null,null)
        };

        public Material(Vector4 ambient, Vector4 diffuse, Vector4 specular,
            float shiny, Texture2D normalMap, Texture2D heightMap)
        {
            _ambientColor = ambient;
            _diffuseColor = diffuse;
            _specularColor = specular;
            _shiny = shiny;

            _type = MaterialType.ColorMaterial;

            if (normalMap != null)
            {
                NormalMap = normalMap;
                _type = MaterialType.ColorMaterialWithNormalMap;
                // A height map is kept only alongside a normal map; on its own it is ignored.
                if (heightMap != null)
                {
                    HeightMap = heightMap;
                }
            }
        }

        public Material(Vector4 ambient, Vector4 diffuse, Vector4 specular, float shiny)
        {
            _ambientColor = ambient;
            _diffuseColor = diffuse;
            _specularColor = specular;
            _shiny = shiny;

            _type = MaterialType.ColorMaterial;
            NormalMap = null;
            HeightMap = null;
        }

        public Material(Vector4 ambient, Texture2D colorMap, Texture2D specularMap, float shiny, Texture2D normalMap, Texture2D heightMap)
        {
            _ambientColor = ambient;
            _shiny = shiny;
            // Diffuse and specular colours are not set here and keep their zero default.
            ColorMap = colorMap;
            SpecularMap = specularMap;

            _type = MaterialType.ColorMapMaterial;

            if (normalMap != null)
            {
                NormalMap = normalMap;
                _type = MaterialType.ColorMapMaterialWithNormalMap;
                if (heightMap != null)
                {
                    HeightMap = heightMap;
                }
            }
        }

        #region Properties

        public bool NormalMapping { get { return _normalMapping; } }
        public bool ColorMapping { get { return _colorMapping; } }
        public bool ParallaxNormalMapping { get { return _parallaxNormalMapping; } }
        public bool SpecularMapping { get { return _specularMapping; } }

        /// <summary>
        /// Each setter turns its matching flag on, and nothing in this class turns a flag off.
        /// </summary>
        public Texture2D ColorMap { get { return _colorMap; } set { _colorMap = value; _colorMapping = true; } }
        public Texture2D NormalMap { get { return _normalMap; } set { _normalMap = value; _normalMapping = true; } }
        public Texture2D HeightMap { get { return _heightMap; } set { _heightMap = value; _parallaxNormalMapping = true; } }
        public Texture2D SpecularMap { get { return _specularMap; } set { _specularMap = value; _specularMapping = true; } }

        public Vector4 AmbientColor { get { return _ambientColor; } set { _ambientColor = value; } }        
        public Vector4 DiffuseColor { get { return _diffuseColor; } set { _diffuseColor = value; } }
        public Vector4 SpecularColor { get { return _specularColor; } set { _specularColor = value; } }

        public float Shiny { get { return _shiny; } set { _shiny = value; } }

        /// <summary>
        /// Fixed by the constructor that ran; later texture setters do not update it.
        /// </summary>
        public MaterialType Type { get { return _type; } }

        #endregion Properties
    }
}
