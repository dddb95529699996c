/*
 * Holds one car's key flags and axis values and derives a steering amount from them, with static
 * fields shared by every instance setting the mode and turn rate.
 */
using UnityEngine;

namespace CarPhy
{
    public struct CarController
    {
        public static float rotate = 1.2f;
        public static float forward = 1.0f;
        public static bool mGravity = false;

        public bool IsUpKeyDown { get; set; }
        public bool IsDownKeyDown { get; set; }
        public bool IsLeftKeyDown { get; set; }
        public bool IsRightKeyDown { get; set; }

        public float Horizontal { get; set; }
        public float Vertical { get; set; }
        public bool IsAutoDrive { get; set; }

        public float Rotate
        {
            get
            {
                // When the shared mGravity flag is set, the analog Horizontal value is used
                // directly and the key flags are ignored.
                if (CarController.mGravity)
                    return Horizontal;
                // Left is checked before right, so holding both keys returns -1.2 at the default
                // rate.
                if (IsLeftKeyDown)
                    return -CarController.rotate;
                if (IsRightKeyDown)
                    return CarController.rotate;
                return 0.0f;
            }
        }
    }
}
