/*
 * Casts rays from four wheel marker transforms to find the ground under each wheel, and turns the
 * ground normals into pitch and roll angles for the car. CarWheelCollision owns one CarRaycastPick
 * per entry of WHEEL_LIST, and the two arrays share index order. The per-frame order is
 * SetupCarWheel once, then BeginPick, then reads through GetTargetRotation or GetWheelPick, then
 * EndPick. EndPick stores each current hit as that wheel's fallback for the next frame.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace CarPhy
{
            /////////////////////////////////////////
            //EWHEEL_POS Enum
            //FRONT
            //REAR
            //LEFT
            //RIGHT
            ////////////////////////////////////////
            public enum EWHEEL_POS
            {
                /// <summary>
                /// The numeric values equal the positions in WHEEL_LIST, but lookups go through
                /// GetIndex's search rather than a cast, so the array order is what decides the
                /// index.
                /// </summary>
                FRONT = 0,
                REAR = 1,
                LEFT = 2,
                RIGHT = 3
            }


            /////////////////////////////////////////////////
            // CarRaycastPick
            // Raycast pick 
            /////////////////////////////////////////////////
            public class CarRaycastPick
            {
                      /// <summary>
                      /// mTransform stays null here, and Pick dereferences it, so SetupCarWheel
                      /// must replace these picks before BeginPick runs.
                      /// </summary>
                      public CarRaycastPick()
                      {
                          mTransform = null;                
                      }

                      public CarRaycastPick(Transform trans)
                      {
                          mTransform = trans;              
                      }

                      // Pick Layer Option
                      // MASK 
                      static public readonly int PICK_LAYER = 0x00080000 ;
                      /// <summary>
                      /// The ray starts 5 units above the wheel and reaches 10 units, so it covers
                      /// about 5 units above to 5 units below the wheel when the wheel's down
                      /// matches world down.
                      /// </summary>
                      static public readonly float CAR_RAY_MAX_DISTANCE = 10.0F ;

                      // Pick Function
                      public void Pick()
                      {
                                    // Down is taken in the wheel's local frame, so the ray tilts
                                    // with the car, while the 5-unit lift below is always along
                                    // world y.
                                    Vector3 pickDir = mTransform.TransformDirection(Vector3.down);
                                    Vector3 startPos = mTransform.position;
                                    startPos.y += 5.0F;
                                    // PICK_LAYER is the layerMask argument, so only colliders on
                                    // its layers are hit; the out argument overwrites
                                    // mCurRaycastPick even when nothing is hit.
                                    if (!Physics.Raycast(startPos, pickDir, out mCurRaycastPick, CAR_RAY_MAX_DISTANCE, PICK_LAYER))
                                    {
                                                  // Find Up
                                                     Vector3 upDir = mTransform.TransformDirection(Vector3.up);
                                                  // The second cast goes upward from the same raised
                                                  // start, for ground lying more than 5 units above
                                                  // the wheel.
                                                  if (!Physics.Raycast(startPos, upDir, out mCurRaycastPick, CAR_RAY_MAX_DISTANCE, PICK_LAYER))
                                                  {
                                                                            // Both casts missed, so the hit saved by the last
                                                                            // EndPick is reused; before any EndPick this is a
                                                                            // default RaycastHit.
                                                                            mCurRaycastPick = mLastRaycastPick;
                                                  }else
                                                  {
                                                                                                                                             Debug.Log("RePick" + mTransform.name);                        
                                                  }

                                    }
                      }

                      // End pick
                      public void EndPick()
                      {
                                    // Call this only after the frame's reads, because it replaces
                                    // the fallback that the next Pick depends on.
                                    mLastRaycastPick = mCurRaycastPick;
                      }

                      public Transform  mTransform ;
                      public RaycastHit mCurRaycastPick;
                      public RaycastHit mLastRaycastPick;
            }


            /////////////////////////////////////////////////
            // CarWheelCollision
            /////////////////////////////////////////////////
            public class CarWheelCollision
            {
                      /// <summary>
                      /// The array is sized from WHEEL_LIST, and SetupCarWheel indexes
                      /// WHEEL_POS_NAME_LIST with the same indices, so all three must have the same
                      /// length.
                      /// </summary>
                      public CarWheelCollision()
                      {
                                    // Init all Wheel Pick
                                    mWheelPicks = new CarRaycastPick[WHEEL_LIST.Length];   
                                    for (int i = 0; i < WHEEL_LIST.Length; i++)
                                    {
                                                  mWheelPicks[i] = new CarRaycastPick();                
                                    }
                      }


                      // ////////////////////////////////////////
                      // Wheel Position List 
                      // ////////////////////////////////////////
                      static public EWHEEL_POS[] WHEEL_LIST = {  EWHEEL_POS.FRONT, 
                                                     EWHEEL_POS.REAR, 
                                                     EWHEEL_POS.LEFT, 
                                                     EWHEEL_POS.RIGHT    };

                      /// <summary>
                      /// The order must match WHEEL_LIST: F for front, B for rear, L for left and R
                      /// for right, because SetupCarWheel pairs them by index.
                      /// </summary>
                      static public string[] WHEEL_POS_NAME_LIST = { "F","B","L","R" };

                      // Setup Wheel Pick
                      public void SetupCarWheel(Transform trans)
                      {
                                    // With a null root the error is logged and the existing picks,
                                    // which may still have null transforms, are left as they were.
                                    if (null == trans)
                                    {
                                                  Debug.LogError("Missing Transform in Car Wheel");
                                                  return;
                                    }
                                    for (int i = 0; i < mWheelPicks.Length; i++)
                                    {
                                                  // Transform.Find returns null when "Controller/F"
                                                  // and the other paths are missing, and that pick
                                                  // will then fail in Pick.
                                                  Transform picktrans = trans.Find("Controller/" + WHEEL_POS_NAME_LIST[i]);
                                                  mWheelPicks[i] = new CarRaycastPick(picktrans);             
                                    }
                      }

                      // Calculate Target Rotation
                      public Vector3 GetTargetRotation( Vector3 forward, Vector3 right )
                      {
                                    // Pitch goes into x and roll into z, with y left at 0.
                                    // Vector3.Angle is unsigned, between 0 and 180, so the result
                                    // does not say which way the car tilts.
                                    return new Vector3( avePitchAngle( forward ), 0.0F, aveRollAngle( right ) ); 
                      }

                      // Pick Begin
                      public bool BeginPick() 
                      {
                                    // Each pick casts for the current frame; it needs
                                    // SetupCarWheel to have bound real transforms first.
                                    for (int i = 0; i < WHEEL_LIST.Length; i++)
                                    {
                                                  mWheelPicks[i].Pick();              
                                    }
                                    return true ;
                      }

                      // Pick End
                      public bool EndPick() 
                      {
                                    for (int i = 0; i < WHEEL_LIST.Length; i++)
                                    {
                                                  mWheelPicks[i].EndPick();              
                                    }
                                    return true ;       
                      }

                      // Get Wheel Pick 
                      public CarRaycastPick GetWheelPick(EWHEEL_POS pos)
                      {
                                    int index = GetIndex(pos);
                                    return GetWheelPickByIndex(index);
                      }

                      // Get Wheel Pick By Index
                      public CarRaycastPick GetWheelPickByIndex(int index)
                      {
                                    // An out-of-range index gives null rather than an exception;
                                    // GetIndex's -1 for an unlisted value ends up here.
                                    if (index < 0 || index >= WHEEL_LIST.Length)  { return null; }
                                    return mWheelPicks[index];
                      }

                      // Get Wheel pos Arrary index
                      private int GetIndex(EWHEEL_POS pos)
                      {
                                    // This is a linear search over four entries, returning the
                                    // array position of pos, or -1 if pos is not listed.
                                    for (int i = 0; i < WHEEL_LIST.Length; i++)
                                    {
                                                  if (WHEEL_LIST[i] == pos) { return i; }                       
                                    }
                                    return -1; 
                      }



                      // Average FB Angle
                      private float avePitchAngle(Vector3 forward)
                      {
                                    float ret = 0.0F;
                                    {      
                                                  // Front
                                                  CarRaycastPick frontPick =  GetWheelPick( EWHEEL_POS.FRONT  );
                                                  Vector3 normal = frontPick.mCurRaycastPick.normal;
                                                  // across is perpendicular to both the normal and
                                                  // forward, so across2 is forward projected into the
                                                  // ground plane. For a normal of (0,0.866,-0.5) and a
                                                  // forward of (0,0,1), across2 is (0,0.433,0.75),
                                                  // giving an angle of 30°. Flat ground gives 0°.
                                                  Vector3 across = Vector3.Cross( normal , forward   );
                                                  Vector3 across2 = Vector3.Cross( across , normal   );
                                                  float angle1 = Vector3.Angle( across2 , forward  );

                                                  // Rear
                                                  CarRaycastPick backPick =  GetWheelPick( EWHEEL_POS.REAR  );
                                                  normal = backPick.mCurRaycastPick.normal;
                                                  across = Vector3.Cross( normal , forward   );
                                                  across2 = Vector3.Cross( across , normal   );
                                                  float angle2 = Vector3.Angle( across2 , forward  );

                                                  // The returned pitch comes only from the front
                                                  // pick's angle.
                                                  ret = angle1;
                                    }
                                    return ret;
                      }


                      // Average LR Roll
                      private float aveRollAngle(Vector3 right)
                      {
                                    float ret = 0.0F;
                                    {
                                                  // Left
                                                  CarRaycastPick leftPick =  GetWheelPick( EWHEEL_POS.LEFT  );
                                                  Vector3 normal = leftPick.mCurRaycastPick.normal;
                                                  // This is the same projection as for pitch, with the
                                                  // cross order reversed, so across2 is right
                                                  // projected into the ground plane. For flat ground
                                                  // with a right of (1,0,0), across2 is (1,0,0) and
                                                  // the angle is 0°.
                                                  Vector3 across = Vector3.Cross( right , normal   );
                                                  Vector3 across2 = Vector3.Cross( normal , across   );
                                                  float angle1 = Vector3.Angle( across2 , right );
                                                  
                                                  // Right
                                                  CarRaycastPick rightPick =  GetWheelPick( EWHEEL_POS.RIGHT  );
                                                  normal = rightPick.mCurRaycastPick.normal;
                                                  across = Vector3.Cross( right , normal   );
                                                  across2 = Vector3.Cross( normal , across   );
                                                  float angle2 = Vector3.Angle( across2 , right );

                                                  // Calculate
                                                  ret = angle1;
                                    }

                                    // The returned roll is the left pick's angle.
                                    return ret;
                      }



                      // Raycast Pick Array
                     public CarRaycastPick[] mWheelPicks;
            }


}
