/// <summary>
/// The room events test for the Fabricator, which is the room.
/// </summary>
public static class Modules
{
    public const ActiveModule Fabricator = ActiveModule.Room;
}
