using System.Collections.Generic;

/// <summary>
/// A job's income per worker every delay seconds, and the timer paying it.
/// </summary>
public class ItemOutSide
{
    public int delay;
    public Dictionary<string, float> stores;
    public Timer _timer;
}
