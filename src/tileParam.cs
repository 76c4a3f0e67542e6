/// <summary>
/// Plain data holder for two string fields, with no behaviour of its own.
/// </summary>
public class tileParam
{
    public string scene;
    public string label;
}
