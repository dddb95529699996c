/*
 * Tests the player car on TrackScene's lap, each test with a fresh player and NotifyLog, since
 * xUnit builds a new class instance for every test. The tests cover the eased move to a grid place
 * and the run-in, standing still under a slowed time scale, steering by keys or tilt, boost
 * lengths, wall and car hits, drift on blue ground, weather ground, ground tags and a sloped road.
 * Most compare the player with an untouched twin that is stepped alongside it.
 */
using System.Linq;
using CarPhy;
using CarPhy.Example;
using UnityEngine;
using Xunit;

namespace CarPhy.Tests
{
    public class CarCPPlayerTests : CarTestBase
    {
        NotifyLog mLog = new NotifyLog();
        GameObject mModel;
        CarCPPlayer mPlayer;

        public CarCPPlayerTests()
        {
            mPlayer = CreatePlayer(mLog, out mModel);
        }

        /// <summary>
        /// The parent of the Controller bone that TrackScene.CreatePlayerModel builds; the drift
        /// and slope tests read the body's turn and tilt from its local rotation.
        /// </summary>
        Transform DriftNode
        {
            get { return mModel.transform.Find("Scene Root/ROOT/carbone/MODE/carmode/carbody/car"); }
        }

        [Fact]
        public void PlayerEasesToItsGridPlaceThenRunsInAndDrivesPastTheLapsEnd()
        {
            AIOffset runIn = TrackScene.RunIn(3);
            mPlayer.EnableControl = false;
            // RunIn(3) puts the grid place at (-47, 0, -10), beside and behind sample 0 at (-50,
            // 0, 0); the player is dropped 5 further along x so it has to ease 5 units back.
            mPlayer.ResetPosition(runIn.mStartPos + new Vector3(5, 0, 0));
            mPlayer.SetAIOffset(runIn);
            Step(4, mPlayer);
            Assert.True((mModel.transform.position - runIn.mStartPos).magnitude < 0.2f);

            // Enabling control after SetAIOffset clears the run-in flag, as AIBase.EnableControl
            // shows.
            mPlayer.EnableControl = true;
            Step(0.5f, mPlayer);
            // The grid place lies at z -10, so a rising z means the car is heading toward the
            // start line at z 0.
            Assert.True(mModel.transform.position.z > runIn.mStartPos.z + 0.5f, "running in");
            float travelled = 0;
            float last = LapAngle(mModel);
            for (int second = 0; second < 20; second++)
            {
                Step(1, mPlayer);
                float step = Mathf.DeltaAngle(last, LapAngle(mModel));
                Assert.InRange(step, 0f, 40f);
                Assert.InRange(Radius(mModel), TrackScene.RADIUS - 4, TrackScene.RADIUS + 8);
                travelled += step;
                last = LapAngle(mModel);
            }
            // More than 400 degrees in 20 s is over one lap, so the car drives on past the last
            // sample.
            Assert.True(travelled > 400, "travelled " + travelled);
        }

