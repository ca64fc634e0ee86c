/*
 * Builds axis-aligned boxes for each mesh part of an entity's model, plus one box enclosing them
 * all, and uses them for collision tests, plane tests and ray picking. The constructor computes
 * local boxes once from the entity's copied vertex and index buffers. UpdateBoundingVolume turns
 * them into world boxes whenever the entity reports it was transformed. Tests run from coarse to
 * fine: the model box first, then the part boxes, and at Triangle correctness a per-triangle ray
 * test through IntersectPerTriangle. That method moves the ray into the part's local space and
 * moves the hit back to world space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Speichert die Bounding Boxen des skinned models
    /// </summary>
    public class XnIBoundingModel : AbstractBoundingVolume
    {
        /// <summary>
        /// Farbe, wenn keine Intersection ist.
        /// </summary>
        public static Color BBColorNoIntersection = Color.Green;
        /// <summary>
        /// Farbe, wenn Intersection ist.
        /// </summary>
        public static Color BBColorIntersection = Color.OrangeRed;

        /// <summary>
        /// Bounding Box des gesamten Models (Wird im lokalem Modelspace berechnet)
        /// </summary>
        private BoundingBox _BBModelLocal;
        /// <summary>
        /// Alle Meshbounding Boxen in lokalem Modelspace geordnet nach meshIndex.
        /// </summary>
        private List<List<BoundingBox>> _BBMeshesLocal;

        /// <summary>
        /// Bounding Box des gesamten Models (Wird im Weltspace berechnet)
        /// </summary>
        BoundingBox _BBModelWorld;

        /// <summary>
        /// Alle Meshbounding Boxen im Weltspace geordnet nach meshIndex
        /// </summary>
        private List<List<BoundingBox>> _BBMeshesWorld;

        /// <summary>
        /// Aller Vertecies sortiert nachMesh, MeshPart und VertexIndex (für Triangle Intersections)
        /// </summary>
        private List<List<List<Vector3>>> _VerteciesMeshes;

        /// <summary>
        /// (BS-) Entity aus dem Model dieses Objektes erstellt wurde.
        /// </summary>
        private Entity _entity;

        /// <summary>
        /// BoundingBoxen des gesamten Model (im Weltspace).
        /// </summary>
        public BoundingBox ModelBoxWorld { get { return _BBModelWorld; } }

        /// <summary>
        /// Umgebende Boundingboxen des SkinnedMeshs (im Weltspace).
        /// </summary>
        public List<List<BoundingBox>> BoundingBoxesMeshes { get { return _BBMeshesWorld; } }

        /// <summary>
        /// BaseEntity, die das jeweilige Volume beschreibt.
        /// </summary>
        public Entity BaseEntity { get { return _entity; } }
        /// <summary>
        /// Erstellt in SS Entwicklung aus einen (BS-) Entity heraus
        /// </summary>
        /// <param name="entity"></param>
        public XnIBoundingModel(Entity entity)
        {
            // The constructor reads Model.Meshes, Bones, VertexBufferCopy and the matching index
            // buffer copy, so the entity must already hold these copies. Each mesh gets one inner
            // list and each mesh part one box, in the order the model lists them, and later
            // methods address boxes by those same indices.
            _entity = entity;
            _BBMeshesLocal = new List<List<BoundingBox>>();
            _BBMeshesWorld = new List<List<BoundingBox>>();
            _VerteciesMeshes = new List<List<List<Vector3>>>();

            // meshIndex addresses both the per-mesh box lists and the entity's per-mesh buffer
            // copies, so it has to advance exactly once per mesh, in step with the foreach over
            // Meshes.
            int meshIndex = 0;
            int meshPartIndex = 0;
            Vector3 vertexPosition;
            Vector3 minVector;
            Vector3 maxVector;
            Matrix parentBoneTransform;

            // Starting the minimum at float.MaxValue and the maximum at float.MinValue lets the
            // first vertex set both bounds; a model with no mesh parts keeps these inverted bounds
            // as its box.
            Vector3 minVectorModel = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxVectorModel = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            foreach (var mesh in _entity.Model.Meshes)
            {
                // Vertices are moved by the mesh's parent bone matrix taken from the entity, so
                // the local boxes include the bone placement but not the entity's world matrix or
                // position.
                parentBoneTransform = _entity.Bones[mesh.ParentBone.Index];
                _BBMeshesLocal.Add(new List<BoundingBox>()); // Neue Liste für die Meshbox
                _BBMeshesWorld.Add(new List<BoundingBox>());
                foreach (var meshpart in mesh.MeshParts)
                {
                    // A part's triangles occupy PrimitiveCount times three consecutive indices
                    // from StartIndex; for example StartIndex 30 with 10 primitives visits indices
                    // 30 to 59.
                    int indexMin = meshpart.StartIndex;
                    int indexMax = indexMin + meshpart.PrimitiveCount * 3;
                    minVector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                    maxVector = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                    for (int i = indexMin; i < indexMax; i++)
                    {
                        // The index element size decides whether the 16-bit or the 32-bit index
                        // copy is read; the index value then selects the vertex in this mesh's
                        // vertex copy.
                        if (_entity.IndexElementSize == IndexElementSize.SixteenBits)
                        {
                            vertexPosition = _entity.VertexBufferCopy[meshIndex][_entity.IndexBufferCopy16[meshIndex][i]].Position;
                        }
                        else
                        {
                            vertexPosition = _entity.VertexBufferCopy[meshIndex][_entity.IndexBufferCopy32[meshIndex][i]].Position;
                        }
                        vertexPosition = Vector3.Transform(vertexPosition, parentBoneTransform);
                        // Each axis is widened on its own; for example transformed vertices
                        // (1,2,0) and (-1,5,3) give the part box min (-1,2,0) and max (1,5,3).
                        if (vertexPosition.X > maxVector.X)
                        { maxVector.X = vertexPosition.X; }
                        if (vertexPosition.X < minVector.X)
                        { minVector.X = vertexPosition.X; }

                        if (vertexPosition.Y > maxVector.Y)
                        { maxVector.Y = vertexPosition.Y; }
                        if (vertexPosition.Y < minVector.Y)
                        { minVector.Y = vertexPosition.Y; }

                        if (vertexPosition.Z > maxVector.Z)
                        { maxVector.Z = vertexPosition.Z; }
                        if (vertexPosition.Z < minVector.Z)
                        { minVector.Z = vertexPosition.Z; }
                    }
                    // The world list starts with the same boxes as the local one so that it
                    // already has the right shape; UpdateBoundingVolume only overwrites its
                    // entries by index and never adds any.
                    _BBMeshesLocal[meshIndex].Add(new BoundingBox(minVector, maxVector));
                    _BBMeshesWorld[meshIndex].Add(new BoundingBox(minVector, maxVector));

                    // Merging the finished part bounds gives the same model box as scanning every
                    // vertex again, at the cost of six comparisons per part.
                    if (maxVector.X > maxVectorModel.X)
                    { maxVectorModel.X = maxVector.X; }
                    if (minVector.X < minVectorModel.X)
                    { minVectorModel.X = minVector.X; }

                    if (maxVector.Y > maxVectorModel.Y)
                    { maxVectorModel.Y = maxVector.Y; }
                    if (minVector.Y < minVectorModel.Y)
                    { minVectorModel.Y = minVector.Y; }

                    if (maxVector.Z > maxVectorModel.Z)
                    { maxVectorModel.Z = maxVector.Z; }
                    if (minVector.Z < minVectorModel.Z)
                    { minVectorModel.Z = minVector.Z; }
                    meshPartIndex++;
                }
                meshIndex++;
                meshPartIndex = 0;
            }
            // Until the first update with Transformed set, the world box equals this local box.
            _BBModelLocal = new BoundingBox(minVectorModel, maxVectorModel);
            _BBModelWorld = new BoundingBox(minVectorModel, maxVectorModel);
        }

        /// <summary>
        /// Bounding Box eines ModelMesh in Weltcoordinaten bringen.
        /// Fügt zu jederh vertex des Modells einen Matrixtranlation ein, sodass diese nur einmal
        /// berechnet werden kann.
        /// </summary>
        public override void UpdateBoundingVolume()
        {
            // When the entity does not report Transformed, the world boxes keep whatever they held
            // before, which is the local boxes if no update has run yet.
            if (!_entity.Transformed)
            {
                return;
            }

            // In the row-vector convention of the XNA Matrix type the world matrix applies first
            // and the translation by Position after it, so Position is not rotated or scaled by
            // the world matrix.
            Matrix transformMatrix = _entity.WorldMatrix
                * Matrix.CreateTranslation(_entity.Position);

            // Collects the transformed corners of every part so the model box can be refitted
            // around all of them at the end.
            List<Vector3> corners = new List<Vector3>();

            for (int meshIndex = 0; meshIndex < _BBMeshesLocal.Count; meshIndex++)
            {
                for (int meshPartIndex = 0; meshPartIndex < _BBMeshesLocal[meshIndex].Count; meshPartIndex++)
                {
                    // Refitting a box around its eight transformed corners gives an axis-aligned
                    // box that encloses the rotated one; for example a unit cube turned 45 degrees
                    // about Y becomes about 1.41 wide in X and Z.
                    Vector3[] cornerOfLocalBox = _BBMeshesLocal[meshIndex][meshPartIndex].GetCorners();
                    for (int i = 0; i < 8; i++)
                    {
                        cornerOfLocalBox[i] = Vector3.Transform(cornerOfLocalBox[i], transformMatrix);
                        corners.Add(cornerOfLocalBox[i]);
                    }
                    _BBMeshesWorld[meshIndex][meshPartIndex] = BoundingBox.CreateFromPoints(cornerOfLocalBox);
                }
            }
            _BBModelWorld = BoundingBox.CreateFromPoints(corners);
        }

        /// <summary>
        /// Zeichnet die Meshbox und die world Box in seiner BaseEntity.
        /// </summary>
        public override void Draw(AbstractCamera cam)
        {
            Vector4 color;
            // The color comes from asking the PhysicManagement singleton whether intersections
            // exist for this volume; part boxes use that color scaled by
            // DebugDraw.BBColorScalePerLevel, the model box uses it unscaled.
            if (PhysicManagement.GetInstance().CheckIntersectionsExist(this))
                color = BBColorIntersection.ToVector4();
            else
                color = BBColorNoIntersection.ToVector4();
            foreach (List<BoundingBox> meshList in BoundingBoxesMeshes)
            {
                foreach (BoundingBox box in meshList)
                {
                    DebugDraw.DrawBox(cam, box, color * DebugDraw.BBColorScalePerLevel);
                }
            }
            DebugDraw.DrawBox(cam, ModelBoxWorld, color);
        }

        /// <summary>
        /// Testet, ob volle Model oder beide Bounding Boxes(abhängig von volume correctness) zusammen treffen.
        /// </summary>
        /// <param name="otherOne">Davon soll compare passieren.</param>
        /// <returns>true, wenn ja.</returns>
        protected override bool Intersects(XnIBoundingModel otherOne, TestCorrectness correctness)
        {
            // Model-against-model tests never go below part boxes, whatever correctness is asked
            // for.
            return IntersectsHelp(otherOne, correctness);
        }

        /// <summary>
        /// Hilfsmethode, verkürzt Boundingbox compare
        /// </summary>
        /// <param name="otherOne"></param>
        /// <param name="correctness"></param>
        /// <returns></returns>
        private bool IntersectsHelp(XnIBoundingModel otherOne, TestCorrectness correctness)
        {
            // A volume whose Handle equals this one's is treated as the same volume and reports no
            // intersection.
            if (otherOne.Handle == this.Handle)
                return false;

            //nicht in der Box?
            if (!this.ModelBoxWorld.Intersects(otherOne.ModelBoxWorld))
                return false;

            //Falls entweder mesh, mesh part oder triangle correctness gewählt wurde, versuche genaue Collision zu finden.
            if (correctness != TestCorrectness.ModelBox)
            {
                // Any level other than ModelBox returns true on the first overlapping pair of part
                // boxes.
                foreach (List<BoundingBox> boundingBoxList in BoundingBoxesMeshes)
                {
                    foreach (BoundingBox box in boundingBoxList)
                    {
                        // Each own part box is first checked against the other model's whole box,
                        // which skips the loop over all of the other model's parts when that check
                        // fails.
                        if (box.Intersects(otherOne.ModelBoxWorld))
                        {
                            foreach (List<BoundingBox> bbOtherOne in otherOne.BoundingBoxesMeshes)
                            {
                                foreach (BoundingBox boxO in bbOtherOne)
                                {
                                    if (box.Intersects(boxO))
                                    {
                                        if (correctness == TestCorrectness.MeshBox)
                                        {
                                            //Gefunden!
                                            return true;
                                        }
                                        else
                                        {
                                            //Gefunden!
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    } //foreach boundingvolume
                } //foreach Mesh
                //Nix gefunden
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <param name="correctness"></param>
        /// <returns></returns>
        public override bool Intersects(BoundingBox otherOne, TestCorrectness correctness)
        {
            //nicht mal im Umgebungsquadrat? Dann auch nicht im Modell.
            if (!this._BBModelWorld.Intersects(otherOne))
                return false;

            // At every correctness level, Triangle included, the first part box overlapping the
            // given box returns true; no triangle test is made against a box.
            foreach (List<BoundingBox> boundingBoxList in BoundingBoxesMeshes)
            {
                foreach (BoundingBox box in boundingBoxList)
                {
                    if (box.Intersects(otherOne))
                    {
                        if (correctness == TestCorrectness.Triangle)
                        {
                            return true;
                        }
                        else
                        {
                            //Gefunden!
                            return true;
                        }
                    }
                }
            } //foreach boundingvolume
            //Nix gefunden
            return false;
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <param name="correctness"></param>
        /// <returns></returns>
        public override bool Intersects(BoundingSphere otherOne, TestCorrectness correctness)
        {
            // The model box check rejects spheres that lie outside the whole model before any part
            // box is examined.
            if (!this._BBModelWorld.Intersects(otherOne))
                return false;
            for (int meshIndex = 0; meshIndex < BoundingBoxesMeshes.Count; meshIndex++)
            {
                for (int meshPartIndex = 0; meshPartIndex < BoundingBoxesMeshes[meshIndex].Count; meshPartIndex++)
                {
                    if (BoundingBoxesMeshes[meshIndex][meshPartIndex].Intersects(otherOne))
                    {
                        // At every level other than Triangle, an overlap with any part box is
                        // enough to return true.
                        if (correctness != TestCorrectness.Triangle)
                        {
                            return true;
                        }
                        // raycastresult erzeugen, um detailierten raytest starten zu können:
                        RayCastResult rayTest = new RayCastResult();
                        // At Triangle level a ray runs from the sphere center toward the center of
                        // the overlapping part box, and a triangle hit counts only within Radius;
                        // for example with the center at the origin, the part box center at
                        // (3,0,0) and radius 2, a hit at 1.5 counts and one at 2.5 does not. Only
                        // triangles crossed along that one direction are found.
                        rayTest.TestRay = new Ray(otherOne.Center, (BoundingBoxesMeshes[meshIndex][meshPartIndex].Min + BoundingBoxesMeshes[meshIndex][meshPartIndex].Max) * 0.5f - otherOne.Center);
                        rayTest.Correctness = correctness;
                        // IntersectPerTriangle reads these two indices to choose which part's
                        // triangles it walks.
                        rayTest.PickedMesh = meshIndex;
                        rayTest.PickedMeshPart = meshPartIndex;
                        // The returned Distance is a world-space length recomputed from the hit
                        // point, so comparing it with Radius holds even though the direction here
                        // is not normalized.
                        rayTest = IntersectPerTriangle(rayTest);
                        if (rayTest != null && rayTest.Distance <= otherOne.Radius)
                        {
                            // falls intersection blieb
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <param name="correctness"></param>
        /// <returns></returns>
        protected override bool Intersects(XnIBoundingBox otherOne, TestCorrectness correctness)
        {
            // Forwards the wrapped BoundingBox to the box overload, so the same part-box rules
            // apply.
            return Intersects(otherOne.Volume, correctness);
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <param name="correctness"></param>
        /// <returns></returns>
        protected override bool Intersects(XnIBoundingSphere otherOne, TestCorrectness correctness)
        {
            // Forwards the wrapped BoundingSphere to the sphere overload, so Triangle level still
            // runs the radius-limited ray test.
            return Intersects(otherOne.Volume, correctness);
        }


        /// <summary>
        /// Test, not sure if right
        /// </summary>
        /// <param name="pickingValues"></param>
        public override RayCastResult Intersects(RayCastResult pickingValues)
        {
            // Picking stops early with null whenever IsSeeByCamera returns false for these picking
            // values.
            if (!IsSeeByCamera(pickingValues))
                return null;
            BoundingBox volume = ModelBoxWorld;
            // The ray is first tested against the whole model box; a null hit means the ray misses
            // every part as well.
            float? hit = volume.Intersects(pickingValues.TestRay);

            if (!hit.HasValue)
            {
                return null;
            }

            // These fields are written into the caller's object before the finer tests, so they
            // stay set even when the method later returns null.
            pickingValues.PickedEntity = _entity;
            pickingValues.PickedModel = _entity.Model;
            pickingValues.BoundingVolume = this;

            //Minimale aber ungenaueste Präzision erreicht. Liefere Ergebnis dieser Prüfung.
            if (pickingValues.Correctness == TestCorrectness.ModelBox)
            {
                // At ModelBox level the result is the distance at which the ray enters the model
                // box, and the position is origin plus direction times that distance.
                pickingValues.Distance = hit.Value;
                pickingValues.pickedPosition = pickingValues.TestRay.Position + pickingValues.TestRay.Direction * pickingValues.Distance;
                return pickingValues;
            }

            //breitgefächerte Suche
            float? minHit = null;
            RayCastResult result = new RayCastResult();
            RayCastResult hitResult = null;
            // At finer levels every part box hit by the ray is examined, and a closer candidate
            // replaces the previous one.
            for (int meshIndex = 0; meshIndex < BoundingBoxesMeshes.Count; meshIndex++)
            {
                for (int meshPartIndex = 0; meshPartIndex < BoundingBoxesMeshes[meshIndex].Count; meshPartIndex++)
                {
                    hit = BoundingBoxesMeshes[meshIndex][meshPartIndex].Intersects(pickingValues.TestRay);
                    if (hit.HasValue)
                    {
                        if (minHit.HasValue)
                        {
                            // A part box entered no nearer than the best distance so far is
                            // skipped. At Triangle level minHit holds a triangle distance, so a
                            // later part box must be entered before that triangle to be tested;
                            // for example with a best triangle at 4, a box entered at 5 is skipped
                            // and one entered at 3 is tested.
                            if (!(hit < minHit))
                            {
                                //anderen mesh, mesh part finden, der näher ist.
                                continue;
                            }
                        }
                        // The indices are written before the triangle test because
                        // IntersectPerTriangle reads them from this same object.
                        pickingValues.PickedMesh = meshIndex;
                        pickingValues.PickedMeshName = _entity.Model.Meshes[meshIndex].Name;
                        pickingValues.PickedMeshPart = meshPartIndex;
                        //Triangle Collision:
                        if (pickingValues.Correctness == TestCorrectness.Triangle)
                        {
                            // IntersectPerTriangle writes into and returns the same pickingValues
                            // object, so the best hit is copied into result before the next part
                            // overwrites those values.
                            hitResult = IntersectPerTriangle(pickingValues);
                            if (hitResult != null)
                            {
                                // A Distance of 0 in result marks that no triangle hit has been
                                // kept yet, so the first hit is always taken.
                                if (result.Distance == 0 || result.Distance > hitResult.Distance)
                                {
                                    result.CopyValuesFrom(hitResult);
                                    minHit = hitResult.Distance;
                                }
                            }
                        }
                        else
                        {
                            // At MeshBox level the nearest part box entry becomes the hit, and the
                            // mesh indices set just above stay those of that part.
                            minHit = hit;
                            pickingValues.pickedPosition = pickingValues.TestRay.Position + pickingValues.TestRay.Direction * minHit.Value;
                        }
                    }
                }
            }

            if (pickingValues.Correctness == TestCorrectness.Triangle)
            {
                // Zero distance means no triangle in any examined part was hit.
                if (result.Distance == 0)
                {
                    return null;
                }
                else
                {
                    return result;
                }
            }
            else
            {
                //nix gefunden.
                if (!minHit.HasValue)
                {
                    return null;
                }
                // At MeshBox level the returned distance is that of the nearest part box entry,
                // not of a triangle.
                pickingValues.Distance = minHit.Value;
                return pickingValues;
            }
        }

        /// <summary>
        /// Siehe unten.
        /// </summary>
        /// <param name="otherOne"></param>
        /// <returns></returns>
        public override PlaneIntersectionType Intersects(Plane otherOne)
        {
            // When the model box lies wholly on one side of the plane that side is returned at
            // once. Otherwise the first straddling part box yields Intersecting; if none
            // straddles, the side of the last part box examined is returned, so parts all in front
            // give Front.
            PlaneIntersectionType intersectionType = _BBModelWorld.Intersects(otherOne);
            if (intersectionType != PlaneIntersectionType.Intersecting)
            {
                return intersectionType;
            }
            foreach (List<BoundingBox> boundingBoxList in BoundingBoxesMeshes)
            {
                foreach (BoundingBox box in boundingBoxList)
                {
                    intersectionType = box.Intersects(otherOne);
                    if (intersectionType == PlaneIntersectionType.Intersecting)
                    {
                        return intersectionType;
                    }
                }
            }
            return intersectionType;
        }

        /// <summary>
        /// Test, not sure if right!
        /// </summary>
        /// <param name="pickingValues"></param>
        /// <returns></returns>
        public override RayCastResult IntersectPerTriangle(RayCastResult pickingValues)
        {

            // The mesh's parent bone matrix is split into its translation and the rest. The ray is
            // then moved into the vertex space of the mesh by undoing, in reverse order, the
            // entity position, the world matrix, the bone translation and the remaining bone
            // transform.
            Matrix parentBoneMeshTransform = _entity.Bones[_entity.Model.Meshes[pickingValues.PickedMesh].ParentBone.Index];
            Vector3 originalMeshPosition = parentBoneMeshTransform.Translation;
            parentBoneMeshTransform *= Matrix.CreateTranslation(-originalMeshPosition);
            Matrix invWorldMatrix = Matrix.Invert(_entity.WorldMatrix);
            Matrix invParentBoneMeshTransform = Matrix.Invert(parentBoneMeshTransform);
            // Working on a copy keeps the caller's TestRay unchanged for the final distance
            // computation and for later calls.
            Ray currentRay = new Ray(pickingValues.TestRay.Position, pickingValues.TestRay.Direction);
            currentRay.Position -= _entity.Position;
            currentRay.Position = Vector3.Transform(currentRay.Position, invWorldMatrix);
            currentRay.Position -= originalMeshPosition;
            currentRay.Position = Vector3.Transform(currentRay.Position, invParentBoneMeshTransform);
            currentRay.Direction = Vector3.Transform(currentRay.Direction, invWorldMatrix);
            currentRay.Direction = Vector3.Transform(currentRay.Direction, invParentBoneMeshTransform);

            bool intersection = false;
            // Distance 0 serves as the marker for no hit yet in the nearest-triangle search below.
            pickingValues.Distance = 0;
            pickingValues.PickedTriangle = new Vector3[3];
            float distanceToIntersectionPoint = 0;
            Vector3 collisionPoint = new Vector3();
            Vector3 tri0;
            Vector3 tri1;
            Vector3 tri2;
            Vector3 uvw = new Vector3();
            // The triangle range is the same one the constructor used for this part: three indices
            // per primitive from StartIndex.
            int startIndex = _entity.Model.Meshes[pickingValues.PickedMesh].MeshParts[pickingValues.PickedMeshPart].StartIndex;
            int breakIndex = startIndex + _entity.Model.Meshes[pickingValues.PickedMesh].MeshParts[pickingValues.PickedMeshPart].PrimitiveCount * 3;
            for (int i = startIndex; i < breakIndex; i += 3)
            {
                if (_entity.IndexElementSize == IndexElementSize.SixteenBits)
                {
                    tri0 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i]].Position;
                    tri1 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i + 1]].Position;
                    tri2 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i + 2]].Position;
                }
                else
                {
                    tri0 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i]].Position;
                    tri1 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i + 1]].Position;
                    tri2 = _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i + 2]].Position;
                }
                // On a reported hit, the distance, collision point and uvw values filled through
                // the ref parameters describe that triangle in the local space of the mesh.
                if (RayCasting.PlaneIntersection(ref currentRay, ref tri0, ref tri1, ref tri2, pickingValues.TriangleFrontFaceOnly, ref distanceToIntersectionPoint, ref collisionPoint, ref uvw))
                {
                    intersection = true;
                    // Only a nearer triangle, or the first one, replaces the stored hit, so the
                    // nearest triangle along the local ray wins.
                    if (pickingValues.Distance > distanceToIntersectionPoint || pickingValues.Distance == 0)
                    {
                        pickingValues.Distance = distanceToIntersectionPoint;
                        pickingValues.pickedPosition = collisionPoint;
                        pickingValues.PickedTriangle[0] = tri0;
                        pickingValues.PickedTriangle[1] = tri1;
                        pickingValues.PickedTriangle[2] = tri2;
                        // The normal is the three vertex normals weighted by uvw; for example uvw
                        // (0.5, 0.25, 0.25) gives half of the first normal plus a quarter of each
                        // other. The sum is not normalized here.
                        if (pickingValues.NeedNormal || pickingValues.NeedBarycentricCoordinates)
                        {
                            pickingValues.BarycentricCoordinatesUVW = uvw;
                            if (pickingValues.NeedNormal)
                            {
                                pickingValues.InterpolatedNormal = new Vector3();
                                if (_entity.IndexElementSize == IndexElementSize.SixteenBits)
                                {
                                    pickingValues.InterpolatedNormal += uvw.X * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i]].Normal;
                                    pickingValues.InterpolatedNormal += uvw.Y * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i + 1]].Normal;
                                    pickingValues.InterpolatedNormal += uvw.Z * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy16[pickingValues.PickedMesh][i + 2]].Normal;
                                }
                                else
                                {
                                    pickingValues.InterpolatedNormal += uvw.X * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i]].Normal;
                                    pickingValues.InterpolatedNormal += uvw.Y * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i + 1]].Normal;
                                    pickingValues.InterpolatedNormal += uvw.Z * _entity.VertexBufferCopy[pickingValues.PickedMesh][_entity.IndexBufferCopy32[pickingValues.PickedMesh][i + 2]].Normal;
                                }
                            }
                        }
                    }
                }
            }
            if (intersection)
            {
                //Wieder zurücktransformieren in ws
                Matrix transformMatrix = parentBoneMeshTransform
                    * Matrix.CreateTranslation(originalMeshPosition)
                    * _entity.WorldMatrix
                    * Matrix.CreateTranslation(_entity.Position);
                pickingValues.pickedPosition = Vector3.Transform(pickingValues.pickedPosition, transformMatrix);
                if (pickingValues.NeedNormal)
                {
                    // The normal is transformed without the two translation matrices used for
                    // points.
                    pickingValues.InterpolatedNormal = Vector3.Transform(pickingValues.InterpolatedNormal, parentBoneMeshTransform * _entity.WorldMatrix);
                }
                pickingValues.PickedTriangle[0] = Vector3.Transform(pickingValues.PickedTriangle[0], transformMatrix);
                pickingValues.PickedTriangle[1] = Vector3.Transform(pickingValues.PickedTriangle[1], transformMatrix);
                pickingValues.PickedTriangle[2] = Vector3.Transform(pickingValues.PickedTriangle[2], transformMatrix);
                // Distance is recomputed in world space from the ray origin to the hit point, so
                // callers compare real distances no matter how local space is scaled or how long
                // the ray direction is.
                pickingValues.Distance = (pickingValues.pickedPosition - pickingValues.TestRay.Position).Length();
                return pickingValues;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gibt die Bounding Box des gesamten Models zurück
        /// </summary>
        public override BoundingBox GetSurroundingBox()
        {
            // Containers such as BoundingVolumeList merge this world box into their collection
            // box, so it is only current after UpdateBoundingVolume has run.
            return _BBModelWorld;
        }
    }
}
