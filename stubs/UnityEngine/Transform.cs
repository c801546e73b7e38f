// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy, positions (no rotation) and prefab nodes made on demand.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Vector3 localScl = Vector3.one;
        Vector3 localEuler;

        public Transform parent
        {
            get { return parentTransform; }
        }

        /// <summary>Keeps the world position and scale, as Unity's default does.</summary>
        public void SetParent(Transform newParent)
        {
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, this))
                {
                    throw new InvalidOperationException("SetParent: a transform cannot be its own ancestor");
                }
            }
            Vector3 worldPos = position;
            Vector3 worldScale = lossyScale;
            bool wasInScene = Root().inScene;
            Detach();
            if (newParent != null)
            {
                parentTransform = newParent;
                newParent.children.Add(this);
            }
            else
            {
                owner.inScene = wasInScene;
                if (wasInScene)
                {
                    Engine.AddRoot(owner);
                }
            }
            position = worldPos;
            localScl = Divide(worldScale, parentTransform == null ? Vector3.one : parentTransform.lossyScale, localScl);
            Engine.Sync(owner);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        /// <summary>The child at index; children missing up to index are made (prefab content is absent).</summary>
        public Transform GetChild(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            }
            while (children.Count <= index)
            {
                // An index past the last child makes empty children in this stub, unlike Unity,
                // which throws.
                MakeChild(children.Count.ToString());
            }
            return children[index];
        }

        /// <summary>The node at a '/' path under this one; each missing node on the way is made, empty (prefab content is absent).</summary>
        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = cur.FindChild(part);
                if (next == null)
                {
                    // A missing node is made here, unlike Unity's Find, which returns null.
                    next = cur.MakeChild(part);
                }
                cur = next;
            }
            return cur;
        }

        internal Transform FindChild(string childName)
        {
            foreach (Transform child in children)
            {
                if (child.owner.name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        internal Transform MakeChild(string childName)
        {
            GameObject go = new GameObject(childName, true, false);
            go.transform.parentTransform = this;
            children.Add(go.transform);
            Engine.Sync(go);
            return go.transform;
        }

        public int GetSiblingIndex()
        {
            return parentTransform == null ? Engine.RootIndex(owner) : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                // A root object keeps its place in this stub, unlike Unity, which reorders the
                // scene's roots.
                return;
            }
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localEuler; }
            set { localEuler = value; }
        }

        internal Vector3 lossyScale
        {
            get
            {
                if (parentTransform == null)
                {
                    return localScl;
                }
                Vector3 p = parentTransform.lossyScale;
                return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            }
        }

        /// <summary>World position: the parents' local positions, each scaled by the scale above it.</summary>
        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 s = lossyScale;
            Vector3 p = position;
            // Rotation is ignored here; only position and scale apply, unlike Unity. For example,
            // a parent at (10,0,0) with scale 2 maps the local point (1,1,0) to (12,2,0).
            return new Vector3(p.x + point.x * s.x, p.y + point.y * s.y, p.z + point.z * s.z);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Divide(point - position, lossyScale, Vector3.zero);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        /// <summary>Leaves the parent (or the scene roots) without any message.</summary>
        internal void Detach()
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform = null;
            }
            else
            {
                Engine.RemoveRoot(owner);
            }
        }

        internal GameObject Root()
        {
            Transform t = this;
            while (t.parentTransform != null)
            {
                t = t.parentTransform;
            }
            return t.owner;
        }

        internal void CopyLocal(Transform from)
        {
            localPos = from.localPos;
            localScl = from.localScl;
            localEuler = from.localEuler;
        }

        /// <summary>a / b by component; where b is 0 the component of fallback is kept.</summary>
        static Vector3 Divide(Vector3 a, Vector3 b, Vector3 fallback)
        {
            return new Vector3(b.x == 0 ? fallback.x : a.x / b.x, b.y == 0 ? fallback.y : a.y / b.y, b.z == 0 ? fallback.z : a.z / b.z);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>100 x 100 around its pivot in the middle.</summary>
        public Rect rect
        {
            // Fixed in this stub, unlike Unity, where the rect follows the size and anchors.
            get { return new Rect(-50, -50, 100, 100); }
        }
    }
}
