/*
 * Drives a car along a recorded AI sample path. Each frame it advances a playback clock by a
 * speed-scaled step and interpolates a position and rotation between AISampleList samples. It then
 * places the car on a circle of adjustable radius ahead of that point, so the displayed heading
 * swings it across the track. InternalUpdate is the per-frame core: it consumes the collision
 * lists, runs boost timers, bumps and offsets, then calls UpdateDrift and UpdateCarBody for drift
 * yaw, ground tilt and body roll, and finally derives drift and weather state from ground colours.
 * CheckInput smooths key input into mLastKeyState, which the next InternalUpdate reads for
 * steering.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CarPhy
{
    public class CarCPPlayer : AIBase
    {
        Transform mCarBody;

        Transform mCar;

        Transform mAnimNode;

        Transform mDriftNode;

        float LEFT_RIGHT_SHOW_MAX_ANGLE = 45.0f;
        float mCurDisLeftSide, mCurDisRightSide;
        float MOVE_RADIUS = 10.0f;
        /// <summary>
        /// Physics layer given to the car's BoxCollider in the constructor.
        /// </summary>
        readonly int COLLIDER_LAYER = 25;

        float mDir;
        float mSampleYRotate;
        float mRadDeltaAngle;
        Vector3 mTargetOffset;
        /// <summary>
        /// Radius of the circle on which the car sits around the current sample point. It eases
        /// toward BIG_CYCLE_RADIUS with speed and is multiplied by COLLISION_LINE_CUT_OFF on any
        /// collision frame.
        /// </summary>
        float mCurRadius;
        float mDeltaAngle;
        /// <summary>
        /// Yaw of -90 degrees that turns the circle offset's local +x axis into the sample's
        /// forward axis. At zero steering angle, an offset of (R,0,0) therefore lands R units
        /// straight ahead of the sample.
        /// </summary>
        readonly Quaternion MOVE_EULER = Quaternion.Euler(new Vector3(0, -90, 0));

        /// <summary>
        /// Sample position from the previous frame, used to measure mVelocity; ResetPosition also
        /// sets it.
        /// </summary>
        Vector3 mLastPosition = Vector3.zero;
        float LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA { get; set; }

        float DEFAULT_DRAW_BOARD = 0.4f;
        float DRAWBOARDINCREASE = 1f;

        float BIG_CYCLE_RADIUS = 18.2f;
        float MIN_DEGREE = 10f;

        float MIN_ROTATE_SPEED_MUL = 0.2f;
        float MAX_ROTATE_SPEED_MUL = 1f;

        float CTRL_TIME_MUL = 1f;

        float KEY_DOWN_ROTATE = 30f;
        float KEY_DOWN_DRIFT_ROTATE = 15f;

        float ROTATE_DELTA = 1f;
        float ROTATE_DRIFT_DELTA = 1f;

        float ROTATE_MIN_SPEED = 0.4f;

        float ROTATE_MAX_SPEED = 1f;

        float COLLISION_DOWN = 0.85f;
        float COLLISION_CAR_DOWN = 0.8f;
        float COLLISION_MIN_POWER = 0.2f;
        float COLLISION_MAX_POWER = 0.8f;
        float COLLISION_LINE_CUT_OFF = 0.5f;

        float COLLISION_BASE_POWER = 5f;
        float COLLISION_SIDE_CLOSE = 0.4f;

        float DIRFT_ANGLE = 20f;

        float ROTATE_EXPECT_TIME = 0.3f;
        float ROTATE_NORMAL_EXPECT_TIME = 0.5f;
        float COLLISION_SPEED_UP_MAX = 0f;
        float COLLISION_SPEED_UP_POWER = 0f;
        float COLLISION_SPEED_UP_TIME = 1f;

        float DRIFT_SPEED_UP_MAX = 0f;
        float DRIFT_SPEED_UP_POWER = 0f;

        protected bool mFirstCollideEnter = false;
        protected bool mUnlockCtrl = false;

        protected Vector3 mShowCarAngles = Vector3.zero;
        /// <summary>
        /// Extra offset in the sample's frame, set sideways by wall hits and decayed toward zero
        /// every frame.
        /// </summary>
        protected Vector3 mDriftOffset = Vector3.zero;
        protected Quaternion mCarTargetRot;
        protected Quaternion mDirectionRot;
        protected bool mLockLine;

        protected DriftObject mDriftObject;
        protected float mLastMoveAngle;
        protected CarWheelCollision mWheelCollision;
        /// <summary>
        /// Smoothed tilt that aligns the drift node with the ground under the car.
        /// </summary>
        protected Quaternion mCurrentGroundRot;
        protected Vector3 mLastTerrainPoint;
        /// <summary>
        /// Smoothed yaw of the drift node; the ground tilt in mCurrentGroundRot is composed onto
        /// it.
        /// </summary>
        protected Quaternion mDriftNodeRot;

        public CarCPPlayer(Transform root, Rigidbody rigidbody)
            : base(root, rigidbody)
        {
            mDriftObject = new DriftObject();
            // These Find paths must match the car prefab hierarchy; a missing node leaves a null
            // that fails on the next Find or in SetupCarWheel.
            mCarBody = root.Find("Scene Root/ROOT/carbone/MODE");
            mCar = mCarBody.Find("carmode/carbody");
            mAnimNode = mCar.Find("car");
            mDriftNode = mCarBody.Find("carmode/carbody/car");

            mWheelCollision = new CarWheelCollision();
            mWheelCollision.SetupCarWheel(mDriftNode);

            mBox = root.GetComponentInChildren(typeof(BoxCollider)) as BoxCollider;
            if (mBox == null)
            {
                Debug.LogError("Missing Collider");
            }
            else
            {
                mBox.gameObject.layer = COLLIDER_LAYER;
                // Pick offset is the centre of the collider's front face: box centre plus half its
                // depth along local z.
                mPickOffset = mBox.center + new Vector3(0, 0, mBox.size.z * 0.5f);
            }
            mSpeedUp = 0;
            // Index -1 marks the lead-in phase, where InternalUpdate blends from mAIOffset's start
            // pose to its target pose before sample playback begins.
            mCurrentSampleIndex = -1;
            CURRENT_GROUND_COLOR = PickColorList.CLEAR_COLOR;

        }

        public override void ResetPosition(Vector3 pos)
        {
            base.ResetPosition(pos);
            // Resetting the last position makes the next frame's velocity measure from the new
            // spot instead of jumping from the old one.
            mLastPosition = pos;
        }

        /// <summary>
        /// Copies every tuning value from param, overwriting the field defaults above; call it
        /// before the car runs so the update uses the intended values.
        /// </summary>
        public override void SetCarParam(CarParam param)
        {
            MAX_SPEED = param.MAX_SPEED;
            SPEED_UP_DELTA = param.SPEED_UP_DELTA;
            MAX_SPEED_UP = param.MAX_SPEED_UP;
            LEFT_RIGHT_SHOW_MAX_ANGLE = param.LEFT_RIGHT_SHOW_MAX_ANGLE;
            LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA = param.LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA;
            MOVE_RADIUS = param.MOVE_RADIUS;
            DEFAULT_DRAW_BOARD = param.DEFAULT_DRAW_BOARD;
            DRAWBOARDINCREASE = param.DRAWBOARDINCREASE;
            BIG_CYCLE_RADIUS = param.BIG_CYCLE_RADIUS;
            MIN_DEGREE = param.MIN_DEGREE;
            MIN_ROTATE_SPEED_MUL = param.MIN_ROTATE_SPEED_MUL;
            MAX_ROTATE_SPEED_MUL = param.MAX_ROTATE_SPEED_MUL;
            CTRL_TIME_MUL = param.CTRL_TIME_MUL;
            KEY_DOWN_ROTATE = param.KEY_DOWN_ROTATE;
            KEY_DOWN_DRIFT_ROTATE = param.KEY_DOWN_DRIFT_ROTATE;
            ROTATE_DELTA = param.ROTATE_DELTA;
            ROTATE_DRIFT_DELTA = param.ROTATE_DRIFT_DELTA;
            ROTATE_MIN_SPEED = param.ROTATE_MIN_SPEED;
            ROTATE_MAX_SPEED = param.ROTATE_MAX_SPEED;
            COLLISION_DOWN = param.COLLISION_DOWN;
            COLLISION_CAR_DOWN = param.COLLISION_CAR_DOWN;
            COLLISION_MIN_POWER = param.COLLISION_MIN_POWER;
            COLLISION_MAX_POWER = param.COLLISION_MAX_POWER;
            COLLISION_LINE_CUT_OFF = param.COLLISION_LINE_CUT_OFF;
            COLLISION_BASE_POWER = param.COLLISION_BASE_POWER;
            COLLISION_SIDE_CLOSE = param.COLLISION_SIDE_CLOSE;
            DIRFT_ANGLE = param.DIRFT_ANGLE;
            ROTATE_EXPECT_TIME = param.ROTATE_EXPECT_TIME;
            ROTATE_NORMAL_EXPECT_TIME = param.ROTATE_NORMAL_EXPECT_TIME;
            COLLISION_SPEED_UP_MAX = param.COLLISION_SPEED_UP_MAX;
            COLLISION_SPEED_UP_POWER = param.COLLISION_SPEED_UP_POWER;
            COLLISION_SPEED_UP_TIME = param.COLLISION_SPEED_UP_TIME;
            DRIFT_SPEED_UP_MAX = param.DRIFT_SPEED_UP_MAX;
            DRIFT_SPEED_UP_POWER = param.DRIFT_SPEED_UP_POWER;
        }

        public override void SlowDown(float lostPercent)
        {
            // lostPercent acts as a keep factor, not an amount removed: 0.7 keeps 70% of the
            // current step and speed.
            TotalDeltaTime *= lostPercent;
            mSpeedUp *= lostPercent;
        }

        protected override void InternalUpdate(float deltaTime)
        {
            // Blend factor for most smoothing below, so CTRL_TIME_MUL uniformly speeds up or slows
            // down how fast the car follows its targets.
            float time = CTRL_TIME_MUL * RealDeltaTime;
            // Any time scale under 1 freezes the car completely, including the lead-in move.
            if (1 > Time.timeScale)
            {
                return;
            }

            // During initial placement the car eases toward the start pose, but the update still
            // continues below.
            if (mInitPos)
            {
                MoveToSample();
            }

            if (false == EnableControl)
            {
                return;
            }

            // Touching another car restores control.
            if (mCollisionList.Count > 0)
            {
                mIsLostControl = false;
            }
            // While control is lost, the car stops advancing along the path and reports zero
            // speed.
            if (mIsLostControl)
            {
                TotalDeltaTime = 0;
                mSpeedUp = 0;
                mVel = 0;
                return;
            }

            // Each boost timer counts up in real time and clears its flag once the limit is
            // reached. Retriggering a boost resets its timer, which extends the effect.
            if (IsSpeedUp)
            {
                if (mAccTimePass >= SpeedUpMaxTime)
                {
                    IsSpeedUp = false;
                    ResetAccTime();
                }
                else
                {
                    mAccTimePass += RealDeltaTime;
                }
            }

            if (IsSmallJet)
            {
                if (mSmallJetTimePass >= SmallJetMaxTime)
                {
                    IsSmallJet = false;
                    ResetSmallJetTime();
                }
                else
                {
                    mSmallJetTimePass += RealDeltaTime;
                }
            }

            if (IsSceneSpeedUp)
            {
                if (mSceneSpeedUpTimePass >= SceneSpeedUpMaxTime)
                {
                    IsSceneSpeedUp = false;
                    ResetSceneSpeedUpTime();
                }
                else
                {
                    mSceneSpeedUpTimePass += RealDeltaTime;
                }
            }

            if (IsCollisionSpeedUp)
            {
                if (mCollisionSpeedupTimePass >= COLLISION_SPEED_UP_TIME)
                {
                    IsCollisionSpeedUp = false;
                    ResetCollisionSpeedupTime();
                }
                else
                {
                    mCollisionSpeedupTimePass += RealDeltaTime;
                }
            }


            // Collision bumps in BoxOffset and mDriftOffset fade back to zero at the control blend
            // rate.
            BoxOffset = Vector3.Lerp(BoxOffset, Vector3.zero, time);
            mDriftOffset = Vector3.Lerp(mDriftOffset, Vector3.zero, time);

            // Wall hit (layer 21 collisions added in OnCollisionEnter). The sideways push uses the
            // sign of mOffset.z. Because MOVE_EULER maps offset z to the opposite side of local x,
            // this pushes the car back toward the sample line. Example: base power 5 and speed
            // 0.6, clamped to [0.2,0.8], gives a push of 3. The heading is also pulled 40% toward
            // the track heading when COLLISION_SIDE_CLOSE is 0.4.
            if (mCollisionPointList.Count > 0)
            {
                mDriftOffset.x = COLLISION_BASE_POWER * MathfEx.Sign(mOffset.z) * Mathf.Clamp(mSpeedUp, COLLISION_MIN_POWER, COLLISION_MAX_POWER);
                mSpeedUp *= COLLISION_DOWN;
                NotifyCarCollider(mCollisionPointList[0]);
                mShowRotation.y = Mathf.LerpAngle(mShowRotation.y, mCurrentSampleRotation.eulerAngles.y, COLLISION_SIDE_CLOSE) % 360;
            }

            //撞赛车时的处理
            for (int i = 0; i < mCollisionList.Count; ++i)
            {
                // The other car's position is taken in this car's local space, so v.z <= 0 means
                // it is level or behind and is pushing this car. In that case this car takes on
                // the other car's speed and step, and the loop stops at the first such car.
                Vector3 v = mRoot.InverseTransformPoint(mCollisionList[i].mOtherPos);
                if (v.z <= 0)
                {
                    if (mCollisionList[i].mTargetDeltaTime * mCollisionList[i].mSpeedUp > TotalDeltaTime)
                    {
                        mMulSpeed = (mMulSpeed + mCollisionList[i].mTargetDeltaTime * mCollisionList[i].mSpeedUp) * 0.5f;
                    }
                    BoxOffset.z += -v.z;
                    BoxOffset.x += v.x;
                    if (mSpeedUp < mCollisionList[i].mSpeedUp)
                    {
                        mSpeedUp = mCollisionList[i].mSpeedUp;
                    }
                    break;
                }
                // The other car is ahead: this car is pushed back and sideways away from it and
                // loses speed by COLLISION_DOWN.
                BoxOffset.z += -v.z;
                BoxOffset.x -= v.x;
                mSpeedUp *= COLLISION_DOWN;
            }

            float collisionSpeedUpPower = 0;
            float deltaSpeed = 0;

            if (IsCollisionSpeedUp)
            {
                collisionSpeedUpPower = COLLISION_SPEED_UP_POWER;
                deltaSpeed = COLLISION_SPEED_UP_MAX;
            }

            float driftSpeedUpPower = 0;
            float deltaDriftSpeed = 0;

            if (mLastDriftState == EDRIFT_STATE.Drift)
            {
                driftSpeedUpPower = DRIFT_SPEED_UP_POWER;
                deltaDriftSpeed = DRIFT_SPEED_UP_MAX;
            }

            // Any active boost gives an instant floor of 0.8 and raises the cap by MAX_SPEED_UP.
            // When the boost ends, a speed above the normal cap is clamped down on that same
            // frame.
            if (IsSpeedUp || IsSceneSpeedUp || IsSmallJet)
            {
                if (mSpeedUp < 0.8f)
                {
                    mSpeedUp = 0.8f;
                }
                mSpeedUp = Mathf.Clamp(mSpeedUp + RealDeltaTime * (SPEED_UP_DELTA + collisionSpeedUpPower + driftSpeedUpPower), 0f, 1f + MAX_SPEED_UP + deltaSpeed + deltaDriftSpeed);
            }
            else
            {
                mSpeedUp = Mathf.Clamp(mSpeedUp + RealDeltaTime * (SPEED_UP_DELTA + collisionSpeedUpPower + driftSpeedUpPower), 0f, 1f + deltaSpeed + deltaDriftSpeed);
            }

            mMulSpeed = Mathf.Lerp(mMulSpeed, 0f, deltaTime);
            // TotalDeltaTime is how far the playback clock moves this frame: the frame time plus
            // any collision carry-over in mMulSpeed, scaled by speed and smoothed.
            TotalDeltaTime = Mathf.Lerp(TotalDeltaTime, (mMulSpeed + deltaTime) * mSpeedUp, time);

            if (mCollisionList.Count > 0 || mCollisionPointList.Count > 0)
            {
                mCurRadius *= COLLISION_LINE_CUT_OFF;
            }
            mEscapedTime += TotalDeltaTime;
            // Lead-in phase: mT runs 0 to 1 over mTimeOffset. When it is exceeded, the surplus
            // time carries into sample playback from index 0.
            if (-1 == mCurrentSampleIndex)
            {
                if (mEscapedTime < mAIOffset.mTimeOffset)
                {
                    mT = mEscapedTime / mAIOffset.mTimeOffset;
                    mCurrentSamplePosition = Vector3.Lerp(mAIOffset.mStartPos, mAIOffset.mToPos, mT);
                    mCurrentSampleRotation = Quaternion.Lerp(mAIOffset.mStartRotation, mAIOffset.mToRotation, mT);
                }
                else
                {
                    mCurrentSampleIndex = 0;
                    mEscapedTime -= mAIOffset.mTimeOffset;
                }
            }
            else if (mEscapedTime >= AISampleList.Instance().mList[AISampleList.Instance().mList.Count - 1].mTime)
            {
                mCurrentSampleIndex = 0;
                mEscapedTime = AISampleList.Instance().mList[mCurrentSampleIndex].mTime;
                mEscapedTime += TotalDeltaTime;
            }

            if (mCurrentSampleIndex >= 0)
            {
                // The search starts at the current index and only moves forward. If no segment
                // contains the clock, the previous sample pose is kept.
                for (int i = mCurrentSampleIndex; i < AISampleList.Instance().mList.Count - 1; ++i)
                {
                    if (mEscapedTime >= AISampleList.Instance().mList[i].mTime && mEscapedTime < AISampleList.Instance().mList[i + 1].mTime)
                    {
                        mCurrentSampleIndex = i;
                        mT = (mEscapedTime - AISampleList.Instance().mList[i].mTime) / (AISampleList.Instance().mList[i + 1].mTime - AISampleList.Instance().mList[i].mTime);
                        mCurrentSamplePosition = Vector3.Lerp(AISampleList.Instance().mList[i].mPosition, AISampleList.Instance().mList[i + 1].mPosition, mT);
                        mCurrentSampleRotation = Quaternion.Lerp(AISampleList.Instance().mList[i].mRotation, AISampleList.Instance().mList[i + 1].mRotation, mT);
                        break;
                    }
                }
            }

            mDir = MathfEx.GetDirByDistance(mCurDisLeftSide, mCurDisRightSide);

            mSampleYRotate = mCurrentSampleRotation.eulerAngles.y;
            mShowRotation.x = mCurrentSampleRotation.eulerAngles.x;
            mShowRotation.z = mCurrentSampleRotation.eulerAngles.z;
            // Signed difference in degrees, in [-180,180], between the displayed heading and the
            // track heading; it drives the sideways offset below.
            mDeltaAngle = Mathf.DeltaAngle(mSampleYRotate, mShowRotation.y);
            float keyDown = Mathf.Abs(mLastKeyState.HorizontalDrawboard);
            int keyDir = (int)Mathf.Sign(mController.Rotate);

            // Auto drive eases the heading back to the track. Tilt mode (mGravity) steers toward a
            // fraction of the max angle given by the drawboard value. Key mode steers to the full
            // max angle on the key's side, at a rate scaled by how long the key is held.
            if (mController.IsAutoDrive)
            {
                mShowRotation.y = Mathf.LerpAngle(mShowRotation.y, 0 + mSampleYRotate, RealDeltaTime * CarController.rotate * LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA) % 360;
            }
            else if (mController.IsLeftKeyDown || mController.IsRightKeyDown)
            {
                // Low speed still turns at least MIN_ROTATE_SPEED_MUL, so a stopped car can steer.
                float speedMul = Mathf.Clamp(mSpeedUp, MIN_ROTATE_SPEED_MUL, MAX_ROTATE_SPEED_MUL);
                if (CarController.mGravity)
                {
                    mShowRotation.y = Mathf.LerpAngle(mShowRotation.y, LEFT_RIGHT_SHOW_MAX_ANGLE * mLastKeyState.HorizontalDrawboard + mSampleYRotate, RealDeltaTime * CarController.rotate * LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA * speedMul) % 360;
                }
                else
                {
                    mShowRotation.y = Mathf.LerpAngle(mShowRotation.y, LEFT_RIGHT_SHOW_MAX_ANGLE * keyDir + mSampleYRotate, RealDeltaTime * keyDown * LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA * speedMul) % 360;
                }

            }

            mCurRadius = Mathf.Lerp(mCurRadius, BIG_CYCLE_RADIUS, time * mSpeedUp);
            mRadDeltaAngle = -mDeltaAngle * Mathf.Deg2Rad;
            // Places the car on a circle around the sample point. Example: R = 18.2 and deltaAngle
            // = 10 give an offset of about (17.92, 0, -3.16); after MOVE_EULER that is 17.92 ahead
            // and 3.16 to the sample's +x side.
            mTargetOffset = new Vector3(mCurRadius * Mathf.Cos(mRadDeltaAngle), 0, mCurRadius * Mathf.Sin(mRadDeltaAngle));
            mOffset = Vector3.Lerp(mOffset, mTargetOffset, time);
            mRotationToSet = Quaternion.Lerp(mRotationToSet, Quaternion.Euler(mShowRotation), time);

            // Position is the sample point plus the rotated circle offset, plus bump and drift
            // offsets expressed in the sample's frame, reached by smoothing.
            mDeltaTranslate = mCurrentSamplePosition + mCurrentSampleRotation * MOVE_EULER * mOffset - mPositionToSet;
            Vector3 posToSet = mPositionToSet + mDeltaTranslate + mCurrentSampleRotation * BoxOffset + mCurrentSampleRotation * mDriftOffset;
            mPositionToSet = Vector3.Lerp(mPositionToSet, posToSet, time);

            mVelocity = mCurrentSamplePosition - mLastPosition;
            // Speed per second, truncated to an integer, for display or effects.
            mVel = (int)(Velocity.magnitude / RealDeltaTime);

            mLastPosition = mCurrentSamplePosition;

            // Frame movement of the sample point; GetHeadDriftAngle uses it as the current travel
            // direction.
            mSamplePointVector = mCurrentSamplePosition - mLastSamplePoint;
            mLastSamplePoint = mCurrentSamplePosition;

            // The drift and body updates run between BeginPick and EndPick, so the wheel collision
            // sampling brackets them. UpdateDrift sees the drift state from the previous frame,
            // because CalculateCurrentState runs later.
            mWheelCollision.BeginPick();
            UpdateDrift(mDriftState, RealDeltaTime);
            UpdateCarBody(deltaTime, mDeltaAngle, EDRIFT_STATE.None != mDriftState);
            mWheelCollision.EndPick();

            RealCarPosition.x = mPositionToSet.x;
            RealCarPosition.z = mPositionToSet.z;

            mDriftObject.Update(RealDeltaTime);

            CalculateCurrentState(deltaTime);
            CalculatePickGroundState(deltaTime);

            // Both collision lists are consumed once per frame; entries that arrive before the
            // next update are handled then.
            mLastKeyState.CopyController(mController);
            mCollisionList.Clear();
            mCollisionPointList.Clear();
        }

        /// <summary>
        /// Eases the car toward the lead-in start pose. It clears the collision lists so contacts
        /// made while being placed are discarded.
        /// </summary>
        void MoveToSample()
        {
            mPositionToSet = Vector3.Lerp(mPositionToSet, mAIOffset.mStartPos, RealDeltaTime);
            mRotationToSet = Quaternion.Lerp(mRotationToSet, mAIOffset.mStartRotation, RealDeltaTime);
            RealCarPosition.x = mPositionToSet.x;
            RealCarPosition.z = mPositionToSet.z;
            mCollisionList.Clear();
            mCollisionPointList.Clear();
        }

        void UpdateCarBody(float deltaTime, float deltaAngle, bool drift)
        {
            if (!drift)
            {
                // When not drifting, the drift node rotation just written by UpdateDrift is
                // blended partly back toward identity.
                mDriftNode.localRotation = Quaternion.Lerp(mDriftNode.localRotation, Quaternion.identity, RealDeltaTime * 2f);
            }
            // The incoming deltaAngle is replaced by the yaw gap between the root and the track,
            // truncated to whole degrees. That gap becomes a roll about the body's z axis.
            deltaAngle = (int)Mathf.DeltaAngle(mRoot.eulerAngles.y, mCurrentSampleRotation.eulerAngles.y);
            mShowCarAngles = new Vector3(0, 0, deltaAngle);
            mCarTargetRot = Quaternion.Euler(mShowCarAngles);
            mCarBody.localRotation = Quaternion.Lerp(mCarBody.localRotation, mCarTargetRot, RealDeltaTime);
        }

        void UpdateDrift(EDRIFT_STATE type, float deltaTime)
        {
            float expectAngle, keyDown, deltaAngle;

            // Without drift the target yaw stays zero, but DriftSide is still refreshed in key
            // mode. With drift, the target is DIRFT_ANGLE on the side returned by
            // GetHeadDriftAngle.
            if (EDRIFT_STATE.None == type)
            {
                expectAngle = 0;
                keyDown = KEY_DOWN_ROTATE;
                deltaAngle = ROTATE_DELTA;
                if (!CarController.mGravity)
                {
                    DriftSide = GetHeadDriftAngle();
                    expectAngle *= DriftSide;
                    LastDriftSide = DriftSide;
                }
            }
            else
            {
                expectAngle = DIRFT_ANGLE;
                keyDown = KEY_DOWN_DRIFT_ROTATE;
                deltaAngle = ROTATE_DRIFT_DELTA;
                DriftSide = GetHeadDriftAngle();
                expectAngle *= DriftSide;
                LastDriftSide = DriftSide;
            }

            mLastMoveAngle = expectAngle;
            // In key mode, left or right shifts the target yaw by keyDown degrees; left wins if
            // both keys are down.
            if (mController.IsLeftKeyDown || mController.IsRightKeyDown)
            {
                if (!CarController.mGravity)
                {
                    if (mController.IsLeftKeyDown)
                    {
                        expectAngle = expectAngle - keyDown;
                    }
                    else if (mController.IsRightKeyDown)
                    {
                        expectAngle = expectAngle + keyDown;
                    }
                }
            }

            // Turning rate is scaled by speed clamped to [ROTATE_MIN_SPEED, ROTATE_MAX_SPEED].
            deltaAngle *= Mathf.Clamp(mSpeedUp, ROTATE_MIN_SPEED, ROTATE_MAX_SPEED);

            Vector3 normal2 = mRh.normal;
            Vector3 forward = mDriftNode.forward;
            // The double cross product projects forward onto the plane of the hit normal. angleX
            // is then the pitch between the car's nose and the surface, signed by whether the nose
            // points above or below it. The right-vector block does the same for roll.
            Vector3 normalForward = Vector3.Cross(normal2, forward);
            Vector3 cross = Vector3.Cross(normalForward, normal2);
            float flagX = MathfEx.Sign(Vector3.Dot(forward, normal2));
            float angleX = Vector3.Angle(cross, forward) * flagX;

            Vector3 right = mDriftNode.right;
            Vector3 normalRight = Vector3.Cross(right, normal2);
            Vector3 crossRight = Vector3.Cross(normal2, normalRight);
            float flagZ = -MathfEx.Sign(Vector3.Dot(right, normal2));
            float angleZ = Vector3.Angle(crossRight, right) * flagZ;

            Vector3 angleHitSurface = new Vector3(angleX, 0, angleZ);

            // The wheel-based tilt gets the same signs and is added to the surface angles to form
            // the ground tilt target.
            Vector3 nowAngle = mWheelCollision.GetTargetRotation(forward, right);
            nowAngle.x = nowAngle.x * flagX;
            nowAngle.z = nowAngle.z * flagZ;
            Vector3 target = angleHitSurface + nowAngle;

            mCurrentGroundRot = Quaternion.Lerp(mCurrentGroundRot, Quaternion.Euler(target), RealDeltaTime * 6);
            mShowCarAngles = new Vector3(0, expectAngle, 0);
            mDriftNodeRot = Quaternion.Lerp(mDriftNodeRot, Quaternion.Euler(mShowCarAngles), deltaAngle * RealDeltaTime);
            // Final node rotation composes the smoothed drift yaw with the smoothed ground tilt.
            mDriftNode.localRotation = mDriftNodeRot * mCurrentGroundRot;
            mLastTerrainPoint = nowAngle;
        }

        public override void SetController(object obj)
        {
            // Throws InvalidCastException if obj is not a CarController.
            mController = (CarController)obj;
        }

        /// <summary>
        /// Grounds the car and pushes the computed position and rotation through Apply.
        /// </summary>
        protected override void InternalUpdateNormal(float deltaTime)
        {
            PickGround();
            Apply();
        }

        protected override void CheckInput()
        {
            if (mController.IsLeftKeyDown || mController.IsRightKeyDown)
            {
                // Tilt mode copies the raw horizontal value as the drawboard and eases Horizontal
                // toward full rotate on the tilt's side.
                if (CarController.mGravity)
                {
                    mLastKeyState.HorizontalDrawboard = mController.Horizontal;
                    mLastKeyState.Horizontal = Mathf.Lerp(mLastKeyState.Horizontal, CarController.rotate * Mathf.Sign(mController.Horizontal), RealDeltaTime);
                }
                else
                {
                    // Key mode: a fresh press starts at DEFAULT_DRAW_BOARD. Example: 0.4 with
                    // Rotate 1, then +0.02 per 0.02 s frame when DRAWBOARDINCREASE is 1, clamped
                    // to ±CarController.rotate. On a direction flip the zero check has already
                    // run, so the value restarts from 0 without the head start.
                    if (0 == mLastKeyState.HorizontalDrawboard)
                    {
                        mLastKeyState.HorizontalDrawboard = DEFAULT_DRAW_BOARD * mController.Rotate;
                    }
                    if (!MathfEx.SameSign(mLastKeyState.HorizontalDrawboard, mController.Rotate))
                    {
                        mLastKeyState.HorizontalDrawboard = 0;
                    }
                    mLastKeyState.HorizontalDrawboard = Mathf.Clamp(mLastKeyState.HorizontalDrawboard + RealDeltaTime * mController.Rotate * DRAWBOARDINCREASE, -CarController.rotate, CarController.rotate);
                    mLastKeyState.Horizontal = Mathf.Lerp(mLastKeyState.Horizontal, mController.Rotate, RealDeltaTime);
                }
                mLastKeyState.HorizontalKeyDown = Mathf.Lerp(mLastKeyState.HorizontalKeyDown, Mathf.Abs(mController.Rotate), RealDeltaTime);
            }
            else
            {
                // Releasing the keys drops the drawboard at once, while the smoothed values fade
                // out.
                mLastKeyState.HorizontalDrawboard = 0f;
                mLastKeyState.Horizontal = Mathf.Lerp(mLastKeyState.Horizontal, 0f, RealDeltaTime);
                mLastKeyState.HorizontalKeyDown = Mathf.Lerp(mLastKeyState.HorizontalKeyDown, 0f, RealDeltaTime);
            }
        }

        public override void OnCollisionEnter(Collision collision)
        {
            // Only objects on layer 21 count as wall hits for InternalUpdate.
            if (21 == collision.gameObject.layer)
            {
                mCollisionPointList.Add(collision);
            }
        }

        /// <summary>
        /// Casts down from the car root on the given layer. Returns the hit mesh's material colour,
        /// or CLEAR_COLOR when nothing is hit or the hit has no MeshRenderer.
        /// </summary>
        public override Color GetCurrentGroundColor(int layer)
        {
            Color color = PickColorList.CLEAR_COLOR;
            Transform rTrans;
            if (PickLayer(mRoot.position, Vector3.down, layer, out rTrans))
            {
                if (null != rTrans)
                {
                    MeshRenderer meshRender = rTrans.gameObject.GetComponent<MeshRenderer>();
                    if (null != meshRender)
                    {
                        color = meshRender.material.color;
                    }
                }
            }
            return color;
        }

        protected float GetHeadDriftAngle()
        {
            // Returns 0 when either the upcoming points or the current point are unavailable.
            AISampleInfo[] nextPoints = AISampleList.Instance().GetNextPoint(mCurrentSampleIndex, 6, 120);
            if (nextPoints == null)
            {
                return 0;
            }

            AISampleInfo curPoints = AISampleList.Instance().GetPoint(mCurrentSampleIndex);
            if (curPoints == null)
            {
                return 0;
            }

            List<Vector3> pointNextAngles = new List<Vector3>();
            float dot = 0;
            Vector3 cur = nextPoints[0].mPosition;
            // Summing consecutive differences telescopes to the last point minus the first, so
            // norNext is the overall direction of the upcoming points.
            for (int i = 1; i < nextPoints.Length; ++i)
            {
                Vector3 ret = nextPoints[i].mPosition - cur;
                pointNextAngles.Add(ret);
                cur = nextPoints[i].mPosition;
            }

            Vector3 all = Vector3.zero;
            for (int i = 0; i < pointNextAngles.Count; ++i)
            {
                all += pointNextAngles[i];
            }

            // Normalized vectors have a squared length of 1, or 0 for a zero vector. The check
            // therefore only rejects zero directions, and the division below is by 1.
            Vector3 norNext = all.normalized;
            float len1 = norNext.sqrMagnitude;
            float len2 = mSamplePointVector.normalized.sqrMagnitude;
            if (0 == len1 || 0 == len2)
            {
                return 0;
            }
            // Cosine between the current travel direction and the upcoming direction, weighting
            // the side value from MathfEx.AngleDir.
            dot = Vector3.Dot(mSamplePointVector.normalized, norNext) / Mathf.Sqrt(len1 * len2);

            float angle = MathfEx.AngleDir(mSamplePointVector.normalized, norNext, mRoot.up);

            return dot * angle;
        }

        //弹簧特效
        protected override void InternalSmallJet()
        {
            base.InternalSmallJet();
            IsSmallJet = true;
            ResetSmallJetTime();
            NotifyCarSpeedUpType(ESPEEDUP_TYPE.SmallJet);
        }

        //场景加速
        protected override void InternalSceneSpeedUp()
        {
            base.InternalSceneSpeedUp();
            IsSceneSpeedUp = true;
            ResetSceneSpeedUpTime();
            NotifyCarSpeedUpType(ESPEEDUP_TYPE.SceneSpeedUp);
        }

        //加速带加速
        protected override void InternalSpeedUp()
        {
            base.InternalSpeedUp();
            // Speed strips are ignored while control is lost; the other boosts still apply.
            if (!mIsLostControl)
            {
                IsSpeedUp = true;
                ResetAccTime();
                NotifyCarSpeedUpType(ESPEEDUP_TYPE.SpeedUp);
            }
        }

        //撞弹跳丸加速
        protected override void InternalCollisionSpeedUp()
        {
            base.InternalCollisionSpeedUp();
            IsCollisionSpeedUp = true;
            ResetCollisionSpeedupTime();
            NotifyCarSpeedUpType(ESPEEDUP_TYPE.CollisionSpeedUp);
        }

        protected void CalculateCurrentState(float deltaTime)
        {
            // The drift state comes from the ground colour under the car and the current speed. A
            // car-state notification fires only when the drift state changes.
            Color landColor = GetCurrentGroundColor(PICK_COLOR_GROUND);

            ECAR_STATE state = mDriftObject.CalculateCarState(landColor, mSpeedUp, deltaTime, out mDriftState);
            if (mLastDriftState != mDriftState)
            {
                NotifyCarState(state);
            }
            mLastDriftState = mDriftState;
        }

        protected void CalculatePickGroundState(float deltaTime)
        {
            // Samples the weather layer under the car and notifies only when its colour differs
            // from the last frame.
            Color color = GetCurrentGroundColor(PICK_WEATHER_GROUND);
            if (LastWeatherColor != color)
            {
                NotifyWeatherChange(color);
            }
            LastWeatherColor = color;
        }
    }
}
