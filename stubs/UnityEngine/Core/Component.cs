// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the owner GameObject,
// enabled with OnEnable/OnDisable, component look-ups, Invoke timers and coroutines by name.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    [NonSerialized] internal GameObject m_GameObject;
    [NonSerialized] internal bool m_Awoken;
    [NonSerialized] internal bool m_Started;

    public GameObject gameObject => m_GameObject;

    public Transform transform => m_GameObject.transform;

    public override string name
    {
        get { return m_GameObject.name; }
        set { m_GameObject.name = value; }
    }

    internal virtual bool IsEnabled => true;

    /// <summary>
    /// Any string is compared here, whereas Unity logs an error for a tag that is not defined in
    /// the project.
    /// </summary>
    public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

    public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

    internal void Activate()
    {
        if (!m_Awoken)
        {
            m_Awoken = true;
            Host.Send(this, "Awake");
        }
        if (IsEnabled && !m_Destroyed && m_GameObject.activeInHierarchy)
        {
            Host.Send(this, "OnEnable");
        }
    }

    /// <summary>OnDisable; the coroutines stop.</summary>
    internal void Deactivate()
    {
        if (IsEnabled && m_Awoken)
        {
            Host.Send(this, "OnDisable");
        }
        Host.StopCoroutines(this, null);
    }
}

public class Behaviour : Component
{
    private bool m_Enabled = true;

    internal override bool IsEnabled => m_Enabled;

    public bool enabled
    {
        get { return m_Enabled; }
        set
        {
            bool changed = m_Enabled != value;
            m_Enabled = value;
            if (changed && m_Awoken && !m_Destroyed && gameObject.activeInHierarchy)
            {
                Host.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public bool isActiveAndEnabled => m_Enabled && m_Awoken && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time);

    public void CancelInvoke(string methodName) => Host.CancelInvokes(this, methodName);

    public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

    /// <summary>
    /// A name that no method has leaves FindMethod with null, so this stub throws a
    /// NullReferenceException, where Unity logs an error instead.
    /// </summary>
    public Coroutine StartCoroutine(string methodName)
    {
        MethodInfo method = Host.FindMethod(GetType(), methodName);
        return Host.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
    }

    public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(this, c => c == routine);

    public void StopCoroutine(string methodName) => Host.StopCoroutines(this, c => c.MethodName == methodName);
}
