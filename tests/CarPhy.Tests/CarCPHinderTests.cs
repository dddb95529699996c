/*
 * Tests a hinder car's cycle: it stands at a chosen sample with an offset, runs along the lap when
 * started, freezes when stopped, and on reset waits, jumps back to its start and runs again.
 */
using CarPhy;
using CarPhy.Example;
using UnityEngine;
using Xunit;

namespace CarPhy.Tests
{
    public class CarCPHinderTests : CarTestBase
    {
        [Fact]
        public void HinderStandsAtItsStartRunsStopsAndResets()
        {
            GameObject model = mScene.CreateCarModel("Hinder", Vector3.zero);
            CarCPHinder hinder = new CarCPHinder(model.transform, model.GetComponent<Rigidbody>());
            hinder.SetCarParam(TrackScene.CreateCarParam());
            hinder.EnableControl = true;
            // Sample 300 of the 961 samples lies at heading 360 × 300 / 960 = 112.5 degrees, and
            // the offset is expected to leave the car 4 units from it, at radius 54.
            hinder.SetStartIndex(300, new Vector3(0, 0, 4));
            Step(0.5f, hinder);
            Vector3 start = model.transform.position;
            float startAngle = LapAngle(model);
            AISampleInfo sample = AISampleList.Instance().mList[300];
            Assert.Equal(4f, (start - sample.mPosition).magnitude, 3);
            Assert.Equal(TrackScene.RADIUS + 4, Radius(model), 3);

            hinder.Run();
            Step(2, hinder);
            Vector3 running = model.transform.position;
            Assert.True(Mathf.DeltaAngle(startAngle, LapAngle(model)) > 5, "runs on along the lap");

            hinder.Stop();
            Step(1, hinder);
            Assert.Equal(running, model.transform.position);

            hinder.Reset();
            // Still frozen 0.9 s after the reset, but back at its start by 1.05 s, so the wait
            // ends between those two times.
            Step(0.9f, hinder);
            Assert.Equal(running, model.transform.position);
            Step(0.15f, hinder);
            Assert.True((model.transform.position - start).magnitude < 0.2f, "back at its start");
            Step(1, hinder);
            Assert.True((model.transform.position - start).magnitude > 2, "runs again");
        }
    }
}
