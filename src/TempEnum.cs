/// <summary>
/// The names are string keys: "the room is {0}" shows them.
/// </summary>
public enum TempEnum { freezing, cold, mild, warm, hot }
