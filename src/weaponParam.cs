using System.Collections.Generic;

/// <summary>
/// damage is a number, or "stun".
/// </summary>
public class weaponParam
{
    public string verb;
    public string type;
    public string damage;
    public int cooldown;
    public Dictionary<string, float> cost;
}
