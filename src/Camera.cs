using Microsoft.Xna.Framework;

namespace TileEngine
{
    /// <summary>
    /// Location is the world block at the map's corner, MousePoint the pointer on the draw
    /// surface, Viewport the size of the back buffer.
    /// </summary>
    public static class Camera
    {
        public static Vector2 Location;
        public static Vector2 MousePoint;
        public static Vector2 Viewport;
    }
}
