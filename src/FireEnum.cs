/// <summary>
/// The names are string keys: "the fire is {0}" shows them.
/// </summary>
public enum FireEnum { dead, smoldering, flickering, burning, roaring }
