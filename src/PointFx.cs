/*
 * A point in world pixels with float coordinates, as a walker's path holds them.
 */
namespace GasyCity
{
    public struct PointFx
    {
        public float X, Y;
        public PointFx(float x, float y) { X = x; Y = y; }
    }
}
