// Stand-in for the Unity engine's coroutine types: Coroutine, YieldInstruction, WaitForSeconds,
// WaitForSecondsRealtime, CustomYieldInstruction and AsyncOperation (what a coroutine can wait on).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public class WaitForSeconds : YieldInstruction
{
    internal readonly float m_Seconds;

    public WaitForSeconds(float seconds)
    {
        m_Seconds = seconds;
    }
}

public abstract class CustomYieldInstruction
{
    public abstract bool keepWaiting { get; }
}

/// <summary>Frames are the only clock here.</summary>
public class WaitForSecondsRealtime : CustomYieldInstruction
{
    private readonly float m_Until;

    public WaitForSecondsRealtime(float time)
    {
        m_Until = Time.time + time;
    }

    public override bool keepWaiting => Time.time + 1e-5f < m_Until;
}

public class AsyncOperation : YieldInstruction
{
    /// <summary>
    /// This base class is never done, so a coroutine waiting on it continues only when a subclass
    /// overrides isDone, whereas Unity's operations finish by themselves.
    /// </summary>
    public virtual bool isDone { get; }
}

/// <summary>A stack of nested enumerators and what the top one waits on.</summary>
public sealed class Coroutine : YieldInstruction
{
    private readonly Stack<IEnumerator> m_Stack = new();
    private object m_Wait;
    private float m_WaitUntil;
    private int m_Frame = -1;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
        Owner = owner;
        MethodName = methodName;
        m_Stack.Push(routine);
    }

    internal MonoBehaviour Owner { get; }

    internal string MethodName { get; }

    internal bool Done { get; set; }

    private bool Ready()
    {
        switch (m_Wait)
        {
            case WaitForSeconds _:
                return Time.time + 1e-5f >= m_WaitUntil;
            case CustomYieldInstruction custom:
                return !custom.keepWaiting;
            case AsyncOperation operation:
                return operation.isDone;
            case Coroutine other:
                return other.Done;
            default:
                return true;
        }
    }

    /// <summary>Runs to the next yield once the wait is over, at most once a frame.</summary>
    internal void Resume()
    {
        if (Done || m_Frame == Time.frameCount || !Ready())
        {
            return;
        }
        m_Frame = Time.frameCount;
        while (!Done)
        {
            IEnumerator top = m_Stack.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                Done = true;
                return;
            }
            if (!more)
            {
                m_Stack.Pop();
                Done = m_Stack.Count == 0;
                continue;
            }
            if (top.Current is IEnumerator nested)
            {
                m_Stack.Push(nested);
                continue;
            }
            m_Wait = top.Current;
            m_WaitUntil = Time.time + ((m_Wait as WaitForSeconds)?.m_Seconds ?? 0f);
            return;
        }
    }
}
