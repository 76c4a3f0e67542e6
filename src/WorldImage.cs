/*
 * Maps text keys for buildings and enemies to sprites assigned in the Unity inspector, using fixed
 * positions in two arrays. Each getter switches on an exact, case-sensitive string and returns the
 * sprite at the matching index, or null when no case matches. The arrays must hold their sprites
 * in the same order as the switch cases, because nothing else ties a key to its image. Neither
 * getter reads walkImage or runaway_mystery.
 */
using UnityEngine;
public class WorldImage : MonoBehaviour {

    /// <summary>
    /// Needs at least 14 entries in switch order, since "dragon" reads index 13. A shorter array
    /// throws IndexOutOfRangeException only when such a key is looked up, not when the component
    /// loads.
    /// </summary>
    public Sprite[] buildgs;
    /// <summary>
    /// Needs at least 39 entries in switch order, since "mystery man" reads index 38. A shorter
    /// array fails only when a high-index key is requested.
    /// </summary>
    public Sprite[] enemys;
    public Sprite walkImage;
    public Sprite runaway_mystery;
    /// <summary>
    /// Matching is exact. "Outpost" or "outpost " matches no case and yields null. A null argument
    /// also yields null, because switching on a null string matches no constant case.
    /// </summary>
    public Sprite getbuildingImage(string building)
    {
        // This default is what every unknown key returns, so callers must handle a null sprite.
        Sprite sp = null;
        switch (building)
        {
            case "outpost":
                sp = buildgs[0];
                break;
            case "ironmine":
                sp = buildgs[1];
                break;
            case "coalmine":
                sp = buildgs[2];
                break;
            case "sulphurmine":
                sp = buildgs[3];
                break;
            case "house":
                sp = buildgs[4];
                break;
            case "cave":
                sp = buildgs[5];
                break;
            case "town":
                sp = buildgs[6];
                break;
            case "city":
                sp = buildgs[7];
                break;
            case "borehole":
                sp = buildgs[8];
                break;
            case "battlefield":
                sp = buildgs[9];
                break;
            case "swamp":
                sp = buildgs[10];
                break;
            case "cache":
                sp = buildgs[11];
                break;
            case "boss":
                sp = buildgs[12];
                break;
            case "dragon":
                sp = buildgs[13];
                break;
        }
        // Returns the null default when the key matched nothing; an unassigned array slot also
        // comes back as null.
        return sp;
    }
    public Sprite getEnemyImage(string name)
    {
        // Starts as null so that an unrecognised enemy name returns no sprite rather than
        // throwing.
        Sprite sp = null;
        // Similar names are separate keys. "lizard", "cave lizard" and "fire lizard" read indexes
        // 6, 11 and 30, and "squatter" and "squatters" read 17 and 18. A plural or prefix change
        // therefore selects a different sprite or none.
        switch (name)
        {
            case "snarling beast":
                sp = enemys[0];
                break;
            case "gaunt man":
                sp = enemys[1];
                break;
            case "strange bird":
                sp = enemys[2];
                break;
            case "shivering man":
                sp = enemys[3];
                break;
            case "man-eater":
                sp = enemys[4];
                break;
            case "scavenger":
                sp = enemys[5];
                break;
            case "lizard":
                sp = enemys[6];
                break;
            case "feral terror":
                sp = enemys[7];
                break;
            case "soldier":
                sp = enemys[8];
                break;
            case "sniper":
                sp = enemys[9];
                break;
            case "beast":
                sp = enemys[10];
                break;
            case "cave lizard":
                sp = enemys[11];
                break;
            case "thug":
                sp = enemys[12];
                break;
            case "madman":
                sp = enemys[13];
                break;
            case "vigilante":
                sp = enemys[14];
                break;
            case "frail man":
                sp = enemys[15];
                break;
            case "old man":
                sp = enemys[16];
                break;
            case "squatter":
                sp = enemys[17];
                break;
            case "squatters":
                sp = enemys[18];
                break;
            case "bird":
                sp = enemys[19];
                break;
            case "rats":
                sp = enemys[20];
                break;
            case "veteran":
                sp = enemys[21];
                break;
            case "commando":
                sp = enemys[22];
                break;
            case "tentacles":
                sp = enemys[23];
                break;
            case "youth":
                sp = enemys[24];
                break;
            case "deformed":
                sp = enemys[25];
                break;
            // Matches only the bare word: "old man" goes to index 16 and "mystery man" to 38,
            // never to 26.
            case "man":
                sp = enemys[26];
                break;
            case "chief":
                sp = enemys[27];
                break;
            case "beastly matriarch":
                sp = enemys[28];
                break;
            case "masked devil":
                sp = enemys[29];
                break;
            case "fire lizard":
                sp = enemys[30];
                break;
            case "medusa":
                sp = enemys[31];
                break;
            case "green tentacles":
                sp = enemys[32];
                break;
            case "goblin":
                sp = enemys[33];
                break;
            case "golem":
                sp = enemys[34];
                break;
            case "zombies":
                sp = enemys[35];
                break;
            case "blue dragon":
                sp = enemys[36];
                break;
            case "red dragon":
                sp = enemys[37];
                break;
            case "mystery man":
                sp = enemys[38];
                break;
        }

        // Null here means either an unmatched name or an empty slot in enemys.
        return sp;
    }
}
