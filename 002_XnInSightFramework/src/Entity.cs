/*
 * Scene object that pairs a Model with a world transform, a position, a material and a shader.
 * LoadContent needs Model set beforehand; it copies each mesh's vertex and index data into
 * CPU-side arrays, caches the absolute bone transforms and builds a bounding volume from the
 * entity. Draw culls that volume against the camera, configures the ForwardRenderer singleton with
 * the entity's shader and material, and renders every mesh part with its bone transform combined
 * with WorldMatrix and a translation to Position. UnloadContent drops these references again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    public class Entity {

        /// <summary>
        /// Set whenever WorldMatrix or Model is assigned, and exposed through Transformed.
        /// </summary>
        bool _transformedLastUpdatePass = true;

        private Model _Model;
        private Matrix[] _Bones;

        private Matrix _World;
        private Vector3 _Position;

        /// <summary>
        /// One array per mesh, in mesh order, taken from the first part's vertex buffer.
        /// </summary>
        private List<VertexPositionNormalTextureTangentBinormal[]> _VertexBufferCopy;
        /// <summary>
        /// Only one of the two index lists is created, matching IndexElementSize.
        /// </summary>
        private List<int[]> _IndexBufferCopy32;
        private List<short[]> _IndexBufferCopy16;
        private IndexElementSize _IndexElementSize;

        private Material _Material;
        private Shader _ShaderToUse = null;

        private XnIBoundingModel _boundingVolume;

        protected Dictionary<string, IterationBuffer> _IterationBuffers;
        
        public virtual void Initialise() {
            _World = Matrix.Identity;
            _Position = new Vector3();
            
        }
        /// <summary>
        /// Loads the models content (respecting submeshes).
        /// </summary>
        /// <param name="ContentManagerToLoadIn">Content manager.</param>
        public virtual void LoadContent(ContentManager ContentManagerToLoadIn) {
            _VertexBufferCopy = new List<VertexPositionNormalTextureTangentBinormal[]>();

            // The first mesh part decides which index list exists, so meshes are expected to share
            // the first mesh's index size.
            if (Model.Meshes[0].MeshParts[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits) {
                _IndexBufferCopy16 = new List<short[]>();
                _IndexElementSize = IndexElementSize.SixteenBits;
            } else {
                _IndexBufferCopy32 = new List<int[]>();
                _IndexElementSize = IndexElementSize.ThirtyTwoBits;
            }
            //Buffervariablen zum Kopieren der Daten
            VertexPositionNormalTextureTangentBinormal[] tmpVert;
            short[] tmpIndex16;
            int[] tmpIndex32;

            foreach (ModelMesh Mesh in Model.Meshes) {
                // The parts of a mesh share one vertex buffer. The data is read as the 56-byte
                // tangent-frame layout.
                tmpVert = new VertexPositionNormalTextureTangentBinormal[Mesh.MeshParts[0].VertexBuffer.VertexCount];
                Mesh.MeshParts[0].VertexBuffer.GetData(tmpVert);
                _VertexBufferCopy.Add(tmpVert);
                if (Mesh.MeshParts[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits) {
                    // 16-bit indices here; 32-bit indices below.
                    tmpIndex16 = new short[Mesh.MeshParts[0].IndexBuffer.IndexCount];
                    Mesh.MeshParts[0].IndexBuffer.GetData(tmpIndex16);
                    _IndexBufferCopy16.Add(tmpIndex16);
                } else {
                    tmpIndex32 = new int[Mesh.MeshParts[0].IndexBuffer.IndexCount];
                    Mesh.MeshParts[0].IndexBuffer.GetData(tmpIndex32);
                    _IndexBufferCopy32.Add(tmpIndex32);
                }
            }

            //World Transforms (AbsoluteBoneTransforms)
            Bones = new Matrix[Model.Bones.Count];
            // Absolute transforms place each bone in model space; Draw picks them by each mesh's
            // ParentBone index.
            _Model.CopyAbsoluteBoneTransformsTo(Bones);

            // Built last, once the copies and bone transforms above are filled in.
            _boundingVolume = new XnIBoundingModel(this);

            // A default PhongShader is created only if none was assigned through Shader before
            // loading.
            if(_ShaderToUse == null)
                _ShaderToUse = new PhongShader();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// content of the GameEntity if necessary.
        /// </summary>
        public virtual void UnloadContent() {
            _Model = null;
            _Bones = null;
            // Relies on LoadContent having run, since the vertex list is created there; the index
            // lists are checked because only one of them exists.
            _VertexBufferCopy.Clear();
            if (_IndexBufferCopy32 != null)
                _IndexBufferCopy32.Clear();
            if (_IndexBufferCopy16 != null)
                _IndexBufferCopy16.Clear();
            _Material = null;
            _boundingVolume = null;
            _IterationBuffers = null;
        }

        /// <summary>
        /// The entity should update itself in this method.
        /// </summary>
        public virtual void Update(float dt) {
            
        }
        public virtual void Draw(AbstractCamera cam) {
            // Culling uses the axis-aligned box around the bounding volume; with culling off the
            // camera reports everything visible.
            if(!cam.CanSee(BoundingVolume.GetSurroundingBox()))
                return;

            // setting the shader implementation
            ForwardRenderer.GetInstance().Shader = _ShaderToUse;

            // The material is pushed only when the renderer says the current shader needs one.
            if(ForwardRenderer.GetInstance().ShaderNeedsMaterial)
                _ShaderToUse.SetMaterialToUse(_Material);

            // Position is applied after WorldMatrix, so rotation and scale in WorldMatrix do not
            // move the translation: with WorldMatrix rotating 90° about Y and Position (10,0,0),
            // the model still sits at x=10.
            Matrix matrix = WorldMatrix * Matrix.CreateTranslation(Position);


            // Beginn and End bracket all mesh parts of this entity.
            ForwardRenderer.GetInstance().Beginn();
            foreach (ModelMesh mesh in Model.Meshes) {
                // Each mesh is placed first by its parent bone's absolute transform, then by the
                // entity transform.
                _ShaderToUse.World = Bones[mesh.ParentBone.Index] * matrix;


                foreach (ModelMeshPart part in mesh.MeshParts) {
                    ForwardRenderer.GetInstance().DrawModelMeshPartColorPass(mesh, part, Position, 0f);

                }
            }
            ForwardRenderer.GetInstance().End();

            // In debug mode the bounding volume is drawn after the model.
            if(XnInSightGame.GetInstance().DebugFlag)
                BoundingVolume.Draw(cam);
        }


        #region Getters and Setters
        /// <summary>
        /// The World matrix of the GameEntity.
        /// </summary>
        public Matrix WorldMatrix {
            get { return _World; }
            set { _World = value;
                  _transformedLastUpdatePass = true;
            }
        }
        /// <summary>
        /// Alternative way to specify an entities world transform.
        /// </summary>
        public Vector3 Position {
            get { return _Position; }
            set { _Position = value; }
        }
        /// <summary>
        /// The entity's model.
        /// </summary>
        public Model Model {
            get { return _Model; }
            set { _Model = value;
                _transformedLastUpdatePass = true;
            }
        }
        /// <summary>
        /// The entity's material.
        /// </summary>
        public Material Material {
            get { return _Material; }
            set { _Material = value; }
        }
        /// <summary>
        /// Bones definition of the entity.
        /// </summary>
        public Matrix[] Bones {
            get { return _Bones; }
            set { _Bones = value; }
        }

        public XnIBoundingModel BoundingVolume {
            get { return _boundingVolume; }
        }

        public bool Transformed {
            get { return _transformedLastUpdatePass; }
        }

        public Dictionary<string, IterationBuffer> IterationBuffers {
            get { return _IterationBuffers; }
        }

        public List<VertexPositionNormalTextureTangentBinormal[]> VertexBufferCopy {
            get { return _VertexBufferCopy; }
        }

        public List<short[]> IndexBufferCopy16 {
            get { return _IndexBufferCopy16; }
        }

        public List<int[]> IndexBufferCopy32 {
            get { return _IndexBufferCopy32; }
        }

        public IndexElementSize IndexElementSize {
            get{ return _IndexElementSize; }
        }

        public Shader Shader {
            get { return _ShaderToUse; }
            set { _ShaderToUse = value; }
        }
        #endregion
    }
}
