/*
 * An AI car that follows the shared recorded path in AISampleList by advancing a scaled path time
 * each update and interpolating position and rotation between the two samples around it. Before
 * reaching the first sample, it blends from mAIOffset's start pose to its target pose. A boost
 * state, the collisions gathered in mCollisionList and a sideways drift that is re-picked every
 * RANDOM_SECONDS all change its speed and shift the pose. InternalUpdate computes mPositionToSet
 * and mRotationToSet and clears the collisions. InternalUpdateNormal then calls PickGround and
 * Apply.
 */
using UnityEngine;

namespace CarPhy
{
    public class CarCPAI : AIBase
    {
        /// <summary>
        /// Seconds since the last sideways target was picked. It returns to 0 each time it reaches
        /// RANDOM_SECONDS.
        /// </summary>
        protected float CHANGE_TIME_PASS;
        /// <summary>
        /// Sideways target in the range -7 to 7. CURRENT_VALUE eases toward it and is used as the
        /// distance along the sample's right axis.
        /// </summary>
        protected float TARGET_VALUE;
        protected float CURRENT_VALUE;
        public CarCPAI(Transform root, Rigidbody rigidbody)
            : base(root, rigidbody)
        {
            // Takes the first BoxCollider among the children. mPickOffset is the centre of the
            // box's front face in local space: its centre plus half its depth on z.
            mBox = root.GetComponentInChildren(typeof(BoxCollider)) as BoxCollider;
            if (mBox == null)
            {
                Debug.LogError("Missing Collider");
            }
            mBox.gameObject.layer = COLLIDER_LAYER;
            //layout collider
            mPickOffset = mBox.center + new Vector3(0, 0, mBox.size.z / 2);
            // -1 marks the approach phase that comes before the first path sample.
            mCurrentSampleIndex = -1;
        }
        readonly int COLLIDER_LAYER = 24;
        protected static float RANDOM_SECONDS = 6.0f;

        public override void SetCarParam(CarParam param)
        {
            // MAX_SPEED is static on AIBase, so this assignment affects every AIBase instance.
            AIBase.MAX_SPEED = param.MAX_SPEED;
            MAX_SPEED_UP = param.MAX_SPEED_UP;
            SPEED_UP_DELTA = param.SPEED_UP_DELTA;
        }

