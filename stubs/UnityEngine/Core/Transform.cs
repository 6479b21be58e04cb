// Stand-in for the Unity engine's Transform and RectTransform: parent/child hierarchy, local and
// world pose (Unity's left-handed, Y up, Z forward space), directions and point conversions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    private Vector3 m_LocalPosition;
    private Quaternion m_LocalRotation = Quaternion.identity;
    [NonSerialized] private Transform m_Parent;
    [NonSerialized] private readonly List<Transform> m_Children = new();

    public Vector3 localPosition
    {
        get { return m_LocalPosition; }
        set { m_LocalPosition = value; }
    }

    public Quaternion localRotation
    {
        get { return m_LocalRotation; }
        set { m_LocalRotation = value.normalized; }
    }

    /// <summary>
    /// Read-only in this stub, whereas Unity's localEulerAngles can also be set.
    /// </summary>
    public Vector3 localEulerAngles => m_LocalRotation.eulerAngles;

    public Vector3 position
    {
        get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
        set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
        get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
        set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
    }

    public Vector3 eulerAngles => rotation.eulerAngles;

    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 up => rotation * Vector3.up;

    public Vector3 right => rotation * Vector3.right;

    public Transform parent
    {
        get { return m_Parent; }
        set { SetParent(value); }
    }

    public Transform root => m_Parent == null ? this : m_Parent.root;

    public Transform GetChild(int index) => m_Children[index];

    public bool IsChildOf(Transform parent) => this == parent || m_Parent != null && m_Parent.IsChildOf(parent);

    /// <summary>Over a snapshot of the children.</summary>
    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        bool wasActive = gameObject.activeInHierarchy;
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        SetParentQuiet(parent);
        if (worldPositionStays)
        {
            SetPositionAndRotation(worldPosition, worldRotation);
        }
        if (wasActive != gameObject.activeInHierarchy)
        {
            gameObject.PropagateActive(!wasActive);
        }
    }

    internal void SetParentQuiet(Transform parent)
    {
        m_Parent?.m_Children.Remove(this);
        m_Parent = parent;
        parent?.m_Children.Add(this);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
        Vector3 p = m_LocalPosition + m_LocalRotation * point;
        return m_Parent == null ? p : m_Parent.TransformPoint(p);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
        return Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
    }

    public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
}

/// <summary>A UI transform: its anchored position and size (pivot in the middle).</summary>
public sealed class RectTransform : Transform
{
    /// <summary>
    /// A plain stored value in this stub: setting it does not move the transform, whereas in Unity
    /// changing anchoredPosition shifts the local position.
    /// </summary>
    public Vector2 anchoredPosition { get; set; }

    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

    public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
}
