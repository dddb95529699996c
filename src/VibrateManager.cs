/*
 * Wraps the handheld vibration call behind a lazily created shared instance and an on/off switch
 * that starts on. Callers reach it through Instance() and call Vibrate, which does nothing while
 * the switch is off.
 */
using UnityEngine;

namespace CarPhy
{
	#region Vibrate Manager
	/// <summary>
	/// Vibrate Manager
	/// </summary>
    public class VibrateManager
    {
        /// <summary>
        /// The constructor is public, so separate instances can exist beside the shared one, each
        /// with its own switch.
        /// </summary>
        public VibrateManager() { }

        // Singleton
        static private VibrateManager mInstance = null;

        static public VibrateManager Instance()
        {
            if (null == mInstance)
            {
                mInstance = new VibrateManager();
            }
            return mInstance;
        }


        // Use vibrate or not
        private bool mUseVibrate = true;
        public bool UseVibrate
        {
            set
            {
                mUseVibrate = value;
            }
            get { return mUseVibrate; }
        }


        // Vibrate
        public void Vibrate()
        {
            if(UseVibrate)
            {
                Handheld.Vibrate();
            }
        }
    }
    #endregion
}
