/*
 * Groups named float settings as public mutable members; each new instance starts from the
 * defaults written here, and members without one stay zero until assigned.
 */
namespace CarPhy
{
	public class CarParam
	{
        public float LEFT_RIGHT_SHOW_MAX_ANGLE = 60f;
        public float MOVE_RADIUS = 10.0f;
        public float DEFAULT_DRAW_BOARD = 0.2f;
        public float DRAWBOARDINCREASE = 1f;

        public float BIG_CYCLE_RADIUS = 18f;

        /// <summary>
        /// Has no initializer, so it reads as zero on a new instance.
        /// </summary>
        public float MIN_DEGREE;
        /// <summary>
        /// The default 0.3 sits below the 1 of MAX_ROTATE_SPEED_MUL on the next line.
        /// </summary>
        public float MIN_ROTATE_SPEED_MUL = 0.3f;
        public float MAX_ROTATE_SPEED_MUL = 1f;

        public float CTRL_TIME_MUL = 3.5f;

        public float COLLISION_SPEED_UP_TIME = 1f;

        public float KEY_DOWN_ROTATE = 20f;
        public float KEY_DOWN_DRIFT_ROTATE = 5f;
        public float ROTATE_DELTA = 3f;
        public float ROTATE_DRIFT_DELTA = 3f;

        public float ROTATE_MIN_SPEED = 0.4f;

        public float ROTATE_MAX_SPEED = 1f;

        public float COLLISION_DOWN = 0.7f;
        public float COLLISION_CAR_DOWN = 0.6f;
        public float COLLISION_MIN_POWER = 0.8f;
        public float COLLISION_MAX_POWER = 1f;
        public float COLLISION_LINE_CUT_OFF = 0.95f;

        public float COLLISION_BASE_POWER = 8f;
        public float COLLISION_SIDE_CLOSE = 0.4f;

        public float DIRFT_ANGLE = 28;

        public float ROTATE_EXPECT_TIME = 3;
        public float ROTATE_NORMAL_EXPECT_TIME = 3;

		/// <summary>
		/// These auto-properties have no initializer and start at zero, unlike most fields above.
		/// </summary>
		public float MAX_SPEED { get; set; }

        public float SPEED_UP_DELTA { get; set; }

        public float MAX_SPEED_UP { get; set; }

        public float LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA { get; set; }

        /// <summary>
        /// Like MIN_DEGREE, these four fields start at zero until assigned.
        /// </summary>
        public float COLLISION_SPEED_UP_MAX;
        public float COLLISION_SPEED_UP_POWER;

        public float DRIFT_SPEED_UP_MAX;
        public float DRIFT_SPEED_UP_POWER;
	}
}
