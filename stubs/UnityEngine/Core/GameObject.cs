// Stand-in for the Unity engine's GameObject: components, activation (Awake/OnEnable/OnDisable on
// change), layer, tag, component look-ups and messages to its components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    [NonSerialized] internal readonly List<Component> Components = new();
    private bool m_ActiveSelf = true;

    public GameObject(string name = "New Game Object") : this(name, false)
    {
    }

    public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
    {
        foreach (Type type in components.Where(t => t != typeof(RectTransform)))
        {
            AddComponent(type);
        }
    }

    internal GameObject(string name, bool rectTransform)
    {
        this.name = name;
        transform = rectTransform ? new RectTransform() : new Transform();
        transform.m_GameObject = this;
        transform.m_Awoken = true;
        Components.Add(transform);
        Host.Register(this);
    }

    public Transform transform { get; }

    /// <summary>
    /// Any int is stored here, whereas Unity accepts only layers 0 to 31.
    /// </summary>
    public int layer { get; set; }

    /// <summary>
    /// Any string can be set here, whereas Unity throws for a tag that is not defined in the
    /// project.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public bool activeSelf => m_ActiveSelf;

    public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public bool CompareTag(string tag) => this.tag == tag;

    public void SetActive(bool value)
    {
        bool before = activeInHierarchy;
        m_ActiveSelf = value;
        if (before != activeInHierarchy)
        {
            PropagateActive(!before);
        }
    }

    /// <summary>Awake/OnEnable or OnDisable where activeInHierarchy just changed.</summary>
    internal void PropagateActive(bool active)
    {
        foreach (Component c in Components.ToArray())
        {
            if (active)
            {
                c.Activate();
            }
            else
            {
                c.Deactivate();
            }
        }
        foreach (Transform child in transform)
        {
            if (child.gameObject.m_ActiveSelf)
            {
                child.gameObject.PropagateActive(active);
            }
        }
    }

    internal void SetStateQuiet(bool activeSelf, int layer, string tag)
    {
        m_ActiveSelf = activeSelf;
        this.layer = layer;
        this.tag = tag;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>Missing [RequireComponent] types first; Awake and OnEnable now when active.</summary>
    public Component AddComponent(Type type)
    {
        foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
        {
            foreach (Type required in require.m_Types.Where(t => GetComponent(t) == null))
            {
                AddComponent(required);
            }
        }
        Component c = AddComponentQuiet(type);
        if (activeInHierarchy)
        {
            c.Activate();
        }
        return c;
    }

    internal Component AddComponentQuiet(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.m_GameObject = this;
        Components.Add(c);
        return c;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

    public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (includeInactive || activeInHierarchy)
        {
            found.AddRange(Components.OfType<T>());
            foreach (Transform child in transform)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.TryGetComponent(out T found))
            {
                return found;
            }
        }
        return default;
    }

    /// <summary>To each component that has the method; none need have it.</summary>
    internal void SendMessage(string methodName, object value)
    {
        foreach (Component c in Components.ToArray())
        {
            Host.Send(c, methodName, value);
        }
    }
}
