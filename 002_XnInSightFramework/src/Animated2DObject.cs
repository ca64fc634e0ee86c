/*
 * Plays short 2D animations of one texture: a list of time keys gives an offset, size and colour
 * at a moment, and each Play adds an independently timed instance at a screen position. Update
 * moves every instance's clock forward by dt and drops those whose time has passed the last key.
 * Draw finds, for each instance, the two keys around its time and interpolates linearly between
 * them, drawing through the game's shared SpriteBatch. The constructor calls the virtual
 * Initialize, so an override runs before a subclass constructor body. Keys are expected in rising
 * time order, because Update takes the last key as the end and Draw searches forward.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework
{
    /// <summary>
    /// Der Animations-Manager verwaltet die Objekte, ausserdem Zähler etc. /!/
    /// </summary>
    public class Animated2DObject
    {
        #region FIelds
        /// <summary>
        /// Das Objekt, welches animiert werden soll
        /// </summary>
        private Texture2D _Image;
        /// <summary>
        /// Und wo man sie findet: Pfad
        /// </summary>
        private string _ImagePath;

        /// <summary>
        /// Alle Keyframes für das Objekt
        /// </summary>
        private List<AnimiationKey> _AnimKeys;
        /// <summary>
        /// Alle Instanzen -> Beliebig viele
        /// </summary>
        private List<Instance> _Instances;
        #endregion

        #region Instance
        /// <summary>
        /// One playing copy of the animation; ElapsedTime is its own clock starting at 0, so copies
        /// started at different moments run out of phase.
        /// </summary>
        protected class Instance
        {
            public int PositionX;
            public int PositionY;
            public float Scale;
            public float ElapsedTime;
            public float Rotation;

            /// <summary>
            /// Without an angle the instance is drawn unrotated.
            /// </summary>
            public static Instance Create(int PositionX, int PositionY, float Scale)
            {
                return new Instance()
                {
                    PositionX = PositionX,
                    PositionY = PositionY,
                    Scale = Scale,
                    ElapsedTime = 0.0f,
                    Rotation = 0.0f
                };
            }

            public static Instance Create(int PositionX, int PositionY, float Scale, float Angle)
            {
                return new Instance()
                {
                    PositionX = PositionX,
                    PositionY = PositionY,
                    Scale = Scale,
                    ElapsedTime = 0.0f,
                    Rotation = Angle
                };
            }
        }
        #endregion

        
        /// <summary>
        /// A time key; Create stores CenterX and CenterY as OffsetX and OffsetY, which Draw adds to
        /// the instance position, and the Vector4 colour can be interpolated component by component
        /// before conversion to Color.
        /// </summary>
        public struct AnimiationKey
        {
            public float Time;
            public int OffsetX;
            public int OffsetY;
            public int Width;
            public int Height;
            public Vector4 ColorToDraw;

            public static AnimiationKey Create(float Time, int CenterX, int CenterY, int Width, int Height, Vector4 ColorToDraw)
            {
                AnimiationKey temp;

                temp.Time = Time;
                temp.OffsetX = CenterX;
                temp.OffsetY = CenterY;
                temp.Width = Width;
                temp.Height = Height;
                temp.ColorToDraw = ColorToDraw;

                return temp;
            }
        }


        #region Constructor
        /// <summary>
        /// Es wird garantiert, dass Variablen wie z.b. das SpriteBatch etc. nicht 'NULL' sind
        /// Wird Initialize() nicht überschrieben und mindestens ein KeyFrame gesetzt, so wird etwas leeres Weißes
        /// dargestellt.
        ///
        /// ImagePath gibt einen Pfad relativ zum "Content"-Ordner des Projektes an
        /// </summary>
        public Animated2DObject(string ImagePath)
        {
            // The path is only read later, in LoadContent.
            _ImagePath = ImagePath;
            this.Initialize();
        }
        #endregion

        #region Non essential Methods
        /// <summary>
        /// Garantiert, dass keine der Variablen NULL ist
        /// </summary>
        public virtual void Initialize()
        {
            // A 1×1 placeholder keeps _Image non-null until LoadContent replaces it; with width 1
            // the integer division in Draw gives an origin of (0,0).
            _Image = new Texture2D(XnInSightGame.GetInstance().GraphicsDevice, 1, 1);

            _AnimKeys = new List<AnimiationKey>();
            _Instances = new List<Instance>();
        }

        /// <summary>
        /// Falls das Bild aus Content gelesen wird....
        /// </summary>
        public virtual void LoadContent(ContentManager ContentManagerToLoadIn)
        {
            _Image = ContentManagerToLoadIn.Load<Texture2D>(_ImagePath);
        }
        #endregion
        public virtual void UnloadContent()
        {
            
        }


        /// <summary>
        /// Fügt dem Abspielmechanismus einen weiteren Zeitschlüssel auf
        /// </summary>
        public void AddAnimationKey(AnimiationKey NewKey)
        {
            // Keys are appended in call order and never sorted, while Update and Draw assume
            // ascending Time.
            _AnimKeys.Add(NewKey);
        }

        /// <summary>
        /// Fügt dem Abspielmechanismus einen weiteren Zeitschlüssel auf
        /// </summary>
        public void AddAnimationKey(float Time, int CenterX, int CenterY, int Width, int Height, Vector4 ColorToDraw)
        {
            _AnimKeys.Add(AnimiationKey.Create(Time, CenterX, CenterY, Width, Height, ColorToDraw));
        }

        /// <summary>
        /// Aktualisiert die laufenden Instanzen -/!\- können verworfen werden
        /// </summary>
        public virtual void Update(float dt)
        {
            // Without keys there is no end time to compare against, so instances simply stay.
            if (_AnimKeys.Count == 0 || _Instances.Count == 0)
                return;

            int _NumberOfRemainingInstancesInList = _Instances.Count;
            // Flags are gathered first and applied in a second pass, so the first loop can index
            // the list unchanged.
            bool[] _RemoveFlags = new bool[_NumberOfRemainingInstancesInList];

            for (int i = 0; i < _Instances.Count; i++)
            {
                _Instances[i].ElapsedTime += dt;
                // An instance ends on the first update where its time strictly exceeds the last
                // key's; with a last key at 2.0 and dt 0.5, times 0.5 to 2.0 stay and 2.5 is
                // removed.
                if (_Instances[i].ElapsedTime > _AnimKeys[_AnimKeys.Count - 1].Time)
                {
                    _RemoveFlags[i] = true;
                }
                else
                {
                    _RemoveFlags[i] = false;
                }
            }


            // Walking backwards keeps the indices of not yet visited instances and flags valid
            // after each RemoveAt.
            for (int i = _Instances.Count - 1; i >= 0; i--)
            {
                if (_RemoveFlags[i])
                {
                    _Instances.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Zum Zeichnen des momentanen Zustandes ALLER Instanzen
        /// </summary>
        public virtual void Draw()
        {
            if (_AnimKeys.Count == 0)
                return;

            SpriteBatch sp = XnInSightGame.GetInstance().GlobalSpriteBatch;

            // With one key there is no segment to interpolate, so its values are used directly for
            // every instance.
            if (_AnimKeys.Count == 1)
            {
                foreach (Instance current in _Instances)
                {
                    // Each instance gets its own Begin/End pair, so every sprite is a separate
                    // batch.
                    sp.Begin();
                    // Position plus key offset gives the rectangle corner, size is scaled, and
                    // rotation turns around the texture centre in texture pixels.
                    sp.Draw(_Image,
                        new Rectangle(current.PositionX + _AnimKeys[0].OffsetX,
                                      current.PositionY + _AnimKeys[0].OffsetY,
                                      (int)(_AnimKeys[0].Width * current.Scale),
                                      (int)(_AnimKeys[0].Height * current.Scale)),
                                      null,
                                      new Color(_AnimKeys[0].ColorToDraw),
                                      current.Rotation,
                                      new Vector2(_Image.Width / 2, _Image.Height / 2),
                                      SpriteEffects.None,
                                      0.0f);
                    sp.End();
                }
                return;
            }

            foreach (Instance current in _Instances)
            {
                // Defaults to the last key, so a time at or beyond the last key's time is drawn
                // with the final segment.
                int upperKeyIndex = _AnimKeys.Count - 1;
                // The first key later than the instance's time is the upper end; the segment is
                // that key and the one before it.
                for (int i = 1; i < _AnimKeys.Count; i++)
                {
                    if (_AnimKeys[i].Time > current.ElapsedTime)
                    {
                        upperKeyIndex = i;
                        break;
                    }
                }
                // Keys at 1.0 and 3.0 with an elapsed time of 1.5 give (1.5 - 1.0) / (3.0 - 1.0) =
                // 0.25.
                float lerpFactor = (current.ElapsedTime - _AnimKeys[upperKeyIndex - 1].Time) /
                                (_AnimKeys[upperKeyIndex].Time - _AnimKeys[upperKeyIndex - 1].Time);

                // With offsets 0 and 100 and factor 0.25 this yields 25; the int cast truncates
                // toward zero.
                int offsetXLerped = (int)((1.0f - lerpFactor) * _AnimKeys[upperKeyIndex - 1].OffsetX +
                                            (lerpFactor) * _AnimKeys[upperKeyIndex].OffsetX);

                int offsetYLerped = (int)((1.0f - lerpFactor) * _AnimKeys[upperKeyIndex - 1].OffsetY +
                                            (lerpFactor) * _AnimKeys[upperKeyIndex].OffsetY);

                int widthLerped = (int)((1.0f - lerpFactor) * _AnimKeys[upperKeyIndex - 1].Width +
                                            (lerpFactor) * _AnimKeys[upperKeyIndex].Width);

                int heightLerped = (int)((1.0f - lerpFactor) * _AnimKeys[upperKeyIndex - 1].Height +
                                            (lerpFactor) * _AnimKeys[upperKeyIndex].Height);

                Vector4 colorLerped = (1.0f - lerpFactor) * _AnimKeys[upperKeyIndex - 1].ColorToDraw +
                                            (lerpFactor) * _AnimKeys[upperKeyIndex].ColorToDraw;

                sp.Begin();
                sp.Draw(_Image,
                    new Rectangle(current.PositionX + offsetXLerped,
                                  current.PositionY + offsetYLerped,
                                  (int)(widthLerped * current.Scale),
                                  (int)(heightLerped * current.Scale)),
                                  null,
                                  new Color(colorLerped),
                                  current.Rotation,
                                  new Vector2(_Image.Width / 2, _Image.Height / 2),
                                  SpriteEffects.None,
                                  0.0f);
                sp.End();
            }
        }

        #region Non essential Public Methods
        /// <summary>
        /// Methode, um das Objekt an einer gewissen Position im Bildeschirmkoordinatensystem abspielen zu lassen
        /// </summary>
        public virtual void Play(int PositionX, int PositionY, float Scale)
        {
            // The new instance starts at time 0 and is drawn from the next Draw on; there is no
            // limit on how many run at once.
            _Instances.Add(Instance.Create(PositionX, PositionY, Scale));
        }
        public virtual void Play(int PositionX, int PositionY, float Scale, float Angle)
        {
            _Instances.Add(Instance.Create(PositionX, PositionY, Scale, Angle));
        }
        /// <summary>
        /// Falls as Update removes finished instances.
        /// </summary>
        public int NumberOfPlayingInstances
        {
            get { return _Instances.Count; }
        }
        #endregion
    }
}
