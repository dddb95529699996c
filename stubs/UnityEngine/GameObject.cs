// Stand-in for the Unity engine (not Unity's code): game objects, components and the
// transform hierarchy that CarPhy, its example and tests call. No scale, no scenes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /////////////////////////////////////////////////
    // Object
    /////////////////////////////////////////////////
    public class Object
    {
        // Takes the object and its children out of the world
        public static void Destroy(Object obj)
        {
            // This stub removes the object at once and detaches it from its parent, whereas Unity
            // defers destruction to the end of the frame. Anything that is not a GameObject, such
            // as a component, is ignored here, while Unity removes that component.
            GameObject go = obj as GameObject;
            if (null == go)
            {
                return;
            }
            go.transform.parent = null;
            go.RemoveFromWorld();
        }
    }

    /////////////////////////////////////////////////
    // GameObject
    /////////////////////////////////////////////////
    public class GameObject : Object
    {
        // Live objects of the world, in creation order
        internal static readonly List<GameObject> sLiveObjects = new List<GameObject>();

        public string name;
        public int layer;
        /// <summary>
        /// Any string can be set as a tag here, whereas Unity throws when the tag is not defined in
        /// its tag settings.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            sLiveObjects.Add(this);
        }

        public Transform transform { get { return mTransform; } }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.mGameObject = this;
            mComponents.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return GetComponent(typeof(T)) as T;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component component in mComponents)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        internal void RemoveFromWorld()
        {
            sLiveObjects.Remove(this);
            foreach (Transform child in mTransform.mChildren)
            {
                child.gameObject.RemoveFromWorld();
            }
        }

        Transform mTransform;
        List<Component> mComponents = new List<Component>();
    }

    /////////////////////////////////////////////////
    // Component
    /////////////////////////////////////////////////
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }
    }

    /////////////////////////////////////////////////
    // Transform
    /////////////////////////////////////////////////
    public class Transform : Component
    {
        internal readonly List<Transform> mChildren = new List<Transform>();

        public string name { get { return gameObject.name; } }

        // Setting the parent keeps the world position and rotation
        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                if (null != mParent)
                {
                    mParent.mChildren.Remove(this);
                }
                mParent = value;
                if (null != mParent)
                {
                    mParent.mChildren.Add(this);
                }
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get { return null == mParent ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = null == mParent ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return null == mParent ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = null == mParent ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * point;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Quaternion.Inverse(rotation) * (point - position);
        }

        // Finds a descendant by a path of child names, "a/b/c"
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string childName in path.Split('/'))
            {
                current = current.mChildren.Find(child => child.name == childName);
                if (null == current)
                {
                    return null;
                }
            }
            return current;
        }

        // Itself first, then its children depth first
        public Component GetComponentInChildren(Type type)
        {
            Component component = gameObject.GetComponent(type);
            for (int i = 0; null == component && i < mChildren.Count; i++)
            {
                component = mChildren[i].GetComponentInChildren(type);
            }
            return component;
        }

        Transform mParent;
    }

    /////////////////////////////////////////////////
    // BoxCollider, Rigidbody, MeshRenderer, Material
    /////////////////////////////////////////////////
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// MovePosition and MoveRotation set the transform immediately here, whereas Unity applies
        /// them during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }

    public class Material
    {
        public Color color;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();
    }
}
