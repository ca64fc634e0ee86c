/*
 * Point or directional light that registers itself with the LightManager singleton on construction
 * and writes its values into a shader structure parameter. The four-argument constructor makes a
 * point light with range and fall-off; the two-argument one makes a directional light with both
 * set to zero. Active moves the light in and out of the manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XnInSightFramework {

    public class Light {

        protected Color _color;
        protected Vector3 _position;

        private Vector4 _pos4f;

        protected float _range;
        protected float _fallOff;

        protected bool _active = true;

        protected bool directional;

        public Light(Vector3 position, Color color, float range, float fallOff) {
            _position = position;
            _color = color;
            _range = range;
            _fallOff = fallOff;
            LightManager.GetInstance().addLight(this);
        }

        public Light(Vector3 position, Color color) {
            _position = position;
            _color = color;
            _range = 0;
            _fallOff = 0;
            directional = true;
            LightManager.GetInstance().addLight(this);
        }

        public void ApplyLight(EffectParameter lightParameter) {
            // The w component marks the kind: 0 makes the position a direction, 1 a point in
            // space.
            if (directional)
                _pos4f = new Vector4(_position, 0);
            else
                _pos4f = new Vector4(_position, 1);
            // The parameter must be a structure with members named position, color, range and
            // falloff.
            lightParameter.StructureMembers["position"].SetValue(_pos4f);
            lightParameter.StructureMembers["color"].SetValue(_color.ToVector4());
            lightParameter.StructureMembers["range"].SetValue(_range);
            lightParameter.StructureMembers["falloff"].SetValue(_fallOff);
        }

        public Vector3 LightPosition {
            get { return _position; }
            set { _position = value; }
        }

        public Color LightColor {
            get { return _color; }
            set { _color = value; }
        }

        public float Range {
            get { return _range; }
            set { _range = value; }
        }

        public float FallOff {
            get { return _fallOff; }
            set { _fallOff = value; }
        }

        public bool IsDirectional {
            get { return directional; }
        }

        public bool Active {
            get { return _active; }
            set {
                // Only a true-to-false or false-to-true change touches the manager, so assigning
                // the current value again adds or removes nothing.
                if (_active && !value) {
                    LightManager.GetInstance().removeLight(this);
                    _active = false;
                } else if (!_active) {
                    if (value) {
                        LightManager.GetInstance().addLight(this);
                        _active = true;
                    }
                }
            }
        }
    }
}
