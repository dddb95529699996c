/*
 * Pins down game rules that need little of the world: when a drift starts, holds and ends; the
 * sign and direction helpers; how sample points are fetched and wrapped round the lap; how the
 * controller picks key or tilt steering; and that a car missing parts logs errors yet still
 * drives. xUnit builds and disposes a new instance for each test. Through CarTestBase, each test
 * therefore gets a fresh TrackScene, and disposal resets the time scale and the static gravity
 * flag that the controller test sets.
 */
using System.IO;
using CarPhy;
using CarPhy.Example;
using UnityEngine;
using Xunit;

namespace CarPhy.Tests
{
    public class RuleTests : CarTestBase
    {
        [Fact]
        public void DriftObjectDriftsOnlyOnBlueAtSpeedAndRevertsOnClearGround()
        {
            DriftObject drift = new DriftObject();
            EDRIFT_STATE state;
            // On blue ground a speed factor of 0.5 is too low to start a drift, while 0.9 starts
            // one.
            Assert.Equal(ECAR_STATE.None, drift.CalculateCarState(Color.blue, 0.5f, DELTA_TIME, out state));
            Assert.Equal(EDRIFT_STATE.None, state);
            Assert.Equal(ECAR_STATE.Drift, drift.CalculateCarState(Color.blue, 0.9f, DELTA_TIME, out state));
            Assert.Equal(EDRIFT_STATE.Drift, state);

            drift.CalculateCarState(Color.clear, 0.9f, DELTA_TIME, out state);
            drift.Update(DELTA_TIME);
            // After a clear frame and an Update, 0.8 on blue still yields Drift, and further on
            // 0.7 drops the drift state to None.
            Assert.Equal(ECAR_STATE.Drift, drift.CalculateCarState(Color.blue, 0.8f, DELTA_TIME, out state));
            Assert.Equal(EDRIFT_STATE.Drift, state);
            drift.CalculateCarState(Color.blue, 0.9f, DELTA_TIME, out state);
            Assert.Equal(EDRIFT_STATE.Drift, state);
            drift.CalculateCarState(Color.blue, 0.7f, DELTA_TIME, out state);
            Assert.Equal(EDRIFT_STATE.None, state);

            // Leaving blue for clear ground while drifting gives car state None and drift state
            // Revert. After one Update the next clear frame reports None, so Revert lasts only
            // until Update runs.
            drift.CalculateCarState(Color.blue, 0.9f, DELTA_TIME, out state);
            Assert.Equal(ECAR_STATE.None, drift.CalculateCarState(Color.clear, 0.9f, DELTA_TIME, out state));
            Assert.Equal(EDRIFT_STATE.Revert, state);
            drift.Update(DELTA_TIME);
            drift.CalculateCarState(Color.clear, 0.9f, DELTA_TIME, out state);
            Assert.Equal(EDRIFT_STATE.None, state);
        }

        [Fact]
        public void MathfExSignsSidesAndDirections()
        {
            // Sign maps 0 to 0, and SameSign counts 0 as matching a negative value.
            Assert.Equal(new[] { -1f, 0f, 1f }, new[] { MathfEx.Sign(-3), MathfEx.Sign(0), MathfEx.Sign(0.1f) });
            Assert.True(MathfEx.SameSign(0, -1) && MathfEx.SameSign(-2, -1) && MathfEx.SameSign(2, 1));
            Assert.False(MathfEx.SameSign(1, -1));
            // GetDirByDistance gives -1 when the first distance is larger, 1 when it is smaller
            // and 0 when they are equal.
            Assert.Equal(new[] { -1f, 1f, 0f }, new[] { MathfEx.GetDirByDistance(5, 2), MathfEx.GetDirByDistance(2, 5), MathfEx.GetDirByDistance(3, 3) });
            // Around the up axis, AngleDir is 1 for a target to the right of forward, -1 for one
            // to the left, and 0 for a parallel one of any length.
            Assert.Equal(1f, MathfEx.AngleDir(Vector3.forward, new Vector3(1, 0, 1), Vector3.up));
            Assert.Equal(-1f, MathfEx.AngleDir(Vector3.forward, new Vector3(-1, 0, 1), Vector3.up));
            Assert.Equal(0f, MathfEx.AngleDir(Vector3.forward, Vector3.forward * 2, Vector3.up));
        }

