// Stand-in for the Unity engine's player loop: the host runs frames (Start, FixedUpdate with the
// physics step, Update, coroutines and Invoke timers, LateUpdate, OnGUI, end-of-frame destroys),
// delivers messages by name and sets serialized fields the way a saved scene would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Host
{
    private const BindingFlags k_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static readonly List<GameObject> s_Objects = new();
    private static readonly List<Coroutine> s_Coroutines = new();
    private static readonly List<(MonoBehaviour Owner, string Method, float Due)> s_Invokes = new();
    private static readonly List<(Object Target, float Due)> s_Destroys = new();
    private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new();

    /// <summary>A fresh scene: objects gone without callbacks, clock at 0, Random reseeded.</summary>
    public static void Reset()
    {
        foreach (GameObject go in s_Objects)
        {
            go.m_Destroyed = true;
            go.Components.ForEach(c => c.m_Destroyed = true);
        }
        s_Objects.Clear();
        s_Coroutines.Clear();
        s_Invokes.Clear();
        s_Destroys.Clear();
        Time.time = 0f;
        Time.frameCount = 0;
        Random.InitState(0);
        Physics.HostReset();
        Unity.Netcode.NetworkManager.HostReset();
    }

    public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / Time.fixedDeltaTime - 1e-4));

    public static void RunFrames(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            SendToLive("Start", false);
            // There is exactly one FixedUpdate pass and one physics step per frame because every
            // frame here lasts exactly fixedDeltaTime, whereas Unity may run several or none in a
            // frame.
            SendToLive("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            SendToLive("Update");
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                c.Resume();
            }
            s_Coroutines.RemoveAll(c => c.Done);
            foreach (var timer in s_Invokes.Where(t => t.Due <= Time.time + 1e-5f).OrderBy(t => t.Due).ToArray())
            {
                if (s_Invokes.Remove(timer))
                {
                    Send(timer.Owner, timer.Method);
                }
            }
            SendToLive("LateUpdate");
            // OnGUI runs once per frame here, whereas Unity calls it several times a frame, once
            // for each GUI event.
            SendToLive("OnGUI");
            foreach (var pending in s_Destroys.Where(d => d.Due <= Time.time + 1e-5f).ToArray())
            {
                s_Destroys.Remove(pending);
                DestroyNow(pending.Target);
            }
            Time.frameCount++;
            Time.time = (float)(Time.frameCount * (double)Time.fixedDeltaTime);
        }
    }

    /// <summary>To enabled components of active objects, started (or, for Start, not yet).</summary>
    private static void SendToLive(string message, bool started = true)
    {
        Component[] live = s_Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.Components).Where(c => c.m_Started == started).ToArray();
        foreach (Component c in live)
        {
            if (c.m_Awoken && !c.m_Destroyed && c.IsEnabled && c.gameObject.activeInHierarchy)
            {
                c.m_Started = true;
                Send(c, message);
            }
        }
    }

    /// <summary>The most derived method of that name, private or inherited.</summary>
    internal static MethodInfo FindMethod(Type type, string name)
    {
        if (!s_Methods.TryGetValue((type, name), out MethodInfo found))
        {
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(k_Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            s_Methods[(type, name)] = found;
        }
        return found;
    }

    /// <summary>A returned IEnumerator runs as a coroutine; exceptions are logged, as in Unity.</summary>
    internal static void Send(Component target, string message, object value = null)
    {
        MethodInfo method = FindMethod(target.GetType(), message);
        try
        {
            object result = method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
            // Any message here, Update included, may return an IEnumerator and run as a coroutine,
            // whereas Unity reports an error for Update and the other per-frame messages written
            // as coroutines.
            if (result is IEnumerator routine)
            {
                StartCoroutine((MonoBehaviour)target, routine, null);
            }
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    internal static void Register(GameObject go) => s_Objects.Add(go);

    internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
    {
        return s_Objects.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components).Where(type.IsInstanceOfType);
    }

    internal static void ScheduleDestroy(Object target, float due)
    {
        if (!s_Destroys.Any(d => ReferenceEquals(d.Target, target)))
        {
            s_Destroys.Add((target, due));
        }
    }

    /// <summary>OnDisable where enabled and active, OnDestroy where awoken.</summary>
    private static void DestroyNow(Object target)
    {
        if (target is GameObject go && !go.m_Destroyed)
        {
            if (go.activeInHierarchy)
            {
                go.PropagateActive(false);
            }
            go.transform.SetParentQuiet(null);
            DestroyTree(go);
        }
        else if (target is Component component && !component.m_Destroyed)
        {
            if (component.gameObject.activeInHierarchy)
            {
                component.Deactivate();
            }
            DestroyComponent(component);
            component.gameObject.Components.Remove(component);
        }
    }

    private static void DestroyTree(GameObject go)
    {
        foreach (Transform child in go.transform)
        {
            DestroyTree(child.gameObject);
        }
        go.Components.ForEach(DestroyComponent);
        go.m_Destroyed = true;
        s_Objects.Remove(go);
    }

    private static void DestroyComponent(Component c)
    {
        if (c.m_Awoken && !(c is Transform))
        {
            Send(c, "OnDestroy");
        }
        c.m_Destroyed = true;
        StopCoroutines(c, null);
        CancelInvokes(c, null);
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
        var coroutine = new Coroutine(owner, routine, methodName);
        s_Coroutines.Add(coroutine);
        coroutine.Resume();
        return coroutine;
    }

    internal static void StopCoroutines(Component owner, Func<Coroutine, bool> match)
    {
        foreach (Coroutine c in s_Coroutines.Where(c => c.Owner == (object)owner && (match == null || match(c))))
        {
            c.Done = true;
        }
        s_Coroutines.RemoveAll(c => c.Done);
    }

    /// <summary>
    /// A name that no method has is queued anyway, and Send later finds nothing and stays silent,
    /// whereas Unity logs an error when Invoke is called.
    /// </summary>
    internal static void AddInvoke(MonoBehaviour owner, string method, float delay) => s_Invokes.Add((owner, method, Time.time + delay));

    internal static void CancelInvokes(Component owner, string method)
    {
        s_Invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
    }

    /// <summary>Sets a field by name (private, inherited), as a saved scene would; throws when missing.</summary>
    public static void SetField(object target, string name, object value) => Field(target, name).SetValue(target, value);

    public static T GetField<T>(object target, string name) => (T)Field(target, name).GetValue(target);

    private static FieldInfo Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, k_Members);
            if (field != null)
            {
                return field;
            }
        }
        throw new MissingFieldException(target.GetType().FullName, name);
    }
}
