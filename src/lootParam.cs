/// <summary>
/// Plain data holder for three float fields, with no behaviour of its own.
/// </summary>
public class lootParam
{
    public float min;
    public float max;
    public float chance;
}
