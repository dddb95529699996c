using System.Collections.Generic;
using UnityEngine;

namespace CarPhy
{
    /////////////////////////////////////////////////
    // AISampleInfo
    //        One recorded sample of the track
    /////////////////////////////////////////////////
    public class AISampleInfo
    {
        public float mTime;
        public Vector3 mPosition;
        public Quaternion mRotation;
    }

    /////////////////////////////////////////////////
    // AISampleList
    //        The track's samples, times rising; the last one ends the lap
    /////////////////////////////////////////////////
    public class AISampleList
    {
        // Singleton
        static private AISampleList mInstance = null;

        static public AISampleList Instance()
        {
            if (null == mInstance)
            {
                mInstance = new AISampleList();
            }
            return mInstance;
        }

        public List<AISampleInfo> mList = new List<AISampleInfo>();

        // Null outside the list
        public AISampleInfo GetPoint(int index)
        {
            if (index < 0 || index >= mList.Count)
            {
                return null;
            }
            return mList[index];
        }

        // count samples spread evenly over the range samples from index on, wrapping past the lap's end
        public AISampleInfo[] GetNextPoint(int index, int count, int range)
        {
            if (index < 0 || index >= mList.Count)
            {
                return null;
            }
            AISampleInfo[] points = new AISampleInfo[count];
            for (int i = 0; i < count; ++i)
            {
                points[i] = mList[(index + i * range / count) % mList.Count];
            }
            return points;
        }
    }
}
