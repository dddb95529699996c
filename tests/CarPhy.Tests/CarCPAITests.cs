/*
 * Tests CarCPAI on TrackScene's lap: following the samples, a sideways offset, and a speed-up
 * against a slow-down, with players as the slowed reference. The assembly attribute runs tests one
 * at a time, so none of them overlaps another while all share the AISampleList singleton and the
 * static AIBase.MAX_SPEED.
 */
using CarPhy;
using CarPhy.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarPhy.Tests
{
    public class CarCPAITests : CarTestBase
    {
        CarCPAI CreateAI(out GameObject model)
        {
            // LapPoint(0) is (-50, 0, 0), so the AI starts one unit above the start of the lap,
            // and the first test expects the ground pick to bring it down to y 0.
            model = mScene.CreateCarModel("AI", TrackScene.LapPoint(0) + Vector3.up);
            CarCPAI ai = new CarCPAI(model.transform, model.GetComponent<Rigidbody>());
            ai.SetCarParam(TrackScene.CreateCarParam());
            ai.EnableControl = true;
            return ai;
        }

        [Fact]
        public void AICarFollowsTheSamplesRoundTheLapWeavingNearTheCentreLine()
        {
            GameObject model;
            CarCPAI ai = CreateAI(out model);
            float travelled = 0;
            float last = LapAngle(model);
            // 1800 frames. Each step must move forward 0 to 2 degrees round the lap and stay
            // within 8 of the radius.
            for (int frame = 1; frame <= 60 * 30; frame++)
            {
                Step(DELTA_TIME, ai);
                // DeltaAngle is the signed shortest difference, so crossing 360 counts as a small
                // forward step and not as a jump of almost a full turn.
                float step = Mathf.DeltaAngle(last, LapAngle(model));
                Assert.InRange(step, 0f, 2f);
                travelled += step;
                last = LapAngle(model);
                Assert.InRange(Radius(model), TrackScene.RADIUS - 8, TrackScene.RADIUS + 8);
                Assert.Equal(0f, model.transform.position.y, 3);
            }
            Assert.True(travelled > 360f, "travelled " + travelled);
        }

        [Fact]
        public void AIOffsetSendsTheAIToThatSide()
        {
            GameObject rightModel, leftModel;
            CarCPAI right = CreateAI(out rightModel);
            CarCPAI left = CreateAI(out leftModel);
            // The lap turns right, so a right offset takes the car inside the circle and a left
            // one outside, each by more than 0.8.
            right.SetAIOffset(5f);
            left.SetAIOffset(-5f);
            Step(3, right, left);
            Assert.True(Radius(rightModel) < TrackScene.RADIUS - 0.8f, "right of the line, inside the right turn");
            Assert.True(Radius(leftModel) > TrackScene.RADIUS + 0.8f, "left of the line");
        }

        [Fact]
        public void AISpeedUpLastsItsTimeAndSlowDownCutsAISpeedAndThePlayers()
        {
            GameObject boostedModel, slowedModel, freeModel, playerModel, freePlayerModel;
            CarCPAI boosted = CreateAI(out boostedModel);
            CarCPAI slowed = CreateAI(out slowedModel);
            CarCPAI free = CreateAI(out freeModel);
            CarCPPlayer player = CreatePlayer(new NotifyLog(), out playerModel);
            CarCPPlayer freePlayer = CreatePlayer(new NotifyLog(), out freePlayerModel);
            Step(3, boosted, slowed, free, player, freePlayer);

            boosted.SpeedUp();
            slowed.SlowDown(0.3f);
            player.SlowDown(0.3f);
            // 2.9 s plus the 0.2 s below makes 3.1 s, straddling the 3 s SpeedUpMaxTime in AIBase:
            // the boost still runs here and has ended after the next step.
            Step(2.9f, boosted, slowed, free, player, freePlayer);
            Assert.True(boosted.IsSpeedUp);
            Assert.True(Mathf.DeltaAngle(LapAngle(freeModel), LapAngle(boostedModel)) > 1, "boosted ahead");
            Assert.True(Mathf.DeltaAngle(LapAngle(freeModel), LapAngle(slowedModel)) < -1, "slowed behind");
            Assert.True(Mathf.DeltaAngle(LapAngle(freePlayerModel), LapAngle(playerModel)) < -1, "slowed player behind");
            Step(0.2f, boosted);
            Assert.False(boosted.IsSpeedUp);
        }
    }
}
