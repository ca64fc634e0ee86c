using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
  /// <summary>
  /// Basic wrapper class for effectfiles ( *.fx ).
  /// Provides MatrixProperties
  /// </summary>
  public abstract class Shader
  {
    /// <summary>
    /// An element encapsulating the effect-file. 
    /// </summary>
    protected Effect _effect;

    /// <summary>
    /// Assigned only in BeginnDepthPass, yet DrawHelper uses it. Depth-pass drawing must therefore
    /// follow BeginnDepthPass.
    /// </summary>
    protected GraphicsDevice device;
    /// <summary>
    /// A boolean, determining weather the LH-coordinate system or the RH cs of a tangentspace should be used.
    /// </summary>
    protected bool _manualTangentSpace;
    /// <summary>
    /// Basiseffect used to perform the Depthpass.
    /// </summary>
    private Effect _standard;
    
    /// <summary>
    /// The depth state gets saved here before the depthpass and gets restored afterwards.
    /// </summary>
    private DepthStencilState _savedDepthStencilState;

    /// <summary>
    /// Camera values shared by every shader: XNA 3.1 shared them through one effect pool, so
    /// whichever shader a camera set them on, each shader takes them over before it draws.
    /// </summary>
    private static Matrix _sharedView = Matrix.Identity;
    private static Matrix _sharedProjection = Matrix.Identity;
    private static Vector3 _sharedCameraPosition;

    #region abstract members
    /// <summary>
    /// Begins the colorpass. This method is abstract and must be defined in every derived class.
    /// </summary>
    public abstract void BeginColorPass();

    /// <summary>
    /// Ends the colorpass. This method is abstract and must be defined in every derived class.
    /// </summary>
    public abstract void EndColorPass();

    /// <summary>
    /// Draws a model mesh part in the colorpass. The colorpass is, of course, started and ended 
    /// outside of this method. It is rather intended, to be used in between BeginColorPass and EndColorPass calls.
    /// </summary>
    /// <param name="mesh">Mesh to draw</param>
    /// <param name="part">Part to drow within the given mesh</param>
    /// <param name="modelPositon">Position of the object model to <b>render</b>.<br />
    /// This may not be identical to the 4th column of its model matrix!</param>
    /// <param name="optionalModelRadius">Radius of the model to render (as a sphere). Not all shaders make use of this value</param>
    public abstract void DrawModelMeshPartColorPass(ModelMesh mesh, ModelMeshPart part, Vector3 modelPositon, float optionalModelRadius);

    /// <summary>
    /// Takes a <b>complete</b> material object, and inserts its contents into the shader variables.
    /// </summary>
    /// <param name="value"></param>
    public abstract void SetMaterialToUse(Material value);
    #endregion


     /// <summary>
    /// Constructs a wrapper object, including the basic global shader values.
    /// Also, the depth pass shader is initialized.
    /// </summary>
    public Shader()
    {
      // All matrix parameters start as identity, so the depth pass has defined inputs before a
      // camera sets them.
      _standard = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("Standard");
      
      _standard.Parameters["matWorld"].SetValue(Matrix.Identity);
      _standard.Parameters["matInvWorld"].SetValue(Matrix.Identity);
      _standard.Parameters["matView"].SetValue(Matrix.Identity);
      _standard.Parameters["matProjection"].SetValue(Matrix.Identity);
      _standard.Parameters["cameraPosition"].SetValue(new Vector3(0,0,0));

      _standard.CurrentTechnique = _standard.Techniques["Depth"];
    }

    /// <summary>
    /// Chooses between the game's content folder and the embedded content for the depth effect.
    /// Otherwise it matches the public constructor.
    /// </summary>
    internal Shader(bool UseEbeddedRessources)
    {
      if (!UseEbeddedRessources)
        _standard = XnInSightGame.GetInstance().Content.Load<Effect>(@"ShaderFiles\Standard");
      else
        _standard = XnInSightGame.GetInstance().EmbeddedContent.Load<Effect>("Standard");

      _standard.Parameters["matWorld"].SetValue(Matrix.Identity);
      _standard.Parameters["matInvWorld"].SetValue(Matrix.Identity);
      _standard.Parameters["matView"].SetValue(Matrix.Identity);
      _standard.Parameters["matProjection"].SetValue(Matrix.Identity);
      _standard.Parameters["cameraPosition"].SetValue(new Vector3(0, 0, 0));

      _standard.CurrentTechnique = _standard.Techniques["Depth"];

    }
    /// <summary>
    /// Starts the depth pass.
    /// </summary>
    public virtual void BeginnDepthPass()
    {

     device = XnInSightGame.GetInstance().GraphicsDevice;
    
    // The depth state is saved before it is forced on, so EndDepthPass can restore it.
    // Blending is not saved and stays off afterwards.
    _savedDepthStencilState = device.DepthStencilState;
    device.DepthStencilState = DepthStencilState.Default;
    device.BlendState = BlendState.Opaque;
    _standard.CurrentTechnique = _standard.Techniques["Depth"];

    }

    /// <summary>
    /// Draws a ModelMeshPart in the depthpass. The depth pass is, of course, started and ended 
    /// outside of this method. It is rather intended, to be used in between BeginDepthPass and
    /// EndDepthPass calls.
    /// </summary>
    public virtual void DrawModelMeshPartDepthPass(ModelMesh mesh, ModelMeshPart part)
    {
      // Each part draw applies the pass with the values set for this part.
      _standard.CurrentTechnique.Passes["One"].Apply();
      this.DrawHelper(mesh, part);
    }
    /// <summary>
    /// Ends the depth pass.
    /// </summary>
    public virtual void EndDepthPass()
    {
     
      GraphicsDevice device = XnInSightGame.GetInstance().GraphicsDevice;
      device.DepthStencilState = _savedDepthStencilState;

    }

    /// <summary>
    /// Helper methohd that wraps setting vertex declaration, vertices and indices and makes
    /// the call to DrawIndexedPrimitives.
    /// </summary>
    /// <param name="mesh">mesh to render</param>
    /// <param name="part">Part of the mesh to render</param>
    protected void DrawHelper(ModelMesh mesh, ModelMeshPart part)
    {
      // The part's vertex buffer carries its declaration.
      device.SetVertexBuffer(part.VertexBuffer);
      device.Indices = part.IndexBuffer;

        // VertexOffset is added to every index read. Minimum vertex index 0 and NumVertices give
        // the referenced vertex range.
        device.DrawIndexedPrimitives(
        PrimitiveType.TriangleList,
        part.VertexOffset, 0, part.NumVertices,
        part.StartIndex,
        part.PrimitiveCount
        );

    }

    #region  properties

    /// <summary>
    /// Provides access to the worldmatrix.
    /// </summary>
    public Matrix World
    {
      get { return _effect.Parameters["matWorld"].GetValueMatrix(); }
      // Every setter writes both effects, so the depth pass and the colour pass use the same
      // camera and world values. Getters read only _effect.
      set
      {
        _effect.Parameters["matWorld"].SetValue(value);
        _standard.Parameters["matWorld"].SetValue(value);
        
        // The inverse world matrix is computed once per assignment instead of per draw.
        Matrix invWorld = Matrix.Invert(value);
        _effect.Parameters["matInvWorld"].SetValue(invWorld);
        _standard.Parameters["matInvWorld"].SetValue(invWorld);

        // Every draw sets the world first, so the shared camera values are taken over here.
        ViewMatrix = _sharedView;
        ProjectionMatrix = _sharedProjection;
        CameraPosition = _sharedCameraPosition;
      }
    }
    /// <summary>
    /// Provides access to the viewmatrix.
    /// </summary>
    public Matrix ViewMatrix
    {
      get { return _effect.Parameters["matView"].GetValueMatrix(); }
      set 
      { 
        _sharedView = value;
        _effect.Parameters["matView"].SetValue(value); 
        _standard.Parameters["matView"].SetValue(value);
      }
    }
    /// <summary>
    /// Provides access to the projectionmatrix
    /// </summary>
    public Matrix ProjectionMatrix
    {
      get { return _effect.Parameters["matProjection"].GetValueMatrix(); }
      set 
      { 
        _sharedProjection = value;
        _effect.Parameters["matProjection"].SetValue(value); 
        _standard.Parameters["matProjection"].SetValue(value);
      }
    }

    /// <summary>
    /// Provides access to the position of the camera in 3D space.
    /// </summary>
    public Vector3 CameraPosition
    {
      get { return _effect.Parameters["cameraPosition"].GetValueVector3(); }
      set 
      { 
        _sharedCameraPosition = value;
        _effect.Parameters["cameraPosition"].SetValue(value); 
        _standard.Parameters["cameraPosition"].SetValue(value);
      }
    }

    /// <summary>
    /// Provides access to the internal Basic Effect Object.
    /// </summary>
    public Effect BaseEffect
    {
      get { return _effect; }
     
    }
    /// <summary>
    /// Provides access to the internal Standard Effect Object.
    /// The Standard effect is used for the depth pass.
    /// </summary>
    public Effect StandardEffect
    {
      get { return _standard; }
    }

    public static Matrix SharedViewMatrix { get { return _sharedView; } }
    public static Matrix SharedProjectionMatrix { get { return _sharedProjection; } }
    #endregion 
  }
}
