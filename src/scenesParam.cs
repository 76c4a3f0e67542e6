using System;
using System.Collections.Generic;

/// <summary>
/// One scene of an event. WorldScene gives reward only when notification is set; the combat fields are
/// read only when combat is set.
/// </summary>
public class scenesParam
{
    public string[] text;
    public string notification;
    public bool blink;
    public Dictionary<string, Buttons> buttons;
    public Action onLoad;
    public Dictionary<string, float> reward;

    public bool combat;
    public string enemy;
    public string deathMessage;
    public int damage;
    public float hit;
    public float attackDelay;
    public int health;
    public bool ranged;
    public Dictionary<string, lootParam> loot;
}
