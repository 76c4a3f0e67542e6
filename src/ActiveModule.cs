/// <summary>
/// Home is the room under the name the thief event uses.
/// </summary>
public enum ActiveModule { Room, Outside, Path, Ship, Space, Home = Room }
