/// <summary>
/// type is "g" (goods), "w" (weapons) or "a" (ammunition).
/// </summary>
public class storeParam
{
    public string store;
    public string type;
}
