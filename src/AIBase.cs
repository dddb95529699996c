/*
 * Base of every car. The game drives it through Update each frame, which reads input in CheckInput
 * and then runs the subclass's InternalUpdate with time scaled by the shared static MAX_SPEED, and
 * through UpdateNormal each physics step. Boost calls raise a flag and zero that boost's timer,
 * and hits from other cars are queued in mCollisionList. A subclass moves the car by setting
 * RealCarPosition and mRotationToSet and then calling Apply. PickGround snaps the car's height to
 * the road below and tells the listener when the ground's tag changes; every message to the
 * listener goes through a helper that does nothing when no listener is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CarPhy
{
    /////////////////////////////////////////////////
    // AIOffset
    //        Run-in of a car from its grid place onto the track
    /////////////////////////////////////////////////
    public class AIOffset
    {
        public float mTimeOffset;
        public Vector3 mStartPos;
        public Quaternion mStartRotation;
        public Vector3 mToPos;
        public Quaternion mToRotation;
    }

    /////////////////////////////////////////////////
    // AIBase
    //        Base of every car: player, AI and hinder
    /////////////////////////////////////////////////
    public abstract class AIBase
    {
        // The race's speed, scaling track time
        public static float MAX_SPEED = 1.0f;

        // Layer masks of the drift-colour ground and the weather ground
        protected static readonly int PICK_COLOR_GROUND = 1 << 22;
        /// <summary>
        /// Masks of single layers: 1 &lt;&lt; 22 matches only layer 22 and 1 &lt;&lt; 23 only layer
        /// 23, the layers TrackScene puts its drift and weather patches on, so the two must change
        /// together.
        /// </summary>
        protected static readonly int PICK_WEATHER_GROUND = 1 << 23;
        /// <summary>
        /// PickGround starts its ray this far above the car, so a road above the car is still
        /// found: with the road's top at y 2 and the car at 0, the ray starts at 5 and hits at 2.
        /// </summary>
        protected static readonly float PICK_HEIGHT = 5.0f;

        /// <summary>
        /// Seeds the target, real and shown pose from where the root stands, so an Apply before the
        /// first update keeps the car in place instead of sending it to the origin.
        /// </summary>
        public AIBase(Transform root, Rigidbody rigidbody)
        {
            mRoot = root;
            mRigidbody = rigidbody;
            mPositionToSet = root.position;
            RealCarPosition = root.position;
            mRotationToSet = root.rotation;
            mShowRotation = root.eulerAngles;
        }

        ///////////////////////////////////////////////
        // Called by the game
        ///////////////////////////////////////////////
        // Each frame
        public void Update(float deltaTime)
        {
            // RealDeltaTime keeps the unscaled frame time, while InternalUpdate gets it times
            // MAX_SPEED: a frame of 1/60 s with MAX_SPEED 2 gives InternalUpdate 1/30 s. MAX_SPEED
            // is static, so it scales every car at once.
            RealDeltaTime = deltaTime;
            // Input is read before the step, so a key read this frame already acts in this frame's
            // InternalUpdate.
            CheckInput();
            InternalUpdate(deltaTime * MAX_SPEED);
        }

        // Each physics step
        public void UpdateNormal(float deltaTime)
        {
            // Unlike Update, the physics step is not scaled by MAX_SPEED.
            InternalUpdateNormal(deltaTime);
        }

        public bool EnableControl
        {
            get { return mEnableControl; }
            set
            {
                mEnableControl = value;
                // Turning control on clears the run-in flag raised by SetAIOffset(AIOffset);
                // turning it off leaves the flag as it is. So the offset must be set while control
                // is off, and enabling control afterwards ends the run-in.
                if (value)
                {
                    mInitPos = false;
                }
            }
        }

        /// <summary>
        /// Stores the run-in and raises mInitPos. The overload taking a float is a separate virtual
        /// method and does not touch these fields.
        /// </summary>
        public void SetAIOffset(AIOffset offset)
        {
            mAIOffset = offset;
            mInitPos = true;
        }

        /// <summary>
        /// Empty here; a car that takes a sideways offset overrides it.
        /// </summary>
        public virtual void SetAIOffset(float offset)
        {
        }

        /// <summary>
        /// Sets the target, the real position and the transform together, bypassing the rigidbody,
        /// so the next Apply starts from pos and does not glide back to the old place.
        /// </summary>
        public virtual void ResetPosition(Vector3 pos)
        {
            mPositionToSet = pos;
            RealCarPosition = pos;
            mRoot.position = pos;
        }

        public abstract void SetCarParam(CarParam param);

        public virtual void SetController(object obj)
        {
        }

        public virtual void SlowDown(float lostPercent)
        {
        }

        public virtual void OnCollisionEnter(Collision collision)
        {
        }

        public virtual Color GetCurrentGroundColor(int layer)
        {
            // The base reports clear ground for any layer; only an override picks a real colour.
            return PickColorList.CLEAR_COLOR;
        }

        public void SpeedUp()
        {
            InternalSpeedUp();
        }

        public void SceneSpeedUp()
        {
            InternalSceneSpeedUp();
        }

        public void SmallJet()
        {
            InternalSmallJet();
        }

        public void CollisionSpeedUp()
        {
            InternalCollisionSpeedUp();
        }

        // A hit by another car, as the game measured it
        public void AddCollision(PhsCollisionInput input)
        {
            // The hit is queued for the car's own update to handle, but the listener is told at
            // once, when the hit is added, not when it is handled.
            mCollisionList.Add(input);
            if (null != mNotify)
            {
                mNotify.NotifyCollision();
            }
        }

        public void SetCarPhyNotify(ICarPhyNotify notify)
        {
            mNotify = notify;
        }

        public Vector3 Velocity { get { return mVelocity; } }
        public bool IsSpeedUp { get; set; }
        public bool IsSceneSpeedUp { get; set; }
        public bool IsSmallJet { get; set; }
        public bool IsCollisionSpeedUp { get; set; }

        ///////////////////////////////////////////////
        // For the cars
        ///////////////////////////////////////////////
        protected abstract void InternalUpdate(float deltaTime);

        protected abstract void InternalUpdateNormal(float deltaTime);

        protected virtual void CheckInput()
        {
        }

        protected virtual void InternalSpeedUp()
        {
            // Repeating a boost while it runs restarts its timer from zero; nothing stacks, as the
            // flag is only a bool.
            IsSpeedUp = true;
            ResetAccTime();
        }

        protected virtual void InternalSceneSpeedUp()
        {
            IsSceneSpeedUp = true;
            ResetSceneSpeedUpTime();
        }

        protected virtual void InternalSmallJet()
        {
            IsSmallJet = true;
            ResetSmallJetTime();
        }

        protected virtual void InternalCollisionSpeedUp()
        {
            IsCollisionSpeedUp = true;
            ResetCollisionSpeedupTime();
        }

        protected void ResetAccTime()
        {
            mAccTimePass = 0;
        }

        protected void ResetSmallJetTime()
        {
            mSmallJetTimePass = 0;
        }

        protected void ResetSceneSpeedUpTime()
        {
            mSceneSpeedUpTimePass = 0;
        }

        protected void ResetCollisionSpeedupTime()
        {
            mCollisionSpeedupTimePass = 0;
        }

        // Ray down onto the road from above the car's nose
        protected void PickGround()
        {
            RaycastHit rh;
            // mPickOffset is in the car's own frame: an offset of (0, 0, 2) on a car turned 90
            // degrees about y becomes (2, 0, 0) in the world.
            Vector3 origin = RealCarPosition + mRoot.TransformDirection(mPickOffset);
            origin.y += PICK_HEIGHT;
            // On a miss nothing changes: the height and the last ground tag stay as they were.
            if (Physics.Raycast(origin, Vector3.down, out rh, CarRaycastPick.CAR_RAY_MAX_DISTANCE, CarRaycastPick.PICK_LAYER))
            {
                mRh = rh;
                // Only the height comes from the hit; x and z stay where the car put them.
                RealCarPosition.y = rh.point.y;
                string tag = rh.transform.gameObject.tag;
                // mGroundTag starts null, so the first ground found is always told, and after that
                // only changes are: Road, Road, Sand tells Road and then Sand.
                if (tag != mGroundTag)
                {
                    mGroundTag = tag;
                    if (null != mNotify)
                    {
                        mNotify.NotifyCurrentGroundTag(tag);
                    }
                }
            }
        }

        // Moves the car through its rigidbody
        protected void Apply()
        {
            // Moves to RealCarPosition, which has the height from PickGround, and not to
            // mPositionToSet.
            mRigidbody.MovePosition(RealCarPosition);
            mRigidbody.MoveRotation(mRotationToSet);
        }

        protected bool PickLayer(Vector3 origin, Vector3 dir, int layerMask, out Transform hit)
        {
            RaycastHit rh;
            // hit is taken from the RaycastHit even on a miss, so it is meaningful only when this
            // returns true.
            bool picked = Physics.Raycast(origin, dir, out rh, CarRaycastPick.CAR_RAY_MAX_DISTANCE, layerMask);
            hit = rh.transform;
            return picked;
        }

        /// <summary>
        /// Each notify helper is a no-op without a listener, so a car runs unchanged whether or not
        /// one is set.
        /// </summary>
        protected void NotifyCarCollider(Collision onePoint)
        {
            if (null != mNotify)
            {
                mNotify.NotifyCarCollider(onePoint);
            }
        }

        protected void NotifyCarSpeedUpType(ESPEEDUP_TYPE type)
        {
            if (null != mNotify)
            {
                mNotify.NotifyCarSpeedUpType(type);
            }
        }

        protected void NotifyCarState(ECAR_STATE state)
        {
            if (null != mNotify)
            {
                mNotify.NotifyCarState(state);
            }
        }

        protected void NotifyWeatherChange(Color color)
        {
            if (null != mNotify)
            {
                mNotify.NotifyChangeWeather(color);
            }
        }

        // Class member
        protected Transform mRoot;
        protected Rigidbody mRigidbody;
        protected BoxCollider mBox;
        protected Vector3 mPickOffset;
        protected RaycastHit mRh;

        protected float TotalDeltaTime;
        protected float RealDeltaTime;
        protected float mEscapedTime;
        protected float mMulSpeed;
        protected float mSpeedUp;
        protected float mT;
        protected float MAX_SPEED_UP;
        protected float SPEED_UP_DELTA;

        protected int mCurrentSampleIndex;
        protected Vector3 mCurrentSamplePosition;
        protected Quaternion mCurrentSampleRotation;
        protected Vector3 mLastSamplePoint;
        protected Vector3 mSamplePointVector;

        protected Vector3 mPositionToSet;
        protected Quaternion mRotationToSet;
        protected Vector3 mDeltaTranslate;
        protected Vector3 RealCarPosition;
        protected Vector3 BoxOffset;
        protected Vector3 mOffset;
        protected Vector3 mShowRotation;
        protected Vector3 mVelocity;
        protected int mVel;

        protected AIOffset mAIOffset = new AIOffset();
        protected bool mInitPos;
        protected bool mIsLostControl;
        protected CarController mController;
        protected KeyState mLastKeyState;
        protected List<PhsCollisionInput> mCollisionList = new List<PhsCollisionInput>();
        protected List<Collision> mCollisionPointList = new List<Collision>();

        protected EDRIFT_STATE mDriftState = EDRIFT_STATE.None;
        protected EDRIFT_STATE mLastDriftState = EDRIFT_STATE.None;
        protected float DriftSide;
        protected float LastDriftSide;
        protected Color CURRENT_GROUND_COLOR;
        protected Color LastWeatherColor;

        // Boost timers (seconds)
        protected float mAccTimePass;
        /// <summary>
        /// Boost lengths in seconds, each paired with the *TimePass timer above it, which the
        /// matching Reset method sets to zero.
        /// </summary>
        protected float SpeedUpMaxTime = 3.0f;
        protected float mSmallJetTimePass;
        protected float SmallJetMaxTime = 1.0f;
        protected float mSceneSpeedUpTimePass;
        protected float SceneSpeedUpMaxTime = 2.0f;
        protected float mCollisionSpeedupTimePass;
        protected float DEFAULT_ACC_TIME = 3.0f;

        /// <summary>
        /// Private, so subclasses reach the listener only through the helpers above, which check it
        /// for null.
        /// </summary>
        ICarPhyNotify mNotify;
        bool mEnableControl;
        string mGroundTag;
    }
}
