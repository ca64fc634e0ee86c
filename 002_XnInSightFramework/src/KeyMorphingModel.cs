/*
 * Blends a model between several key shapes by linearly interpolating vertex data and writing the
 * result back into the drawn model's vertex buffers. The constructor only prepares two content
 * managers. LoadContent must run before MorphValues is set, because it sizes the per-mesh state
 * and copies every key's vertex floats into memory. Setting MorphValues marks which meshes got a
 * new weight and calls applyMorphValues, which rebuilds and uploads only those meshes. Only the
 * first mesh part of each mesh is read and written, and ModelToDraw returns the model whose
 * buffers receive the blend.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Model which is able to morph, all Keys have to consist of the exactly same number of Meshes, MeshParts and vertices!
    /// </summary>
    public class KeyMorphingModel
    {
        /// <summary>
        /// Loaded through _content from the first key path. Each blend overwrites its vertex
        /// buffers, so this is the model that is drawn.
        /// </summary>
        protected Model baseModel;
        protected ContentManager _content;
        /// <summary>
        /// Separate manager for the key models. A ContentManager caches per instance, so the key
        /// loaded from the same path as baseModel is a distinct object here, and all keys can be
        /// unloaded once their data is copied.
        /// </summary>
        protected ContentManager _tmpCm;

        protected List<string> keyPaths;
        protected int numberOfKeys;

        //bufferIdx: Mesh, Key, Vertex
        protected List<List<float[]>> vertexBuffers;

        //bufferIdx: morphValue, Vertex
        protected List<float[]> currentVertexBuffer;
        /// <summary>
        /// Weight per mesh, which applyMorphValues scales over the key list.
        /// </summary>
        protected float[] lastMorphValues;
        /// <summary>
        /// False for a mesh whose weight changed in the latest MorphValues set, which makes
        /// applyMorphValues rebuild that mesh.
        /// </summary>
        protected bool[] lastMorphKeysUpToDate;

        public KeyMorphingModel(List<string> keyPaths)
        {
            _content = new ContentManager(XnInSightGame.GetInstance().Content.ServiceProvider);
            _content.RootDirectory = XnInSightGame.GetInstance().Content.RootDirectory;
            _tmpCm = new ContentManager(XnInSightGame.GetInstance().Content.ServiceProvider);
            _tmpCm.RootDirectory = XnInSightGame.GetInstance().Content.RootDirectory;
            this.keyPaths = keyPaths;

            
        }

        public virtual void LoadContent()
        {
            // Loaded from a different manager than the keys, so baseModel and keys[0] do not share
            // vertex buffers.
            baseModel = _content.Load<Model>(keyPaths[0]);
            List<Model> keys = new List<Model>();

            foreach (string path in keyPaths)
            {
                keys.Add(_tmpCm.Load<Model>(path));
            }

            numberOfKeys = keys.Count;
            // Sized by the first key's mesh count, which every key is expected to match.
            lastMorphValues = new float[keys[0].Meshes.Count];
            lastMorphKeysUpToDate = new bool[keys[0].Meshes.Count];

            vertexBuffers = new List<List<float[]>>();
            currentVertexBuffer = new List<float[]>();

            for (int meshIdx = 0; meshIdx < keys[0].Meshes.Count; meshIdx++)
            {
                vertexBuffers.Add(new List<float[]>());
                // Float count per mesh is the vertex count times the stride in bytes, divided by 4
                // bytes per float. For example, 100 vertices with a 32-byte stride give 800
                // floats.
                currentVertexBuffer.Add(new float[keys[0].Meshes[meshIdx].MeshParts[0].VertexBuffer.VertexCount * keys[0].Meshes[meshIdx].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4]);
            }

            for (int meshIdx = 0; meshIdx < vertexBuffers.Count; meshIdx++)
            {
                for (int keyIdx = 0; keyIdx < keys.Count; keyIdx++)
                {
                    vertexBuffers[meshIdx].Add(new float[keys[keyIdx].Meshes[meshIdx].MeshParts[0].VertexBuffer.VertexCount * keys[0].Meshes[meshIdx].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4]);
                }
            }
            
            for (int meshIdx = 0; meshIdx < vertexBuffers.Count; meshIdx++)
            {
                for (int keyIdx = 0; keyIdx < keys.Count; keyIdx++)
                {
                    // Copies each key's raw vertex floats with every vertex element, so positions,
                    // normals and texture coordinates are all blended alike.
                    keys[keyIdx].Meshes[meshIdx].MeshParts[0].VertexBuffer.GetData<float>(vertexBuffers[meshIdx][keyIdx]);
                }
            }

            for (int meshIdx = 0; meshIdx < keys[0].Meshes.Count; meshIdx++)
            {
               // The working buffer starts as a copy of the first key.
               keys[0].Meshes[meshIdx].MeshParts[0].VertexBuffer.GetData<float>(currentVertexBuffer[meshIdx]);
            }

            // The key models are released once their data lives in vertexBuffers. With _tmpCm set
            // to null, a second LoadContent call has no manager to load keys with.
            _tmpCm.Unload();
            _tmpCm = null;
        }

        public virtual void UnloadContent()
        {
            _content.Unload();
            // This is the same list that was passed to the constructor, so the caller's list is
            // emptied too.
            keyPaths.Clear();
            baseModel = null;
            vertexBuffers.Clear();
            currentVertexBuffer.Clear();
            lastMorphValues=null;
            lastMorphKeysUpToDate=null;
        }

        protected void applyMorphValues()
        {
            for (int i = 0; i < lastMorphValues.Length; i++)
            {
                if(!lastMorphKeysUpToDate[i])
                { 
                    // Maps the weight onto key positions. With 3 keys, a weight of 0.75 gives 1.5,
                    // which selects keys 1 and 2 and blends them half and half.
                    float keyValue = lastMorphValues[i]*(numberOfKeys-1);                 
                    for (int key = 0; key < numberOfKeys-1; key++)
                    {
                        // A weight of 1 or more, or below 0, matches no segment, so the working
                        // buffer keeps its previous contents.
                        if (keyValue >= key && keyValue < key + 1)
                        {                           
                            for (int vertexIdx = 0; vertexIdx < currentVertexBuffer[i].Length; vertexIdx++)
                            {
                                currentVertexBuffer[i][vertexIdx] = MathHelper.Lerp(
                                    vertexBuffers[i][key][vertexIdx],
                                    vertexBuffers[i][key + 1][vertexIdx],
                                    keyValue-key);
                            }
                            break;
                        }                    
                    }
               
                    // Uploads even when no segment matched, replacing the first mesh part's buffer
                    // of baseModel.
                    baseModel.Meshes[i].MeshParts[0].VertexBuffer.SetData<float>(currentVertexBuffer[i]);
                }
            }
        }

        public float[] MorphValues
        {
            get { return lastMorphValues; }
            set 
            {
                // An array of the wrong length is ignored without error.
                if (value.Length != lastMorphValues.Length)
                {
                    return;
                }

                bool changed=false;
                for (int i = 0; i < lastMorphValues.Length;i++)
                {
                    // Exact float comparison. The flags are rewritten on every set, so only meshes
                    // changed in this call are rebuilt.
                    if (lastMorphValues[i] == value[i])
                    {
                        lastMorphKeysUpToDate[i] = true;
                    }
                    else
                    {
                        lastMorphKeysUpToDate[i] = false;
                        lastMorphValues[i] = value[i];
                        changed = true;
                    }
                }
                
                // Nothing is uploaded when every value matches the stored one.
                if (changed)
                {
                    applyMorphValues(); 
                }
            }
        }

        public Model ModelToDraw
        {
            get { return baseModel; }
        }
    }
}
