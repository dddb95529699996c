using System;
using CarPhy;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarPhy.Tests
{
    public class CarCPAITests : IDisposable
    {
        const float RADIUS = 50f;
        const float LAP_TIME = 16f;

        GameObject mRoad;
        GameObject mCar;

        public CarCPAITests()
        {
            mRoad = new GameObject("Road");
            mRoad.layer = 19;
            mRoad.transform.position = new Vector3(0, -0.5f, 0);
            mRoad.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);

            AISampleList.Instance().mList.Clear();
            int count = (int)(LAP_TIME * 60);
            for (int i = 0; i <= count; i++)
            {
                float heading = 360f * i / count;
                float rad = heading * Mathf.Deg2Rad;
                AISampleList.Instance().mList.Add(new AISampleInfo
                {
                    mTime = LAP_TIME * i / count,
                    mPosition = new Vector3(-RADIUS * Mathf.Cos(rad), 0, RADIUS * Mathf.Sin(rad)),
                    mRotation = Quaternion.Euler(0, heading, 0),
                });
            }

            mCar = new GameObject("AI");
            mCar.transform.position = AISampleList.Instance().mList[0].mPosition + Vector3.up;
            GameObject body = new GameObject("Body");
            body.transform.parent = mCar.transform;
            body.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(mRoad);
            UnityEngine.Object.Destroy(mCar);
        }

        [Fact]
        public void AICarFollowsTheSamplesRoundTheLap()
        {
            CarCPAI ai = new CarCPAI(mCar.transform, mCar.AddComponent<Rigidbody>());
            ai.SetCarParam(new CarParam { MAX_SPEED = 1, SPEED_UP_DELTA = 0.5f, MAX_SPEED_UP = 0.5f });
            ai.EnableControl = true;

            float travelled = 0;
            float lastAngle = 0;
            for (int frame = 1; frame <= 60 * 24; frame++)
            {
                ai.Update(1f / 60);
                ai.UpdateNormal(1f / 60);
                Vector3 p = mCar.transform.position;
                float angle = (float)(Math.Atan2(p.z, -p.x) * 180 / Math.PI);
                float step = Mathf.DeltaAngle(lastAngle, angle);
                Assert.InRange(step, 0f, 2f);
                travelled += step;
                lastAngle = angle;
                Assert.InRange(new Vector3(p.x, 0, p.z).magnitude, RADIUS - 8, RADIUS + 8);
                Assert.Equal(0f, p.y, 3);
            }
            Assert.True(travelled > 360f, "travelled " + travelled);
        }
    }
}
