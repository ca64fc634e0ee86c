using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {
    /// <summary>
    /// This is an indicator interface for entities them being able to generate and manage a boundingvolume list
    /// </summary>
    public interface HasBoundingVolumeList {
        /// <summary>
        /// It will invoke get the boundingvolume of the entity and put it in the boundingvolume list of the entity
        /// </summary>
        void BuildBoundingVolumeList();

        /// <summary>
        /// Get the boundingvolumelist of the entity
        /// </summary>
        /// <returns>The boundingvolumelist of the entity</returns>
        BoundingVolumeTree GetBoundingVolumeList();
    }

    /// <summary>
    /// This is an indicator interface for entities them being able to generate and manage a boundingvolume
    /// </summary>
    public interface HasAbstractBoundingVolume
    {
        /// <summary>
        /// Generates the boundingvolume of the entity from the models data
        /// </summary>
        void BuildBoundingVolumeTree();

        /// <summary>
        /// Get the boundingvolume of the entity
        /// </summary>
        /// <returns>The boundingvolume of the entity</returns>
        AbstractBoundingVolume GetBoundingVolume();
    }

    /// <summary>
    /// Enumeration of the values for the testcorrectness
    /// </summary>
    public enum TestCorrectness
    {
        /// <summary>
        /// Test if the boundingbox of the models encapsules another or self initiated boundingvolume
        /// </summary>
        ModelBox,

        /// <summary>
        /// Test if the boundingbox of each mesh encapsules another or self initiated boundingvolume of the model
        /// </summary>
        MeshBox,

        /// <summary>
        /// Test the boundingvolume against triangles of the model
        /// </summary>
        Triangle
    }
}
