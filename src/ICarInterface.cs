/*
 * Declares a callback contract through which an implementer is told about collisions, drift state,
 * the ground tag, the kind of speed-up and a weather color. It also defines the two enums those
 * callbacks carry and a plain holder of collision data.
 */
using UnityEngine;

namespace CarPhy
{
    #region Interface
    // Carphy Interface
    public interface ICarPhyNotify
    {
        // notify collision
        void NotifyCollision();

        // notify car state
        void NotifyCarState( ECAR_STATE state );

        // notify ground tag ;
        void NotifyCurrentGroundTag( string tag );

        // notify car collider
        void NotifyCarCollider( Collision onePoint );

        // notify speed up type
        void NotifyCarSpeedUpType( ESPEEDUP_TYPE type );

        // notify change weather
        void NotifyChangeWeather( Color color );
    }
    #endregion

    #region Car State and phy type
    /////////////////////////////////////////////////
    // ECAR_STATE
    /////////////////////////////////////////////////
    public enum ECAR_STATE
    {
        /// <summary>
        /// Values start at 1000 rather than 0, so an unset field of this type, whose default is 0,
        /// matches no named member.
        /// </summary>
        None  = 1000,
        Drift = 1001
    } ;

    /////////////////////////////////////////////////
    // ESPEEDUP_TYPE
    /////////////////////////////////////////////////
    public enum ESPEEDUP_TYPE
    {
        /// <summary>
        /// Numbered from 1000 upward in declaration order, like ECAR_STATE.
        /// </summary>
        SpeedUp      =  1000,
        SceneSpeedUp =  1001,
        SmallJet     =  1002,
        CollisionSpeedUp = 1003
    };

    #endregion

    #region Collision Input
    //================================================
    public class PhsCollisionInput
    {
        /// <summary>
        /// Public fields with no constructor, so every field the sender does not set keeps its
        /// default value.
        /// </summary>
        public Vector3 mCollisionPos;
        public Vector3 mCollisionNormal;
        public Vector3 mOtherPos;
        /// <summary>
        /// Left unset, this is the all-zero quaternion rather than Quaternion.identity, so it must
        /// be assigned before being used as a rotation.
        /// </summary>
        public Quaternion mOtherRot;
        public float mTargetDeltaTime;
        public Vector3 mOtherSize;
        public float mSpeedUp;
        public int mOtherPlayerID;
        public bool mFreeze;
    }

    #endregion
}
