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
            Interal_Update(deltaTime);
        }

        // Calculate State
        public ECAR_STATE CalculateCarState(Color currentColor,
                                        float speedUp,
                                        float deltaTime,
                                        out EDRIFT_STATE driftState)
        {
            return Interal_CalculateCarState( currentColor,
                                          speedUp,
                                          deltaTime,
                                          out driftState );
        }


        private ECAR_STATE Interal_CalculateCarState(Color currentColor,
                                                     float speedUp,
                                                     float deltaTime,
                                                     out EDRIFT_STATE driftState)
        {
            ECAR_STATE state = ECAR_STATE.None;
            mCurentPickColor = currentColor;
            driftState = mLastDriftState;

            // Judge State
            if (mCurentPickColor != mCurrentGroundColor)
            {
                if (PickColorList.CLEAR_COLOR == mCurentPickColor)
                {
                    // Revert
                    driftState = EDRIFT_STATE.Revert;
                    state = ECAR_STATE.None;
                    mCurrentGroundColor = mCurentPickColor;
                }
                else if (speedUp >= 0.8f)
                {
                    // Drift
                    if (PickColorList.DRIFT_COLOR == mCurentPickColor)
                    {
                        driftState = EDRIFT_STATE.Drift;
                        state = ECAR_STATE.Drift;
                        mCurrentGroundColor = mCurentPickColor;
                    }
                }
                else
                {
                    driftState = EDRIFT_STATE.None;
                }
            }
            else // Keep Same
            {
                if (PickColorList.CLEAR_COLOR == mCurentPickColor)
                {
                    if (mLastDriftState != EDRIFT_STATE.Revert)
                    {
                        driftState = EDRIFT_STATE.None;
                        mCurrentGroundColor = mCurentPickColor;
                    }
                    else
                    {
                        mRevertTimePass += deltaTime;
                    }
                }
                else if (speedUp < 0.8f)
                {
                    driftState = EDRIFT_STATE.None;
                }
            }

            mLastDriftState = driftState;
            return state;
        }


        private void Interal_Update(float deltaTime)
        {
            if (EDRIFT_STATE.Revert == mLastDriftState)
            {
                mLastDriftState = EDRIFT_STATE.None;
            }
        }


        private Color mCurrentGroundColor;
        private Color mCurentPickColor;
        private EDRIFT_STATE mLastDriftState = EDRIFT_STATE.None;
        private float mRevertTimePass = 0.0f;
    }
	
	
}
