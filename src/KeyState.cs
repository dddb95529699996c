/*
 * Holds one frame of control input, which CopyController fills with four key flags from a
 * CarController. As a struct it is copied on assignment, so CopyController must be called on the
 * stored variable itself.
 */
using UnityEngine;

namespace CarPhy
{
    /// <summary>
    /// Input of physics calculation
    /// </summary>
    public struct KeyState
    {
        // Original Key Down or not
        public bool LastUpKeyDown { set { mLastUpKeyDown = value; } }
        /// <summary>
        /// These setters are write-only; the values can be read only inside the struct.
        /// </summary>
        public bool LastDownKeyDown { set { mLastDownKeyDown = value; } }
        public bool LastLeftKeyDown { set { mLastLeftKeyDown = value; } }
        public bool LastRightKeyDown { set { mLastRightKeyDown = value; } }

        // Horizontal speed (from -1 to 1)
        public float Horizontal { set { mHorizontal = value; } get { return mHorizontal; } }

        // Key Down
        public float HorizontalKeyDown { get { return mHorizontalKeyDown; } set { mHorizontalKeyDown = value; } }

        // From draw board
        public float HorizontalDrawboard { get { return mHorizontalDrawboard; } set { mHorizontalDrawboard = value; } }

        // vertical speed (from -1 to 1)
        public float Vertical { set { mVertical = value; } }

        // Copy CarController 
        public void CopyController(CarController cc)
        {
            // The four key flags are copied as they are; the axis values are set separately
            // through their setters.
            LastDownKeyDown = cc.IsDownKeyDown;
            LastUpKeyDown = cc.IsUpKeyDown;
            LastLeftKeyDown = cc.IsLeftKeyDown;
            LastRightKeyDown = cc.IsRightKeyDown;
        }

        bool mLastUpKeyDown, mLastDownKeyDown, mLastLeftKeyDown, mLastRightKeyDown;
        /// <summary>
        /// These are the horizontal axis value, the key-driven value and the drawboard value, all
        /// written by callers.
        /// </summary>
        float mHorizontal, mHorizontalKeyDown, mHorizontalDrawboard;
        float mVertical;
    }
}
