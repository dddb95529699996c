// Stand-in for the Unity engine (not Unity's code): ray casts against the box colliders of
// the live game objects, and the collision that Unity hands to OnCollisionEnter.
using System;

namespace UnityEngine
{
    /////////////////////////////////////////////////
    // RaycastHit
    /////////////////////////////////////////////////
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    /////////////////////////////////////////////////
    // Collision
    /////////////////////////////////////////////////
    public class Collision
    {
        public Collision(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; private set; }
    }

    /////////////////////////////////////////////////
    // Physics
    /////////////////////////////////////////////////
    public static class Physics
    {
        // Nearest box on a layer of the mask; a box that holds the origin is not hit
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (GameObject go in GameObject.sLiveObjects)
            {
                BoxCollider box = go.GetComponent<BoxCollider>();
                // Only a BoxCollider on the object itself is tested, and the object's scale is not
                // applied, whereas Unity's query covers every collider type.
                if (null == box || 0 == ((1 << go.layer) & layerMask))
                {
                    continue;
                }
                Quaternion toLocal = Quaternion.Inverse(go.transform.rotation);
                Vector3 localOrigin = toLocal * (origin - go.transform.position) - box.center;
                Vector3 localDir = toLocal * dir;
                float distance;
                Vector3 localNormal;
                if (HitBox(localOrigin, localDir, box.size * 0.5f, out distance, out localNormal)
                    && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo.distance = distance;
                    hitInfo.point = origin + dir * distance;
                    hitInfo.normal = go.transform.rotation * localNormal;
                    // This gives the transform of the object that holds the box, whereas Unity's
                    // RaycastHit.transform gives the rigidbody's transform when one is attached. A
                    // car whose box sits on its child "Collider" object therefore reports that
                    // child here, where Unity would report the car's root.
                    hitInfo.transform = go.transform;
                }
            }
            return found;
        }

        // Slab test of a ray from outside an axis aligned box centred at the origin
        static bool HitBox(Vector3 origin, Vector3 dir, Vector3 half, out float distance, out Vector3 normal)
        {
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { dir.x, dir.y, dir.z };
            float[] h = { half.x, half.y, half.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSide = 0f;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(o[i]) >= h[i])
                {
                    inside = false;
                }
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > h[i])
                    {
                        distance = 0f;
                        normal = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i];
                float t2 = (h[i] - o[i]) / d[i];
                float near = Math.Min(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    enterAxis = i;
                    enterSide = d[i] > 0f ? -1f : 1f;
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            float[] n = new float[3];
            if (enterAxis >= 0)
            {
                n[enterAxis] = enterSide;
            }
            distance = enter;
            normal = new Vector3(n[0], n[1], n[2]);
            return !inside && enterAxis >= 0 && enter >= 0f && enter <= exit;
        }
    }
}
