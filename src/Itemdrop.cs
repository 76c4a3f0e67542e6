/// <summary>
/// Plain data holder for one float and two strings, with no behaviour.
/// </summary>
public class Itemdrop
{
    public float rollUnder;
    public string name;
    public string message;
}
