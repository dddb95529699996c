using System;
using CarPhy;
using CarPhy.Example;
using UnityEngine;

namespace CarPhy.Tests
{
    /////////////////////////////////////////////////
    // CarTestBase
    //        The example's world, cars built as the game builds them,
    //        frames stepped as the game steps them
    /////////////////////////////////////////////////
    public abstract class CarTestBase : IDisposable
    {
        protected const float DELTA_TIME = 1f / 60;
        /// <summary>
        /// Lap length over lap time. For example, a radius of 50 and a 20 s lap give about 15.7 a
        /// second.
        /// </summary>
        protected static readonly float LAP_SPEED = 2 * (float)Math.PI * TrackScene.RADIUS / TrackScene.LAP_TIME;

        protected TrackScene mScene = new TrackScene();

        /// <summary>
        /// Resets the statics some tests change, so the next test starts from defaults.
        /// </summary>
        public void Dispose()
        {
            mScene.Destroy();
            Time.timeScale = 1f;
            CarController.mGravity = false;
        }

        protected CarCPPlayer CreatePlayer(NotifyLog log, out GameObject model)
        {
            model = mScene.CreatePlayerModel(TrackScene.LapPoint(0));
            CarCPPlayer player = new CarCPPlayer(model.transform, model.GetComponent<Rigidbody>());
            player.SetCarParam(TrackScene.CreateCarParam());
            player.SetCarPhyNotify(log);
            player.SetController(new CarController { IsAutoDrive = true });
            player.EnableControl = true;
            return player;
        }

        protected static void Step(float seconds, params AIBase[] cars)
        {
            // The frame count is rounded, so 2.9 s is 174 frames and 0.15 s is 9 frames.
            for (int frame = 0; frame < (int)Math.Round(seconds / DELTA_TIME); frame++)
            {
                // Each car gets its frame update and then its physics step, one car after another,
                // so all cars in one call advance together.
                foreach (AIBase car in cars)
                {
                    car.Update(DELTA_TIME);
                    car.UpdateNormal(DELTA_TIME);
                }
            }
        }

        // Speed along the track as a factor of the recorded speed
        protected static float SpeedFactor(AIBase car)
        {
            // Divides by DELTA_TIME, treating Velocity as one frame's move. A result of 1 is the
            // lap speed.
            return car.Velocity.magnitude / DELTA_TIME / LAP_SPEED;
        }

        // Distance from the lap's centre: above RADIUS is the left of the right-turning lap
        protected static float Radius(GameObject model)
        {
            Vector3 p = model.transform.position;
            // Height is ignored, so climbing does not change the radius.
            return new Vector3(p.x, 0, p.z).magnitude;
        }

        // Heading of the lap at the car's place (degrees), how far round the lap it is
        protected static float LapAngle(GameObject model)
        {
            Vector3 p = model.transform.position;
            // From -180 to 180. Callers compare angles with Mathf.DeltaAngle so a wrap past 180 is
            // not read as a jump.
            return (float)(Math.Atan2(p.z, -p.x) * 180 / Math.PI);
        }
    }
}
