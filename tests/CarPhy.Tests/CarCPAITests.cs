using System;
using CarPhy;
using CarPhy.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarPhy.Tests
{
    public class CarCPAITests : IDisposable
    {
        TrackScene mScene = new TrackScene();

        public void Dispose()
        {
            mScene.Destroy();
        }

        [Fact]
        public void AICarFollowsTheSamplesRoundTheLap()
        {
            GameObject model = mScene.CreateCarModel("AI", TrackScene.LapPoint(0) + Vector3.up);
            CarCPAI ai = new CarCPAI(model.transform, model.GetComponent<Rigidbody>());
            ai.SetCarParam(TrackScene.CreateCarParam());
            ai.EnableControl = true;

            float travelled = 0;
            float lastAngle = 0;
            for (int frame = 1; frame <= 60 * 24; frame++)
            {
                ai.Update(1f / 60);
                ai.UpdateNormal(1f / 60);
                Vector3 p = model.transform.position;
                float angle = (float)(Math.Atan2(p.z, -p.x) * 180 / Math.PI);
                float step = Mathf.DeltaAngle(lastAngle, angle);
                Assert.InRange(step, 0f, 2f);
                travelled += step;
                lastAngle = angle;
                Assert.InRange(new Vector3(p.x, 0, p.z).magnitude, TrackScene.RADIUS - 8, TrackScene.RADIUS + 8);
                Assert.Equal(0f, p.y, 3);
            }
            Assert.True(travelled > 360f, "travelled " + travelled);
        }
    }
}