        [Fact]
        public void SampleListPointsStayInsideTheLapAndWrapPastItsEnd()
        {
            AISampleList samples = AISampleList.Instance();
            int count = samples.mList.Count;
            // Indices outside 0..count-1 give null rather than throwing.
            Assert.Null(samples.GetPoint(-1));
            Assert.Null(samples.GetPoint(count));
            Assert.Same(samples.mList[count - 1], samples.GetPoint(count - 1));
            Assert.Null(samples.GetNextPoint(-1, 6, 120));
            Assert.Null(samples.GetNextPoint(count, 6, 120));
            // GetNextPoint(start, 3, 60) is expected to give 3 points spaced 60 / 3 = 20 apart: 0,
            // 20, 40.
            Assert.Equal(new[] { samples.mList[0], samples.mList[20], samples.mList[40] }, samples.GetNextPoint(0, 3, 60));
            // From count-10, the next point is 20 further, at count+10, so it wraps to index 10
            // and then to 30.
            Assert.Equal(new[] { samples.mList[count - 10], samples.mList[10], samples.mList[30] }, samples.GetNextPoint(count - 10, 3, 60));
        }

        [Fact]
        public void ControllerRotatesByKeysOrByTilt()
        {
            // With the gravity flag off, the keys give -rotate and +rotate and Horizontal is
            // ignored.
            Assert.Equal(-CarController.rotate, new CarController { IsLeftKeyDown = true }.Rotate);
            Assert.Equal(CarController.rotate, new CarController { IsRightKeyDown = true }.Rotate);
            Assert.Equal(0f, new CarController { Horizontal = 0.5f }.Rotate);
            // With the static flag set, Horizontal wins over a held key. Dispose clears the flag
            // again afterwards.
            CarController.mGravity = true;
            Assert.Equal(0.5f, new CarController { IsLeftKeyDown = true, Horizontal = 0.5f }.Rotate);
        }

        [Fact]
        public void MissingColliderAndWheelTransformAreLoggedAndTheCarStillDrives()
        {
            // Missing parts are reported on Console.Error, so that stream is captured here and the
            // old writer is restored in finally.
            StringWriter errors = new StringWriter();
            TextWriter oldError = System.Console.Error;
            System.Console.SetError(errors);
            try
            {
                GameObject model = mScene.CreatePlayerModel(TrackScene.LapPoint(0));
                // Removing the Collider child before the player is built is what produces the
                // first logged message.
                Object.Destroy(model.transform.Find("Collider").gameObject);
                CarCPPlayer player = new CarCPPlayer(model.transform, model.GetComponent<Rigidbody>());
                player.SetCarParam(TrackScene.CreateCarParam());
                player.EnableControl = true;
                Step(2, player);
                // After 2 s, that is 120 frames, the car has moved more than 10 degrees round the
                // lap.
                Assert.True(LapAngle(model) > 10, "drives");

                CarWheelCollision wheels = new CarWheelCollision();
                // A null wheel root leaves every pick's transform null and produces the second
                // logged message.
                wheels.SetupCarWheel(null);
                Assert.All(wheels.mWheelPicks, pick => Assert.Null(pick.mTransform));
            }
            finally
            {
                System.Console.SetError(oldError);
            }
            // Carriage returns are stripped so the check holds with either newline style, and the
            // two messages come in the order of the steps above.
            Assert.Equal("Missing Collider\nMissing Transform in Car Wheel\n", errors.ToString().Replace("\r", ""));
        }
    }
}
