/*
 * A light handed to the graphics manager: its kind, colour, intensity and location. Scene lights
 * come from the level file; projectiles and Tera's shards carry a point light that follows them.
 */
using Microsoft.Xna.Framework;

namespace Firebird
{
    public class Light
    {
        public LightType Type;
        public Color Color;
        public float Intensity;
        public Vector3 Location;
    }
}
