using System;
using UnityEngine;

/// <summary>
/// Calls back each time duration seconds have passed since startTimeStamp, loop times (-1: for
/// ever). On the TimerManager clock (realTime) it goes on counting while the game is closed, so a
/// saved startTimeStamp carries the progress over; otherwise it counts game time. UpdateManager
/// ticks it while it runs, and every period missed since the last tick fires at once.
/// </summary>
public class Timer
{
    public double startTimeStamp;

    public bool running { get; private set; }

    private CallFunctionUtils.CallFunction _callback;
    private double _duration;
    private int _loop;
    private int _loopsLeft;
    private bool _realTime;

    public Timer(CallFunctionUtils.CallFunction callback, double duration, int loop, bool realTime)
    {
        _callback = callback;
        _duration = duration;
        _loop = loop;
        _realTime = realTime;
    }

    /// <summary>
    /// Seconds left until the next call; 0 while stopped.
    /// </summary>
    public double time
    {
        get { return running ? Math.Max(0, startTimeStamp + _duration - Now()) : 0; }
    }

    /// <summary>
    /// Keeps a start already set, e.g. restored from the archive; a timer never started counts
    /// from now.
    /// </summary>
    public void Start()
    {
        if (running)
        {
            return;
        }
        if (startTimeStamp == 0)
        {
            startTimeStamp = Now();
        }
        _loopsLeft = _loop;
        running = true;
        UpdateManager.ScheduleUpdate(Tick);
    }

    public void Stop()
    {
        if (!running)
        {
            return;
        }
        running = false;
        UpdateManager.UnscheduleUpdate(Tick);
    }

    /// <summary>
    /// Counts the current period from now.
    /// </summary>
    public void Reset()
    {
        startTimeStamp = Now();
    }

    private double Now()
    {
        return _realTime ? TimerManager.GetCurrentTimeStamp() : Time.time;
    }

    private void Tick()
    {
        // The callback may stop, reset or restart this timer, so running is checked each round.
        while (running && Now() - startTimeStamp >= _duration)
        {
            startTimeStamp += _duration;
            if (_loopsLeft > 0 && --_loopsLeft == 0)
            {
                Stop();
            }
            if (_callback != null)
            {
                _callback();
            }
            if (_duration <= 0)
            {
                break;
            }
        }
    }
}
