/*
 * Holds one shared float constant, 0.0001, named as a tolerance.
 */
namespace GarneRa.utility
{
    public static class Math
    {
        public const float TOLERANCE = 0.0001f;
    }
}