        [Fact]
        public void PlayerStandsWhileTimeRunsSlow()
        {
            Step(2, mPlayer);
            Vector3 position = mModel.transform.position;
            Time.timeScale = 0.5f;
            Step(1, mPlayer);
            Assert.Equal(position, mModel.transform.position);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void KeysOrTiltSteerThePlayerAndAutoDriveBringsItBack(bool tilt)
        {
            // CarController.mGravity is static and picks tilt input; each controller below sets
            // both a key and Horizontal, so either input mode sees the same turn.
            CarController.mGravity = tilt;
            Step(3, mPlayer);
            // Body yaw minus the lap angle is the heading relative to the track, so turns can be
            // compared however far round the lap the car has gone.
            float heading = mModel.transform.eulerAngles.y - LapAngle(mModel);
            float radius = Radius(mModel);

            mPlayer.SetController(new CarController { IsLeftKeyDown = true, Horizontal = -1 });
            Step(1, mPlayer);
            Assert.True(Mathf.DeltaAngle(heading, mModel.transform.eulerAngles.y - LapAngle(mModel)) < -20, "heads left");
            Assert.True(Radius(mModel) > radius + 3, "moves left");

            mPlayer.SetController(new CarController { IsRightKeyDown = true, Horizontal = 1 });
            Step(2, mPlayer);
            Assert.True(Mathf.DeltaAngle(heading, mModel.transform.eulerAngles.y - LapAngle(mModel)) > 20, "heads right");
            Assert.True(Radius(mModel) < radius - 3, "moves right");

            mPlayer.SetController(new CarController { IsAutoDrive = true });
            Step(3, mPlayer);
            Assert.InRange(Mathf.DeltaAngle(heading, mModel.transform.eulerAngles.y - LapAngle(mModel)), -3f, 3f);
        }

        /// <summary>
        /// The durations match SpeedUpMaxTime 3, SceneSpeedUpMaxTime 2 and SmallJetMaxTime 1 in
        /// AIBase, plus 1 s for a collision boost; the lifts match MAX_SPEED_UP 0.5 and
        /// COLLISION_SPEED_UP_MAX 0.3 from TrackScene.CreateCarParam.
        /// </summary>
        [Theory]
        [InlineData(ESPEEDUP_TYPE.SpeedUp, 3f, 0.5f)]
        [InlineData(ESPEEDUP_TYPE.SceneSpeedUp, 2f, 0.5f)]
        [InlineData(ESPEEDUP_TYPE.SmallJet, 1f, 0.5f)]
        [InlineData(ESPEEDUP_TYPE.CollisionSpeedUp, 1f, 0.3f)]
        public void BoostsLiftTheSpeedUntilTheirTimeEnds(ESPEEDUP_TYPE type, float seconds, float maxLift)
        {
            Step(3, mPlayer);
            switch (type)
            {
                case ESPEEDUP_TYPE.SpeedUp: mPlayer.SpeedUp(); break;
                case ESPEEDUP_TYPE.SceneSpeedUp: mPlayer.SceneSpeedUp(); break;
                case ESPEEDUP_TYPE.SmallJet: mPlayer.SmallJet(); break;
                default: mPlayer.CollisionSpeedUp(); break;
            }
            Assert.Contains("SpeedUpType " + type, mLog.mTold);
            float top = 0;
            for (int frame = 0; frame < seconds * 60; frame++)
            {
                Step(DELTA_TIME, mPlayer);
                top = System.Math.Max(top, SpeedFactor(mPlayer));
            }
            // The peak must rise above 1.1 without passing 1 plus the cap, and 2 s later the speed
            // must be back near 1.
            Assert.InRange(top, 1.1f, 1 + maxLift);
            Step(2, mPlayer);
            Assert.InRange(SpeedFactor(mPlayer), 0.98f, 1.01f);
        }

        [Fact]
        public void WallHitSlowsThePlayerAndKnocksItAwayWhileOtherLayersAreIgnored()
        {
            GameObject roadHitModel, freeModel;
            NotifyLog roadHitLog = new NotifyLog();
            CarCPPlayer roadHit = CreatePlayer(roadHitLog, out roadHitModel);
            CarCPPlayer free = CreatePlayer(new NotifyLog(), out freeModel);
            // All three cars share one right-steering controller, so the hits are the only
            // difference between them.
            CarController right = new CarController { IsRightKeyDown = true };
            mPlayer.SetController(right);
            roadHit.SetController(right);
            free.SetController(right);
            Step(2, mPlayer, roadHit, free);

            // The wall sits on layer 21 and the road on layer 19; only the wall hit may slow the
            // car or be told, and the road-hit car must end exactly where the free one does.
            mPlayer.OnCollisionEnter(new Collision(mScene.mWall));
            roadHit.OnCollisionEnter(new Collision(mScene.mRoad));
            Step(0.5f, mPlayer, roadHit, free);
            Assert.Equal("CarCollider Wall", mLog.mTold.Last());
            Assert.DoesNotContain(roadHitLog.mTold, told => told.StartsWith("CarCollider"));
            Assert.True(SpeedFactor(mPlayer) < SpeedFactor(free) - 0.05f, "slowed");
            Assert.True(Radius(mModel) > Radius(freeModel) + 2, "knocked to the left, away from its right turn");
            Assert.Equal(freeModel.transform.position, roadHitModel.transform.position);
        }

        [Fact]
        public void CarHitFromBehindPushesOnAndFromAheadSlowsDown()
        {
            GameObject aheadModel, freeModel;
            NotifyLog aheadLog = new NotifyLog();
            CarCPPlayer hitAhead = CreatePlayer(aheadLog, out aheadModel);
            CarCPPlayer free = CreatePlayer(new NotifyLog(), out freeModel);
            Step(3, mPlayer, hitAhead, free);

            // Points 3 units behind and 3 units ahead in each car's own frame, with the other
            // car's speed at 1.5 for the push and 0.5 for the hold.
            mPlayer.AddCollision(new PhsCollisionInput { mOtherPos = mModel.transform.TransformPoint(new Vector3(0, 0, -3)), mTargetDeltaTime = DELTA_TIME, mSpeedUp = 1.5f });
            hitAhead.AddCollision(new PhsCollisionInput { mOtherPos = aheadModel.transform.TransformPoint(new Vector3(0, 0, 3)), mTargetDeltaTime = DELTA_TIME, mSpeedUp = 0.5f });
            // Skip(1) passes over the first entry, the ground tag told during the first 3 s; the
            // hit is told as soon as it is added, before any step.
            Assert.Equal(new[] { "Collision" }, mLog.mTold.Skip(1));
            Assert.Equal(new[] { "Collision" }, aheadLog.mTold.Skip(1));
            Step(0.5f, mPlayer, hitAhead, free);
            Assert.True(SpeedFactor(mPlayer) > 1.3f, "lifted to the other's speed");
            Assert.True(SpeedFactor(hitAhead) < SpeedFactor(free) - 0.05f, "slowed");
            Assert.True(Mathf.DeltaAngle(LapAngle(freeModel), LapAngle(mModel)) > 1, "pushed on");
            Assert.True(Mathf.DeltaAngle(LapAngle(freeModel), LapAngle(aheadModel)) < 0, "held back");
        }

        [Fact]
        public void DriftOnBlueGroundTurnsTheBodyUntilClearGround()
        {
            CarParam param = TrackScene.CreateCarParam();
            Step(5.5f, mPlayer);
            Assert.Equal(new[] { "GroundTag Road", "CarState Drift" }, mLog.mTold);
            // eulerAngles gives 0 to 360, so DeltaAngle from 0 turns a value such as 355 into -5
            // before the range check against DIRFT_ANGLE.
            Assert.InRange(Mathf.DeltaAngle(0, DriftNode.localRotation.eulerAngles.y), 0.85f * param.DIRFT_ANGLE, param.DIRFT_ANGLE);

            Step(3, mPlayer);
            Assert.Equal("CarState None", mLog.mTold.Last());
            Assert.InRange(Mathf.DeltaAngle(0, DriftNode.localRotation.eulerAngles.y), -2f, 2f);
        }

        [Fact]
        public void WeatherGroundIsToldOnceAChange()
        {
            Step(14, mPlayer);
            // The grey patch is told twice, on entering with its colour and on leaving with
            // Color.clear, never once per frame.
            Assert.Equal(new[] { "ChangeWeather " + TrackScene.WEATHER_COLOR, "ChangeWeather " + Color.clear },
                         mLog.mTold.Where(told => told.StartsWith("ChangeWeather")));
        }

        [Fact]
        public void PlayerRidesTheRoadAndTellsItsTagOnceAChange()
        {
            // A road 1 high centred at y 1.5 has its top at 2; the ground pick, starting 5 above
            // the car, lifts the car onto it.
            mScene.mRoad.transform.position = new Vector3(0, 1.5f, 0);
            Step(1, mPlayer);
            Assert.Equal(2f, mModel.transform.position.y, 3);
            mScene.mRoad.tag = "Sand";
            Step(1, mPlayer);
            Assert.Equal(new[] { "GroundTag Road", "GroundTag Sand" }, mLog.mTold);
        }

        [Fact]
        public void SlopeTiltsTheBodyNoseUp()
        {
            // The road is pitched 8 degrees; the body must tilt between 4.6 and 6 degrees, read as
            // a negative x angle through DeltaAngle.
            mScene.mRoad.transform.rotation = Quaternion.Euler(-8, 0, 0);
            Step(1, mPlayer);
            Assert.True(mModel.transform.position.y > 1, "climbs");
            Assert.InRange(Mathf.DeltaAngle(0, DriftNode.localRotation.eulerAngles.x), -6f, -4.6f);
        }
    }
}
