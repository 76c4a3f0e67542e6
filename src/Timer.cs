using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs as a coroutine on whoever starts it: waits delay (scaled time), then calls back, and
/// again while repeat is set. Stop is final, also from inside the callback.
/// </summary>
public class Timer
{
    float delay;
    bool repeat;
    Action callback;
    bool stopped;

    public Timer(float delay, bool repeat, Action callback)
    {
        this.delay = delay;
        this.repeat = repeat;
        this.callback = callback;
    }

    public IEnumerator Start()
    {
        do
        {
            yield return new WaitForSeconds(delay);
            if (stopped) yield break;
            callback();
        } while (repeat && !stopped);
    }

    public void Stop()
    {
        stopped = true;
    }

    public bool getStop()
    {
        return stopped;
    }

    public static IEnumerator Start(float delay, bool repeat, Action callback)
    {
        return new Timer(delay, repeat, callback).Start();
    }
}
