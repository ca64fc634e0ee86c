/*
 * Builds a test level in two phases. Initialize registers the terrain, a fixed set of named level
 * models, two ground elements and four spawn points, and only then calls the base Level.
 * LoadContent then creates four coloured lights and gathers each entity's bounding volume into one
 * list for the level and for physics picking. It also registers LevelComponent entities for
 * collision tests and assigns materials by entity key. Update turns the lights around the Y axis,
 * and UnloadContent removes them from the LightManager. The keys given in Initialize are the only
 * link between the phases: LoadContent finds entities for materials by those names alone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using XnInSightFramework;

namespace TankDogs
{
    class TestLevel : Level
    {
        /// <summary>
        /// Landscape terrain, built in Initialize and registered under the "Terrain" key. It gets
        /// no material in LoadContent because its key matches none of the prefixes or names used
        /// there.
        /// </summary>
        private Terrain baseTerrain;

        /// <summary>
        /// Unrotated light positions set in LoadContent: four points at height 0.2, a quarter turn
        /// apart around the Y axis. Update always transforms these originals, so only LightRot
        /// accumulates and the stored points never drift.
        /// </summary>
        private Vector3 lp0;
        private Vector3 lp1;
        private Vector3 lp2;
        private Vector3 lp3;

        /// <summary>
        /// Created in LoadContent and null until then; Update dereferences them, so it must not run
        /// before LoadContent.
        /// </summary>
        public Light light0;
        public Light light1;
        public Light light2;
        public Light light3;

        /// <summary>
        /// Total rotation applied to the lights so far; reset to identity in LoadContent and
        /// multiplied by a small Y rotation on every Update.
        /// </summary>
        private Matrix LightRot;



        private BoundingVolumeList levelObjectBoundingVolumes;

        /// <summary>
        /// True as initialized. When false, only the terrain is added, and LoadContent skips the
        /// lookups by exact name, which would otherwise fail because those keys would not exist.
        /// </summary>
        private Boolean showlevelobjects = true;


        public TestLevel()
        {
        }
        public override void  Initialize()
        {
            this.levelObjectBoundingVolumes = new BoundingVolumeList();
            this.baseTerrain = new Terrain(@"Models\Levels\Landscape");
            if (showlevelobjects)
            {
                // These keys are what LoadContent matches. "Wall", "Bridge", "BridgeWay" and
                // "DogHouse" are looked up by exact name, and the numbered groups by their
                // "Plant_01", "Plant_02", "Fence_" and "Stones_" prefixes. Renaming a prefixed key
                // silently drops its material, while renaming one of the four named keys breaks
                // the lookup.
                base.Entities.addEntity("Bridge", new LevelComponent(@"Models\Levels\Bridge", TestCorrectness.ModelBox));
                base.Entities.addEntity("BridgeWay", new LevelComponent(@"Models\Levels\BridgeWay", TestCorrectness.ModelBox));
                base.Entities.addEntity("Wall", new LevelComponent(@"Models\Levels\Wall", TestCorrectness.ModelBox));

                base.Entities.addEntity("DogHouse", new LevelComponent(@"Models\Levels\DogHouse", TestCorrectness.ModelBox));

                base.Entities.addEntity("Plant_01_01", new LevelComponent(@"Models\Levels\Plants\Plant_01_01", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_02", new LevelComponent(@"Models\Levels\Plants\Plant_01_02", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_03", new LevelComponent(@"Models\Levels\Plants\Plant_01_03", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_04", new LevelComponent(@"Models\Levels\Plants\Plant_01_04", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_05", new LevelComponent(@"Models\Levels\Plants\Plant_01_05", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_06", new LevelComponent(@"Models\Levels\Plants\Plant_01_06", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_07", new LevelComponent(@"Models\Levels\Plants\Plant_01_07", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_08", new LevelComponent(@"Models\Levels\Plants\Plant_01_08", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_09", new LevelComponent(@"Models\Levels\Plants\Plant_01_09", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_10", new LevelComponent(@"Models\Levels\Plants\Plant_01_10", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_11", new LevelComponent(@"Models\Levels\Plants\Plant_01_11", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_01_12", new LevelComponent(@"Models\Levels\Plants\Plant_01_12", TestCorrectness.ModelBox));

                base.Entities.addEntity("Plant_02_01", new LevelComponent(@"Models\Levels\Plants\Plant_02_01", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_02_02", new LevelComponent(@"Models\Levels\Plants\Plant_02_02", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_02_03", new LevelComponent(@"Models\Levels\Plants\Plant_02_03", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_02_04", new LevelComponent(@"Models\Levels\Plants\Plant_02_04", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_02_05", new LevelComponent(@"Models\Levels\Plants\Plant_02_05", TestCorrectness.ModelBox));
                base.Entities.addEntity("Plant_02_06", new LevelComponent(@"Models\Levels\Plants\Plant_02_06", TestCorrectness.ModelBox));

                base.Entities.addEntity("Fence_01", new LevelComponent(@"Models\Levels\Fences\Fence_01", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_02", new LevelComponent(@"Models\Levels\Fences\Fence_02", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_03", new LevelComponent(@"Models\Levels\Fences\Fence_03", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_04", new LevelComponent(@"Models\Levels\Fences\Fence_04", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_05", new LevelComponent(@"Models\Levels\Fences\Fence_05", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_06", new LevelComponent(@"Models\Levels\Fences\Fence_06", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_07", new LevelComponent(@"Models\Levels\Fences\Fence_07", TestCorrectness.ModelBox));
                base.Entities.addEntity("Fence_08", new LevelComponent(@"Models\Levels\Fences\Fence_08", TestCorrectness.ModelBox));

                base.Entities.addEntity("Stones_01", new LevelComponent(@"Models\Levels\Stones\Stones_01", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_02", new LevelComponent(@"Models\Levels\Stones\Stones_02", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_03", new LevelComponent(@"Models\Levels\Stones\Stones_03", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_04", new LevelComponent(@"Models\Levels\Stones\Stones_04", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_05", new LevelComponent(@"Models\Levels\Stones\Stones_05", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_06", new LevelComponent(@"Models\Levels\Stones\Stones_06", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_07", new LevelComponent(@"Models\Levels\Stones\Stones_07", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_08", new LevelComponent(@"Models\Levels\Stones\Stones_08", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_09", new LevelComponent(@"Models\Levels\Stones\Stones_09", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_10", new LevelComponent(@"Models\Levels\Stones\Stones_10", TestCorrectness.ModelBox));
                base.Entities.addEntity("Stones_11", new LevelComponent(@"Models\Levels\Stones\Stones_11", TestCorrectness.ModelBox));
            }
            // The terrain is added whether or not level objects are shown, so the collection
            // LoadContent walks always holds at least this entity.
            base.Entities.addEntity("Terrain", this.baseTerrain);

            // The ground element named "Bridge" is built from the BridgeWay model, not from the
            // Bridge model.
            base.AddGroundElement("Ground", @"Models\Levels\Landscape");
            base.AddGroundElement("Bridge", @"Models\Levels\BridgeWay");

            // Each spawn point takes a position first; all four share the same second vector,
            // (600, 0, -400).
            base.AddSpawnPoint(new Vector3(1500,200,-1000), new Vector3(600, 0, -400));
            base.AddSpawnPoint(new Vector3(1500, 195, 50), new Vector3(600, 0, -400));
            base.AddSpawnPoint(new Vector3(554,475,984), new Vector3(600, 0, -400));
            base.AddSpawnPoint( new Vector3(300,30,-600), new Vector3(600, 0, -400));


            // The base Level is initialized only after every entity, ground element and spawn
            // point has been registered.
            base.Initialize();
        }
        public override void LoadContent()
        {
            // Base content loads before the lights are created and before the loop below reads
            // each entity's BoundingVolume.
            base.LoadContent();

            lp0 = new Vector3(1, 0.2f, 0f);
            lp1 = new Vector3(0, 0.2f, 1f);
            lp2 = new Vector3(-1, 0.2f, 0);
            lp3 = new Vector3(0, 0.2f, -1);

            // Each light colour's RGB channels are multiplied component-wise by this factor while
            // alpha is multiplied by 1. A channel at 1.0 becomes 0.75, and every light stays fully
            // opaque.
            float intensity = 0.75f;

            light0 = new Light(lp0, new Color(Color.Chocolate.ToVector4() * new Vector4(intensity, intensity, intensity, 1f)));
            light1 = new Light(lp1, new Color(Color.Pink.ToVector4() * new Vector4(intensity, intensity, intensity, 1.0f)));
            light2 = new Light(lp2, new Color(Color.DarkOrange.ToVector4() * new Vector4(intensity, intensity, intensity, 1f)));
            light3 = new Light(lp3, new Color(Color.LightBlue.ToVector4() * new Vector4(intensity, intensity, intensity, 1f)));

            LightRot = Matrix.Identity;



            BoundingVolumeList boundingVolumes = new BoundingVolumeList();
            // Every entity, terrain included, adds its bounding volume to one list. Only entities
            // that are LevelComponent instances are also registered for collision tests.
            foreach (Entity entity in base.Entities.Collection.Values)
            {
                boundingVolumes.Add(entity.BoundingVolume);  
                if (entity is LevelComponent)
                { 
                    base.AddLevelElementToCollisionTests(entity as LevelComponent); 
                }
            }

            // Two Material constructor forms follow. Textured ones pass the first vector, two
            // textures, a float, then two more textures. The colour-based ones pass the first
            // vector, two Vector4 colours, a float, one texture and null.
            Material TestMat = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\wall_color"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\wall_height"),
                                    20.0f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\wall_normal"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\wall_height"));

            Material TestBridgeMat = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_Slate_Color"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_Slate_Diffuse"),
                                    10.0f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_Slate_Normal"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_Slate_Height"));

            Material PlantMat1 = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    new Vector4(0.3f, 0.3f, 0.3f, 1f),
                                    new Vector4(0.8f, 0.8f, 0.9f, 0.8f),
                                    5f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\NV_CrackedEarth"),
                                    null);
            
            Material StoneMat = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_OldCobblestone_Color"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_OldCobblestone_Diffuse"),
                                    5.0f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_OldCobblestone_Normal"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\FF_OldCobblestone_Height"));

            Material StoneMat2 = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                   new Vector4(0.2f, 0.5f, 0.2f, 1f),
                                    new Vector4(0.5f, 0.5f, 0.8f, 0.3f),
                                    5f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\NV_CrackedEarth"),
                                    null);

            Material StoneMat3 = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    new Vector4(0.3f, 0.5f, 0.15f, 1f),
                                    new Vector4(0.6f, 0.8f, 0.6f, 0.3f),
                                    5f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\NV_CrackedEarth"),
                                    null);

            Material FenceMat = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    new Vector4(0.5f, 0.3f, 0.15f, 1f),
                                    new Vector4(0.6f, 0.5f, 0.2f, 0.3f),
                                    30f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\NV_CrackedEarth"),
                                    null);

            Material DoghouseMat = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\WoefulWood_Color"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\WoefulWood_Diffuse"),
                                    10.0f,
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\WoefulWood_Normal"),
                                    XnInSightGame.GetInstance().Content.Load<Texture2D>(@"Textures\Levels\WoefulWood_Height"));



            // Materials are assigned by key prefix, and the key decides the material regardless of
            // the variable's name. Plant_01 entities get StoneMat2, Plant_02 get StoneMat3, Fence_
            // get FenceMat and Stones_ get PlantMat1. The checks are separate ifs, so a key
            // matching two prefixes would keep the last match; keys matching none keep their
            // existing material.
            foreach (KeyValuePair<string, Entity> kvp in base.Entities.Collection)
            {
                if (kvp.Key.StartsWith("Plant_01"))
                    kvp.Value.Material = StoneMat2;
                if (kvp.Key.StartsWith("Plant_02"))
                    kvp.Value.Material = StoneMat3;
                if (kvp.Key.StartsWith("Fence_"))
                    kvp.Value.Material = FenceMat;
                if (kvp.Key.StartsWith("Stones_"))
                    kvp.Value.Material = PlantMat1;
            }

            // Same guard as in Initialize: these four keys exist only when the level objects were
            // added.
            if (showlevelobjects)
            {
                base.Entities.Collection["Wall"].Material = TestMat;
                base.Entities.Collection["Bridge"].Material = TestBridgeMat;
                base.Entities.Collection["BridgeWay"].Material = StoneMat;

                base.Entities.Collection["DogHouse"].Material = DoghouseMat;
            }
            


            // The list built above is handed both to the level's bounding-volume collection and to
            // the physics manager as pickable volumes.
            base.EntitiesBoundingVolumes.Add(boundingVolumes);
            PhysicManagement.GetInstance().AddPickableBoundingVolumeCollections(boundingVolumes);  

                
        }
        public override void UnloadContent()
        {
            // Each light added itself to the LightManager when it was built in LoadContent, so
            // the four are removed here.
            LightManager.GetInstance().removeLight(light0);
            LightManager.GetInstance().removeLight(light1);
            LightManager.GetInstance().removeLight(light2);
            LightManager.GetInstance().removeLight(light3);
            base.UnloadContent();
        }
        public override void Update(float dt)
        {
            // The rotation grows by 0.3 * dt radians about Y on every call. With dt = 0.1 that is
            // 0.03 radians, and a full turn takes dt summing to about 20.9 (2π / 0.3).
            LightRot *= Matrix.CreateRotationY(0.3f * dt);

            // A Y rotation leaves the 0.2 height unchanged, so the lights circle at a fixed
            // height. After a quarter turn, lp0 (1, 0.2, 0) maps to (0, 0.2, -1), where light3
            // started. Likewise, each light takes the starting place of the one listed before it.
            light0.LightPosition = Vector3.Transform(lp0, LightRot);
            light1.LightPosition = Vector3.Transform(lp1, LightRot);
            light2.LightPosition = Vector3.Transform(lp2, LightRot);
            light3.LightPosition = Vector3.Transform(lp3, LightRot);
            // The base update runs only after all four light positions have been moved.
            base.Update(dt);
        }
    }
}
