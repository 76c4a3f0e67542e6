using System;
using System.Collections.Generic;

/// <summary>
/// One choice of an event scene. nextScene values are cumulative chances; the key "end" closes
/// the event.
/// </summary>
public class Buttons
{
    public Dictionary<string, float> cost;
    public Dictionary<string, float> reward;
    public Dictionary<string, float> nextScene;
    public string notification;
    public Func<bool> available;
    public Action onChoose;
}
