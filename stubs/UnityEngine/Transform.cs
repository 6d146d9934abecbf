// Stand-in for the Unity engine (no Unity here): the transform hierarchy, with local position,
// rotation and scale, and world position and rotation worked out through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;
        private Transform _parent;

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : Quaternion.Multiply(_parent.rotation, _localRotation); }
            set { _localRotation = _parent == null ? value : Quaternion.Multiply(_parent.rotation.Inverse(), value); }
        }

        /// <summary>
        /// Degrees, each read back as 0 to 360.
        /// </summary>
        public Vector3 localEulerAngles
        {
            get { return _localRotation.ToEuler(); }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }

        /// <summary>
        /// Setting it keeps the world position and rotation, as SetParent does.
        /// </summary>
        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform parent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Link(parent);
            position = worldPosition;
            rotation = worldRotation;
        }

        /// <summary>
        /// Turns about an axis given in local space.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = Quaternion.Multiply(_localRotation, Quaternion.AngleAxis(angle, axis));
        }

        /// <summary>
        /// Turns about a world axis through a world point, moving the position with it.
        /// </summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = Quaternion.Multiply(turn, rotation);
        }

        internal void CopyFrom(Transform original, Transform parent)
        {
            Link(parent);
            _localPosition = original._localPosition;
            _localRotation = original._localRotation;
            _localScale = original._localScale;
        }

        private void Link(Transform parent)
        {
            if (_parent != null) _parent.children.Remove(this);
            _parent = parent;
            if (parent != null) parent.children.Add(this);
        }

        private Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        private Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = _parent == null ? point : _parent.InverseTransformPoint(point);
            local = _localRotation.Inverse() * (local - _localPosition);
            return new Vector3(local.x / _localScale.x, local.y / _localScale.y, local.z / _localScale.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
