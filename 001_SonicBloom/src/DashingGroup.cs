/// <summary>
/// An update group; PlayerChargingSystem runs in it.
/// </summary>
public class DashingGroup { }
