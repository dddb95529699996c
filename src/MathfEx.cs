using UnityEngine;

namespace CarPhy
{
    /////////////////////////////////////////////////
    // MathfEx
    //        Math helpers beside Mathf
    /////////////////////////////////////////////////
    public static class MathfEx
    {
        // -1, 0 or 1 (0 stays 0, unlike Mathf.Sign)
        public static float Sign(float value)
        {
            if (value > 0)
            {
                return 1;
            }
            if (value < 0)
            {
                return -1;
            }
            return 0;
        }

        // False only when one is above 0 and the other below
        public static bool SameSign(float a, float b)
        {
            return Sign(a) * Sign(b) >= 0;
        }

        // The side with more room: -1 left, 1 right, 0 even
        public static float GetDirByDistance(float left, float right)
        {
            return Sign(right - left);
        }

        // -1 when target lies left of forward about up, 1 right, 0 ahead
        public static float AngleDir(Vector3 forward, Vector3 target, Vector3 up)
        {
            return Sign(Vector3.Dot(Vector3.Cross(forward, target), up));
        }
    }
}