        protected override void InternalUpdate(float deltaTime)
        {
            if (!EnableControl)
            {
                // Collisions recorded while control is off are dropped, so they cannot push the
                // car once control comes back.
                mCollisionList.Clear();
                mCollisionPointList.Clear();
                return;
            }
            // Any collision this frame clears the lost-control flag. While the flag is set, the
            // speed values are zeroed and the car does not move.
            if (mCollisionList.Count > 0)
                mIsLostControl = false;

            if (mIsLostControl)
            {
                TotalDeltaTime = 0;
                mSpeedUp = 0.0f;
                return;
            }
            if (IsSpeedUp)
            {
                // Boost raises mSpeedUp by SPEED_UP_DELTA per second, up to MAX_SPEED_UP + 1, for
                // DEFAULT_ACC_TIME seconds. Outside boost the cap is 1, so a value of 2.4 left
                // over from a boost drops to 1 on the next frame.
                if (mAccTimePass >= DEFAULT_ACC_TIME)
                {
                    IsSpeedUp = false;
                    ResetAccTime();
                }
                else
                {
                    mAccTimePass += RealDeltaTime;
                    mSpeedUp = Mathf.Clamp(mSpeedUp + RealDeltaTime * SPEED_UP_DELTA, 0, MAX_SPEED_UP + 1.0f);
                }
            }
            else
            {
                mSpeedUp = Mathf.Clamp(mSpeedUp + RealDeltaTime * SPEED_UP_DELTA, 0, 1.0f);
            }

            // BoxOffset decays toward zero every frame, so collision shoves fade out.
            BoxOffset = Vector3.Lerp(BoxOffset, Vector3.zero, RealDeltaTime * 3.5f);
            for (int i = 0; i < mCollisionList.Count; i++)
            {
                // For a car at or behind this one (local z <= 0): blend mMulSpeed toward its time
                // rate if that rate is faster, push forward by its distance, adopt its higher
                // speed, and stop at this collision. Each car ahead pushes this one back and
                // sideways and cuts mSpeedUp by 30%.
                Vector3 relativePos = mRoot.InverseTransformPoint(mCollisionList[i].mOtherPos);
                if (relativePos.z <= 0)
                {
                    if (mCollisionList[i].mTargetDeltaTime * mCollisionList[i].mSpeedUp > TotalDeltaTime)
                    {
                        mMulSpeed = (mMulSpeed + mCollisionList[i].mTargetDeltaTime * mCollisionList[i].mSpeedUp) / 2.0f;
                    }
                    BoxOffset.z = -relativePos.z;
                    BoxOffset.x += relativePos.x;
                    if (mSpeedUp < mCollisionList[i].mSpeedUp)
                    {
                        mSpeedUp = mCollisionList[i].mSpeedUp;
                    }
                    break;
                }
                else
                {
                    BoxOffset.z += -relativePos.z;
                    BoxOffset.x -= relativePos.x;
                    mSpeedUp *= 0.7f;
                }
            }

            mMulSpeed = Mathf.Lerp(mMulSpeed, 0, deltaTime);
            // TotalDeltaTime is the path time advanced this frame. For example, with mMulSpeed 0,
            // deltaTime 0.02 and mSpeedUp 1, it eases toward 0.02.
            TotalDeltaTime = Mathf.Lerp(TotalDeltaTime, (mMulSpeed + deltaTime) * mSpeedUp, deltaTime);
            mEscapedTime += TotalDeltaTime;

            // first offset to the start position
            if (-1 == mCurrentSampleIndex)
            {
                if (mEscapedTime < mAIOffset.mTimeOffset)
                {
                    // Approach progress as a fraction. With mTimeOffset 2 and 0.5 s elapsed, mT is
                    // 0.25.
                    mT = mEscapedTime / mAIOffset.mTimeOffset;
                    mCurrentSamplePosition = Vector3.Lerp(mAIOffset.mStartPos, mAIOffset.mToPos, mT);
                    mCurrentSampleRotation = Quaternion.Lerp(mAIOffset.mStartRotation, mAIOffset.mToRotation, mT);
                }
                else
                {
                    mCurrentSampleIndex = 0;
                    // Time beyond the approach carries over into path time.
                    mEscapedTime -= mAIOffset.mTimeOffset;
                }
            }
            else if (mEscapedTime >= AISampleList.Instance().mList[AISampleList.Instance().mList.Count - 1].mTime)
            {
                // On passing the last sample's time, the path restarts at the first sample's time
                // plus this frame's advance.
                mCurrentSampleIndex = 0;
                mEscapedTime = AISampleList.Instance().mList[mCurrentSampleIndex].mTime;
                mEscapedTime += TotalDeltaTime;
            }

            if (mCurrentSampleIndex >= 0)
            {
                // Searches forward from the current index for the segment that contains the
                // elapsed time. With samples at 10 and 12 and 11.5 elapsed, mT is 0.75. If no
                // segment matches, the previous pose is kept.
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

            // 偏移参数
            CHANGE_TIME_PASS += RealDeltaTime;
            if (CHANGE_TIME_PASS >= RANDOM_SECONDS)
            {
                TARGET_VALUE = UnityEngine.Random.Range(-7.0F, 7.0F);
                // When MathfEx.SameSign reports that the new target is on the other side, the jump
                // is limited to 5. For example, current 3 with a random -4 gives a target of -2.
                if (MathfEx.SameSign(TARGET_VALUE, CURRENT_VALUE) == false)
                {
                    if (TARGET_VALUE > CURRENT_VALUE)
                    {
                        if (TARGET_VALUE - CURRENT_VALUE > 5.0f)
                        {
                            TARGET_VALUE = CURRENT_VALUE + 5.0f;
                        }
                    }
                    else
                    {
                        if (CURRENT_VALUE - TARGET_VALUE > 5.0f)
                        {
                            TARGET_VALUE = CURRENT_VALUE - 5.0f;
                        }
                    }
                }
                CHANGE_TIME_PASS = 0;
            }
            // The blend factor grows with CHANGE_TIME_PASS / RANDOM_SECONDS, so the easing gets
            // stronger over each interval.
            CURRENT_VALUE = Mathf.Lerp(CURRENT_VALUE, TARGET_VALUE, CHANGE_TIME_PASS / RANDOM_SECONDS);
            Vector3 offset = mCurrentSampleRotation * (Vector3.right * CURRENT_VALUE);

            mDeltaTranslate = mCurrentSamplePosition - mPositionToSet;
            // mDeltaTranslate cancels mPositionToSet, so the target is the sample position plus
            // the rotated BoxOffset plus the sideways offset. Only x and z are copied to
            // RealCarPosition.
            Vector3 posToSet = mPositionToSet + mDeltaTranslate + mCurrentSampleRotation * BoxOffset + offset;
            mPositionToSet = Vector3.Lerp(mPositionToSet, posToSet, RealDeltaTime * 3.5f);
            mRotationToSet = mCurrentSampleRotation;
            RealCarPosition.x = mPositionToSet.x;
            RealCarPosition.z = mPositionToSet.z;
            mCollisionList.Clear();
        }

        protected override void InternalUpdateNormal(float deltaTime)
        {
            PickGround();
            Apply();
        }

        public override void SetAIOffset(float offset)
        {
            // Sets the target to plus or minus 1.3 by the sign of offset. The next random re-pick
            // replaces it.
            TARGET_VALUE = MathfEx.Sign(offset) * 1.3f;
        }

        public override void SlowDown(float lostPercent)
        {
            // Scales the path advance and the speed factor. For example, 0.5 halves both.
            TotalDeltaTime *= lostPercent;
            mSpeedUp *= lostPercent;
        }
    }
}
