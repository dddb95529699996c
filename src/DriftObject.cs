/*
 * Decides a car's drift state from the ground color picked under it and a speed factor,
 * remembering the last ground color and drift state between calls. CalculateCarState is called
 * each frame with the sampled color. It reports ECAR_STATE.Drift only on the call where blue
 * ground is entered at a speedUp of at least 0.8. Update turns a Revert state back into None, so
 * Revert lasts until the next Update.
 */
using UnityEngine;

namespace CarPhy {
	    /////////////////////////////////////////////////
    // Drift Object
    /////////////////////////////////////////////////

    /////////////////////////////////////////////////
    // EDRIFT_STATE
    /////////////////////////////////////////////////
    public enum EDRIFT_STATE
    {
        None   = 100,
        Drift  = 101,
        Revert = 102
    } ;

    /////////////////////////////////////////////////
    // PickColorList
    /////////////////////////////////////////////////
    public struct PickColorList
    {
        /// <summary>
        /// Blue starts a drift, and clear (all-zero RGBA) means the car has left the drift ground.
        /// </summary>
        public static readonly Color DRIFT_COLOR = Color.blue;
        public static readonly Color CLEAR_COLOR = Color.clear;
    }
	
	
	    /////////////////////////////////////////////////
    // Drift Object
    //        Process Drift   
    /////////////////////////////////////////////////
    public class DriftObject
    {
        // Constructor
        public DriftObject()
        {

        }

        // Update
        public void Update(float deltaTime)
        {
            Internal_Update(deltaTime);
        }

        // Calculate State
        public ECAR_STATE CalculateCarState(Color currentColor,
                                        float speedUp,
                                        float deltaTime,
                                        out EDRIFT_STATE driftState)
        {
            return Internal_CalculateCarState( currentColor,
                                          speedUp,
                                          deltaTime,
                                          out driftState );
        }


        private ECAR_STATE Internal_CalculateCarState(Color currentColor,
                                                      float speedUp,
                                                      float deltaTime,
                                                      out EDRIFT_STATE driftState)
        {
            ECAR_STATE state = ECAR_STATE.None;
            mCurrentPickColor = currentColor;
            // The previous drift state carries over unless one of the branches below replaces it.
            driftState = mLastDriftState;

            // Judge State
            if (mCurrentPickColor != mCurrentGroundColor)
            {
                // The change is to clear ground: the state goes to Revert and clear becomes the
                // remembered ground.
                if (PickColorList.CLEAR_COLOR == mCurrentPickColor)
                {
                    // Revert
                    driftState = EDRIFT_STATE.Revert;
                    state = ECAR_STATE.None;
                    mCurrentGroundColor = mCurrentPickColor;
                }
                else if (speedUp >= 0.8f)
                {
                    // Drift
                    if (PickColorList.DRIFT_COLOR == mCurrentPickColor)
                    {
                        // The ground color is latched only here. A non-blue color at speed, or any
                        // color at low speed, leaves it unchanged, so the change branch is taken
                        // again on the next call.
                        driftState = EDRIFT_STATE.Drift;
                        state = ECAR_STATE.Drift;
                        mCurrentGroundColor = mCurrentPickColor;
                    }
                }
                else
                {
                    // Reached when new non-clear ground is met at a speedUp below 0.8. An example
                    // is blue at 0.5, which does not latch, so reaching 0.8 later on the same blue
                    // still starts the drift.
                    driftState = EDRIFT_STATE.None;
                }
            }
            else // Keep Same
            {
                // The ground is unchanged and still clear, so None is set unless a Revert is still
                // pending.
                if (PickColorList.CLEAR_COLOR == mCurrentPickColor)
                {
                    if (mLastDriftState != EDRIFT_STATE.Revert)
                    {
                        driftState = EDRIFT_STATE.None;
                        mCurrentGroundColor = mCurrentPickColor;
                    }
                    else
                    {
                        // Revert stays until Update clears it, and this accumulates the time it
                        // lasted.
                        mRevertTimePass += deltaTime;
                    }
                }
                else if (speedUp < 0.8f)
                {
                    // The car stays on the same colored ground but has dropped below 0.8, so the
                    // drift ends. At 0.8 or more the previous state, such as Drift, carries over.
                    driftState = EDRIFT_STATE.None;
                }
            }

            mLastDriftState = driftState;
            return state;
        }


        private void Internal_Update(float deltaTime)
        {
            // Revert lasts from one CalculateCarState call until this reset, so any later call
            // sees None as the previous state.
            if (EDRIFT_STATE.Revert == mLastDriftState)
            {
                mLastDriftState = EDRIFT_STATE.None;
            }
        }


        /// <summary>
        /// Its default, the all-zero Color, equals Color.clear, so the starting ground counts as
        /// clear.
        /// </summary>
        private Color mCurrentGroundColor;
        private Color mCurrentPickColor;
        private EDRIFT_STATE mLastDriftState = EDRIFT_STATE.None;
        private float mRevertTimePass = 0.0f;
    }
	
	
}
