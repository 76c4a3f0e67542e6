using System;
using System.Collections.Generic;

/// <summary>
/// A maximum of 0 means no limit. cost is called on every read, so it can follow the counts.
/// </summary>
public class ItemCraftable
{
    public string type;
    public int maximum;
    public string availableMsg;
    public string buildMsg;
    public string maxMsg;
    public Func<Dictionary<string, float>> cost;
}
