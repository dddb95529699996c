using System.Collections.Generic;
using CarPhy;
using UnityEngine;

namespace CarPhy.Example
{
    /////////////////////////////////////////////////
    // TrackScene
    //        The world of the example and the tests, built on the Unity
    //        stand-in: blank placeholders, no art. A road, a patch of blue
    //        (drift) ground, a patch of weather ground, a wall, one closed
    //        lap of samples and the cars' models.
    /////////////////////////////////////////////////
    public class TrackScene
    {
        // The lap: a circle turning right, centred at the origin
        public const float RADIUS = 50f;
        public const float LAP_TIME = 16f;
        public const int SAMPLES_PER_SECOND = 60;

        // Layers of the game
        public const int ROAD_LAYER = 19;
        public const int WALL_LAYER = 21;
        public const int COLOR_LAYER = 22;
        public const int WEATHER_LAYER = 23;

        // Headings of the lap where the patches and the wall stand
        public const float DRIFT_HEADING = 100f;
        public const float WEATHER_HEADING = 220f;
        public const float WALL_HEADING = 300f;

        public static readonly Color WEATHER_COLOR = new Color(0.6f, 0.6f, 0.6f, 1f);

        public GameObject mRoad;
        public GameObject mDriftPatch;
        public GameObject mWeatherPatch;
        public GameObject mWall;

        public TrackScene()
        {
            mRoad = CreateBox("Road", ROAD_LAYER, new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
            mRoad.tag = "Road";
            mDriftPatch = CreatePatch("DriftPatch", COLOR_LAYER, DRIFT_HEADING, PickColorList.DRIFT_COLOR);
            mWeatherPatch = CreatePatch("WeatherPatch", WEATHER_LAYER, WEATHER_HEADING, WEATHER_COLOR);
            mWall = CreateBox("Wall", WALL_LAYER, LapPoint(WALL_HEADING) * 1.3f + new Vector3(0, 1, 0), new Vector3(4, 2, 4));

            List<AISampleInfo> lap = AISampleList.Instance().mList;
            lap.Clear();
            int count = (int)(LAP_TIME * SAMPLES_PER_SECOND);
            for (int i = 0; i <= count; i++)
            {
                float heading = 360f * i / count;
                lap.Add(new AISampleInfo { mTime = LAP_TIME * i / count, mPosition = LapPoint(heading), mRotation = Quaternion.Euler(0, heading, 0) });
            }
        }

        // Point of the lap where the car heads that way (degrees)
        public static Vector3 LapPoint(float heading)
        {
            float rad = heading * Mathf.Deg2Rad;
            return new Vector3(-RADIUS * Mathf.Cos(rad), 0, RADIUS * Mathf.Sin(rad));
        }

        // Grid place: behind the start line, moved sideways
        public static AIOffset RunIn(float side)
        {
            AISampleInfo start = AISampleList.Instance().mList[0];
            return new AIOffset
            {
                mTimeOffset = 1f,
                mStartPos = start.mPosition + new Vector3(side, 0, -10),
                mStartRotation = Quaternion.identity,
                mToPos = start.mPosition,
                mToRotation = start.mRotation,
            };
        }

        public static CarParam CreateCarParam()
        {
            return new CarParam
            {
                MAX_SPEED = 1f,
                SPEED_UP_DELTA = 0.5f,
                MAX_SPEED_UP = 0.5f,
                LEFT_RIGHT_SHOW_MAX_ANGLE_DELTA = 2f,
                COLLISION_SPEED_UP_MAX = 0.3f,
                COLLISION_SPEED_UP_POWER = 1f,
            };
        }

        // Player's model: root with a rigidbody, the bone path that CarCPPlayer
        // looks up, four wheel picks and a box collider
        public GameObject CreatePlayerModel(Vector3 position)
        {
            GameObject root = CreateCarModel("Player", position);
            Transform car = CreatePath(root.transform, "Scene Root/ROOT/carbone/MODE/carmode/carbody/car/Controller");
            CreatePath(car, "F").localPosition = new Vector3(0, 0, 1.5f);
            CreatePath(car, "B").localPosition = new Vector3(0, 0, -1.5f);
            CreatePath(car, "L").localPosition = new Vector3(-1, 0, 0);
            CreatePath(car, "R").localPosition = new Vector3(1, 0, 0);
            return root;
        }

        // Model of an AI or hinder car: root with a rigidbody and a child box collider
        public GameObject CreateCarModel(string name, Vector3 position)
        {
            GameObject root = new GameObject(name);
            root.transform.position = position;
            root.AddComponent<Rigidbody>();
            BoxCollider box = CreatePath(root.transform, "Collider").gameObject.AddComponent<BoxCollider>();
            box.center = new Vector3(0, 0.5f, 0);
            box.size = new Vector3(2, 1, 4);
            mObjects.Add(root);
            return root;
        }

        // Takes the whole world out
        public void Destroy()
        {
            mObjects.AddRange(new[] { mRoad, mDriftPatch, mWeatherPatch, mWall });
            foreach (GameObject go in mObjects)
            {
                Object.Destroy(go);
            }
            mObjects.Clear();
        }

        static Transform CreatePath(Transform parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                GameObject child = new GameObject(name);
                child.transform.parent = parent;
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                parent = child.transform;
            }
            return parent;
        }

        static GameObject CreateBox(string name, int layer, Vector3 position, Vector3 size)
        {
            GameObject go = new GameObject(name);
            go.layer = layer;
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        // A coloured patch under the road around a point of the lap
        static GameObject CreatePatch(string name, int layer, float heading, Color color)
        {
            GameObject go = CreateBox(name, layer, LapPoint(heading) + new Vector3(0, -2, 0), new Vector3(40, 1, 40));
            go.AddComponent<MeshRenderer>().material.color = color;
            return go;
        }

        List<GameObject> mObjects = new List<GameObject>();
    }

    /////////////////////////////////////////////////
    // NotifyLog
    //        A listener that writes down what a car tells
    /////////////////////////////////////////////////
    public class NotifyLog : ICarPhyNotify
    {
        public List<string> mTold = new List<string>();

        public void NotifyCollision() { mTold.Add("Collision"); }
        public void NotifyCarState(ECAR_STATE state) { mTold.Add("CarState " + state); }
        public void NotifyCurrentGroundTag(string tag) { mTold.Add("GroundTag " + tag); }
        public void NotifyCarCollider(Collision onePoint) { mTold.Add("CarCollider " + onePoint.gameObject.name); }
        public void NotifyCarSpeedUpType(ESPEEDUP_TYPE type) { mTold.Add("SpeedUpType " + type); }
        public void NotifyChangeWeather(Color color) { mTold.Add("ChangeWeather " + color); }
    }
}
