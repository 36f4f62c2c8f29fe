// Stand-in for the Unity engine: Transform, a real parent/child hierarchy with local position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;
        internal Transform parentLink;
        internal readonly List<Transform> childList = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return (object)parentLink == null ? localPos : parentLink.TransformPoint(localPos); }
            set { localPos = (object)parentLink == null ? value : parentLink.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentLink == null ? localRot : parentLink.rotation * localRot; }
            set { localRot = (object)parentLink == null ? value : Quaternion.Inverse(parentLink.rotation) * value; }
        }

        public Transform parent
        {
            get { return parentLink; }
            set
            {
                Transform target = Object.IsNull(value) ? null : value;
                if (ReferenceEquals(target, parentLink))
                {
                    return;
                }
                for (Transform t = target; (object)t != null; t = t.parentLink)
                {
                    if (ReferenceEquals(t, this))
                    {
                        return; // would make a cycle
                    }
                }
                Vector3 worldPos = position;
                Quaternion worldRot = rotation;
                Vector3 worldScale = WorldScale();
                AttachQuiet(target);
                position = worldPos;
                rotation = worldRot;
                localScl = (object)target == null ? worldScale : Vector3.Div(worldScale, target.WorldScale());
                GameObject g = gameObject;
                if ((object)g != null && !g.destroyed && g.activeInHierarchy)
                {
                    Engine.AwakeTree(g);
                }
            }
        }

        // Links to a new parent without touching the local values.
        internal void AttachQuiet(Transform target)
        {
            if ((object)parentLink != null)
            {
                parentLink.childList.Remove(this);
            }
            parentLink = target;
            if ((object)target != null)
            {
                target.childList.Add(this);
            }
        }

        // Product of the local scales up the chain (Unity's lossy scale, ignoring skew).
        internal Vector3 WorldScale()
        {
            Vector3 s = localScl;
            for (Transform t = parentLink; (object)t != null; t = t.parentLink)
            {
                s = Vector3.Mul(s, t.localScl);
            }
            return s;
        }

        public int childCount
        {
            get { return childList.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here; Unity
            // throws a UnityException.
            return childList[index];
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPos + localRot * Vector3.Mul(localScl, point);
            return (object)parentLink == null ? p : parentLink.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = (object)parentLink == null ? point : parentLink.InverseTransformPoint(point);
            return Vector3.Div(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }
}
