/*
 * A Labrador dog that rides on a tank chassis. Its body is a key-morphing model built from five
 * model files, with a texture chosen by coat colour. Initialise creates the morphing model and
 * LoadContent loads it and uses its drawable model. Each Update swings two morph weights back and
 * forth at different rates, then places the dog at the chassis's dog point, oriented like the
 * chassis.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using XnInSightFramework;

namespace TankDogs
{
    class Labrador : Dog
    {
        /// <summary>
        /// Created in Initialise and loaded in LoadContent; Model is taken from it after loading.
        /// </summary>
        private KeyMorphingModel dog;

        /// <summary>
        /// Each weight has a direction flag and a value that goes from 0 to 1 and back.
        /// </summary>
        private bool animDogFrontForwards;
        private float animDogFront = 0.0f;
        private bool animDogBackForwards;
        private float animDogBack = 0.0f;

        private LabradorColor _Color;

        public Labrador(Tank tank, LabradorColor Color)
            :base(tank)
        {
            _Color = Color;
            this.Initialise();
        }

        public override void Initialise()
        {
            base.Initialise();
            _weaponPoint = new Vector3(0, 20, 2);

            // The first file is the base model and the other four are morph sources for
            // KeyMorphingModel.
            List<String> filenames = new List<String>();
            filenames.Add("Models\\TankDogs\\Dogs\\Labrador");
            filenames.Add("Models\\TankDogs\\Dogs\\Labrador1");
            filenames.Add("Models\\TankDogs\\Dogs\\Labrador2");
            filenames.Add("Models\\TankDogs\\Dogs\\Labrador3");
            filenames.Add("Models\\TankDogs\\Dogs\\Labrador4");

            dog = new KeyMorphingModel(filenames);
        }

        public override void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            dog.LoadContent();
            // Model is assigned only after dog.LoadContent, since ModelToDraw comes from the
            // loaded morph model.
            base.Model = dog.ModelToDraw;

            animDogFront = 0.0f;
            animDogFrontForwards = true;
            animDogBack = 0.0f;
            animDogBackForwards = true;

            // All colours share one specular map and differ only in the diffuse texture; a colour
            // not listed here leaves Material unchanged.
            if (_Color == LabradorColor.Beige)
                Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1f),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\Labrador"),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\Labrador_specular"),
                    20, null, null);
            else if (_Color == LabradorColor.White)
                Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1f),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\LabradorWhite"),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\Labrador_specular"),
                    20, null, null);
            else if (_Color == LabradorColor.Brown)
                Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1f),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\LabradorDark"),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\Labrador_specular"),
                    20, null, null);
            else if (_Color == LabradorColor.Black)
                Material = new Material(new Vector4(0.05f, 0.05f, 0.05f, 1f),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\LabradorBlack"),
                    ContentManagerToLoadIn.Load<Texture2D>("Textures\\TankDogs\\Dogs\\Labrador_specular"),
                    20, null, null);

            base.LoadContent(ContentManagerToLoadIn);
        }

        public override void UnloadContent()
        {
            dog.UnloadContent();
            base.UnloadContent();
        }

        public override void Update(float dt)
        {
            if (animDogFrontForwards)
            {
                animDogFront += dt;

                // These loops run at most once: clamping to 1 ends them and turns the motion
                // around. At 1 unit per second, a full cycle of the front weight takes 2 seconds.
                while (animDogFront > 1.0f)
                {
                    animDogFront = 1.0f;
                    animDogFrontForwards = false;
                }
            }
            else
            {
                animDogFront -= dt;

                while (animDogFront < 0.0f)
                {
                    animDogFront = 0.0f;
                    animDogFrontForwards = true;
                }
            }

            // The back weight moves twice as fast as the front one, so it completes a cycle every
            // second.
            if (animDogBackForwards)
            {
                animDogBack += dt * 2;

                while (animDogBack > 1.0f)
                {
                    animDogBack = 1.0f;
                    animDogBackForwards = false;
                }
            }
            else
            {
                animDogBack -= dt * 2;

                while (animDogBack < 0.0f)
                {
                    animDogBack = 0.0f;
                    animDogBackForwards = true;
                }
            }

            // Morph weights are only replaced when one drifts more than 0.05 from the applied
            // value. At dt 0.016 the back weight moves 0.032 per frame, so it is pushed about
            // every other frame. Index 0 is the back weight, index 1 the front, and the third is
            // held at 0.
            if (Math.Abs(dog.MorphValues[0] - animDogBack) > 0.05f || Math.Abs(dog.MorphValues[1] - animDogFront) > 0.05f)
                dog.MorphValues = new float[]{ animDogBack, animDogFront, 0.0f };

            this.WorldMatrix = Matrix.Identity;
            // The dog takes on the chassis orientation, including any tilt to the ground.
            this.WorldMatrix *= tank.Chassis.WorldMatrix;

            // The dog point is rotated into the chassis frame before being added, so on a flat
            // chassis with dog point (0, 27.5, 0) the dog sits 27.5 units above the player
            // position.
            Vector3 dogPosOffset = Vector3.Transform(tank.Chassis.DogPoint, this.WorldMatrix);
            this.Position = tank.Owner.PlayerPosition + dogPosOffset;
        }
    }
}
