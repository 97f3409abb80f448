/*
 * Runs callbacks later from Unity coroutines. Each helper has an IEnumerator form that does the
 * waiting and a MonoBehaviour form that starts that form with StartCoroutine on the given object,
 * so the wait lives and stops with that object's coroutines. A null callback is skipped rather
 * than called.
 */
using System.Collections;
using UnityEngine;

/**
 * 延迟执行工具类
 */
public class CallFunctionUtils
{
    public delegate void CallFunction();
    public delegate void CallFunctionOneArgument(object arg1);
    public delegate void CallFunctionTwoArgument(object arg1, object arg2);


    public static Coroutine CallAfter(MonoBehaviour context, CallFunction func, params IEnumerator[] ets)
    {
        return context.StartCoroutine(CallAfter(func, ets));
    }

    /// <summary>
    /// Runs the given enumerators one after another, each finishing before the next starts, then
    /// calls func; with no enumerators, func runs as soon as the coroutine starts.
    /// </summary>
    public static IEnumerator CallAfter(CallFunction func, params IEnumerator[] ets)
    {
        foreach (var et in ets)
        {
            yield return et;
        }
        if (func != null)
        {
            func();
        }
    }


    public static Coroutine CallUpdate(MonoBehaviour context, CallFunction func)
    {
        return context.StartCoroutine(CallUpdate(func));
    }

    public static IEnumerator CallUpdate(CallFunction func)
    {
        // Never ends by itself: each pass waits one frame through CallNextFrame and then calls
        // func, so func runs once per frame until the coroutine is stopped.
        while (true)
        {
            yield return CallNextFrame(func);
        }
    }


    public static Coroutine CallNextFrame(MonoBehaviour context, CallFunction func)
    {
        return context.StartCoroutine(CallNextFrame(func));
    }

    public static IEnumerator CallNextFrame(CallFunction func)
    {
        yield return null;
        if (func != null)
        {
            func();
        }
    }

    public static Coroutine CallDelay(MonoBehaviour context, float delay, CallFunction func)
    {
        return context.StartCoroutine(CallDelay(delay, func));
    }

    public static IEnumerator CallDelay(float delay, CallFunction func)
    {
        yield return new WaitForSeconds(delay);
        if (func != null)
        {
            func();
        }
    }

    public static Coroutine CallRepeatly(MonoBehaviour context, float interval, int loop, CallFunction tickCallback, CallFunction completeCallback)
    {
        return context.StartCoroutine(CallRepeatly(interval, loop, tickCallback, completeCallback));
    }

    public static IEnumerator CallRepeatly(float interval, int loop, CallFunction tickCallback, CallFunction completeCallback)
    {
        // Example: loop 3 ticks at 0, interval and twice interval, then completes one interval
        // after the last tick; loop 0 only completes, at once, and a negative loop keeps ticking.
        while (loop != 0)
        {
            if (tickCallback != null)
            {
                tickCallback();
            }
            yield return new WaitForSeconds(interval);
            loop--;
        }
        if (completeCallback != null)
        {
            completeCallback();
        }
    }
}
