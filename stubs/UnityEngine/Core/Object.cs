// Stand-in for the Unity engine's Object: names, Unity's null (a destroyed object equals null and
// is false), Destroy at the end of the frame, Instantiate copying a GameObject tree, and Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum FindObjectsInactive { Exclude, Include }

/// <summary>
/// Only None is defined in this stub, while Unity's FindObjectsSortMode also has InstanceID.
/// </summary>
public enum FindObjectsSortMode { None }

public class Object
{
    [NonSerialized] private static int s_NextId;
    [NonSerialized] private readonly int m_InstanceId = ++s_NextId;
    [NonSerialized] internal bool m_Destroyed;
    private string m_Name = "";

    public virtual string name
    {
        get { return m_Name; }
        set { m_Name = value; }
    }

    public int GetInstanceID() => m_InstanceId;

    public override string ToString() => name + " (" + GetType().FullName + ")";

    public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

    public override int GetHashCode() => m_InstanceId;

    public static bool operator ==(Object a, Object b)
    {
        bool aNull = (object)a == null || a.m_Destroyed;
        bool bNull = (object)b == null || b.m_Destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => (object)o != null && !o.m_Destroyed;

    /// <summary>At the end of the frame once t seconds have passed.</summary>
    public static void Destroy(Object obj, float t = 0f)
    {
        if (obj)
        {
            Host.ScheduleDestroy(obj, Time.time + t);
        }
    }

    /// <summary>No scene loads happen here; as in Unity, a child is refused.</summary>
    public static void DontDestroyOnLoad(Object target)
    {
        Transform t = target is GameObject go ? go.transform : (target as Component)?.transform;
        if (t != null && t.parent != null)
        {
            Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
        }
    }

    /// <summary>The copy takes the original's activeSelf: prefabs are active children of an inactive holder.</summary>
    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        return (T)Cloner.Clone(original, null, position, rotation);
    }

    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
    {
        return Host.FindAll(typeof(T), false).Cast<T>().ToArray();
    }

    public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive = FindObjectsInactive.Exclude) where T : Object
    {
        return (T)Host.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
    }
}

/// <summary>Copies component fields, references into the tree pointing at the copies; [Serializable]
/// classes, lists and arrays deeply; [NonSerialized], readonly and delegate fields are left.</summary>
internal static class Cloner
{
    public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
    {
        // In this stub only a GameObject or a Component can be copied: any other Object fails this
        // cast with an InvalidCastException, whereas Unity's Instantiate also copies other
        // objects, such as a ScriptableObject.
        GameObject source = original is Component c ? c.gameObject : (GameObject)original;
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject root = CopyTree(source, map);
        foreach (KeyValuePair<object, object> pair in map.ToArray())
        {
            if (pair.Key is Component)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
        }
        root.name = source.name + "(Clone)";
        root.transform.SetParentQuiet(parent);
        if (position.HasValue)
        {
            root.transform.SetPositionAndRotation(position.Value, rotation.Value);
        }
        if (root.activeInHierarchy)
        {
            root.PropagateActive(true);
        }
        return (Object)map[original];
    }

    private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
    {
        var copy = new GameObject(source.name, source.transform is RectTransform);
        map[source] = copy;
        map[source.transform] = copy.transform;
        copy.SetStateQuiet(source.activeSelf, source.layer, source.tag);
        foreach (Component comp in source.Components.Skip(1))
        {
            map[comp] = copy.AddComponentQuiet(comp.GetType());
        }
        foreach (Transform child in source.transform)
        {
            CopyTree(child.gameObject, map).transform.SetParentQuiet(copy.transform);
        }
        return copy;
    }

    private static void CopyFields(object from, object to, Dictionary<object, object> map)
    {
        const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(fields))
            {
                if (!field.IsDefined(typeof(NonSerializedAttribute), false) && !field.IsInitOnly
                    && !typeof(Delegate).IsAssignableFrom(field.FieldType) && TryCopy(field.GetValue(from), map, out object value))
                {
                    field.SetValue(to, value);
                }
            }
        }
    }

    private static bool TryCopy(object value, Dictionary<object, object> map, out object copy)
    {
        copy = value;
        if (value == null || value is string || value.GetType().IsValueType)
        {
            return true;
        }
        if (map.TryGetValue(value, out object done) || value is Object)
        {
            copy = done ?? value;
            return true;
        }
        Type type = value.GetType();
        if (value is Array array)
        {
            Array result = Array.CreateInstance(type.GetElementType(), array.Length);
            map[value] = copy = result;
            for (int i = 0; i < array.Length; i++)
            {
                TryCopy(array.GetValue(i), map, out object element);
                result.SetValue(element, i);
            }
            return true;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var result = (IList)Activator.CreateInstance(type);
            map[value] = copy = result;
            foreach (object item in (IList)value)
            {
                TryCopy(item, map, out object element);
                result.Add(element);
            }
            return true;
        }
        if (!type.IsDefined(typeof(SerializableAttribute), false) || value is Delegate || type.GetConstructor(Type.EmptyTypes) == null)
        {
            return false;
        }
        map[value] = copy = Activator.CreateInstance(type);
        CopyFields(value, copy, map);
        return true;
    }
}
