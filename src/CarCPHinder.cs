/*
 * An AI car that drives the same AISampleList path as CarCPAI, starting from a chosen sample and
 * held beside the path by a fixed offset, under explicit state control. SetStartIndex places it at
 * the start, Run starts it moving and Stop freezes it. Reset waits RESET_TIME seconds, then snaps
 * it back to the start and runs again. Each running update advances path time with a speed factor
 * that ramps up to 1, interpolates between samples, and eases toward the offset pose.
 * InternalUpdateNormal then calls PickGround and Apply.
 */
using UnityEngine;

namespace CarPhy
{
    public class CarCPHinder : AIBase
    {
        /// <summary>
        /// None makes updates do nothing, Run moves the car along the path, and Reset counts down
        /// before the restart.
        /// </summary>
        enum EHinderState
        {
            None,
            Run,
            Reset,
        }
        const float RESET_TIME = 1.0f;
        EHinderState mHinderState = EHinderState.None;
        int mStartSampleIndex = -1;
        float mResetTimePass = 0.0f;
        Vector3 mDefaultOffset = Vector3.zero;

        /// <summary>
        /// A -90 degree yaw is applied to mDefaultOffset before the sample rotation, so an x offset
        /// of 1 becomes one unit along the sample's forward axis.
        /// </summary>
        Quaternion MOVE_EULER = Quaternion.Euler(new Vector3(0.0f, -90, 0.0f));
        public CarCPHinder(Transform root, Rigidbody rigidbody)
            : base(root, rigidbody)
        {
            SPEED_UP_DELTA = 0.9f;
            mCurrentSampleIndex = -1;
        }

        /// <summary>
        /// Sets the start index and the offset, then places the car at that sample. Run must still
        /// be called before the car moves.
        /// </summary>
        public void SetStartIndex(int index, Vector3 offset)
        {
            mStartSampleIndex = index;
            mCurrentSampleIndex = index;
            mDefaultOffset = offset;
            MoveToStart();
        }

        public void Reset()
        {
            // The car does not move yet. After RESET_TIME seconds of RealDeltaTime, the update
            // calls MoveToStart and then Run.
            mCurrentSampleIndex = mStartSampleIndex;
            mHinderState = EHinderState.Reset;
            mResetTimePass = 0.0f;
        }

        public void Stop()
        {
            mHinderState = EHinderState.None;
        }

        public void Run()
        {
            mHinderState = EHinderState.Run;
        }

        public override void SetCarParam(CarParam param)
        {
            AIBase.MAX_SPEED = param.MAX_SPEED;
            MAX_SPEED_UP = param.MAX_SPEED_UP;
        }

        private void MoveToStart()
        {
            // If GetPoint returns null, nothing changes. Otherwise path time is set to the
            // sample's time, so the segment search starts there.
            AISampleInfo startSample = AISampleList.Instance().GetPoint(mCurrentSampleIndex);
            if (startSample != null)
            {
                mEscapedTime = startSample.mTime;
                mRotationToSet = startSample.mRotation;
                mPositionToSet = startSample.mPosition;
                mPositionToSet += mRotationToSet * MOVE_EULER * mDefaultOffset;
                RealCarPosition.x = mPositionToSet.x;
                RealCarPosition.z = mPositionToSet.z;
            }
        }

        protected override void InternalUpdate(float deltaTime)
        {
            if (!EnableControl)
                return;

            if (mHinderState == EHinderState.None)
                return;

            if (EHinderState.Reset == mHinderState)
            {
                mResetTimePass += RealDeltaTime;
                if (mResetTimePass >= RESET_TIME)
                {
                    MoveToStart();
                    Run();
                }
            }
            else
            {
                // With SPEED_UP_DELTA at 0.9 per second, the factor rises from 0 to full speed in
                // about 1.1 s. There is no boost or collision handling here.
                mSpeedUp = Mathf.Clamp(mSpeedUp + RealDeltaTime * SPEED_UP_DELTA, 0, 1.0f);
                TotalDeltaTime = Mathf.Lerp(TotalDeltaTime, deltaTime * mSpeedUp, deltaTime);
                mEscapedTime += TotalDeltaTime;

                // On passing the last sample's time, the path wraps to the first sample's time
                // plus this frame's advance.
                if (mEscapedTime >= AISampleList.Instance().mList[AISampleList.Instance().mList.Count - 1].mTime)
                {
                    mCurrentSampleIndex = 0;
                    mEscapedTime = AISampleList.Instance().mList[mCurrentSampleIndex].mTime;
                    mEscapedTime += TotalDeltaTime;
                }

                if (mCurrentSampleIndex >= 0)
                {
                    // Finds the segment that contains the elapsed time and interpolates within it.
                    // If none matches, the last pose is kept.
                    for (int i = mCurrentSampleIndex; i < AISampleList.Instance().mList.Count - 1; i++)
                    {
                        if (mEscapedTime >= AISampleList.Instance().mList[i].mTime &&
                            mEscapedTime < AISampleList.Instance().mList[i + 1].mTime)
                        {
                            mCurrentSampleIndex = i;
                            mT = (mEscapedTime - AISampleList.Instance().mList[i].mTime) / (AISampleList.Instance().mList[i + 1].mTime - AISampleList.Instance().mList[i].mTime);
                            mCurrentSamplePosition = Vector3.Lerp(AISampleList.Instance().mList[i].mPosition, AISampleList.Instance().mList[i + 1].mPosition, mT);
                            mCurrentSampleRotation = Quaternion.Lerp(AISampleList.Instance().mList[i].mRotation, AISampleList.Instance().mList[i + 1].mRotation, mT);
                            break;
                        }
                    }
                }

                mDeltaTranslate = mCurrentSamplePosition - mPositionToSet;
                // mDeltaTranslate cancels mPositionToSet, so the target is the sample position
                // plus the rotated offset, and the car eases toward it at a rate of 3.5 per
                // second.
                Vector3 posToSet = mPositionToSet + mDeltaTranslate + mCurrentSampleRotation * MOVE_EULER * mDefaultOffset;
                mPositionToSet = Vector3.Lerp(mPositionToSet, posToSet, RealDeltaTime * 3.5f);
                mRotationToSet = mCurrentSampleRotation;
                RealCarPosition.x = mPositionToSet.x;
                RealCarPosition.z = mPositionToSet.z;
            }
        }

        protected override void InternalUpdateNormal(float deltaTime)
        {
            PickGround();
            Apply();
        }
    }
}
