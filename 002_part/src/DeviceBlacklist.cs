using System.Collections.Generic;

/// <summary>
/// Vendor and product pairs that enumeration skips. No pair is listed anywhere, so it starts empty.
/// </summary>
internal static class DeviceBlacklist
{
    private static HashSet<int> entries;

    public static void Initialize()
    {
        if (entries == null)
        {
            entries = new HashSet<int>();
        }
    }

    public static bool IsBlacklisted(ushort vendorId, ushort productId)
    {
        return entries != null && entries.Contains(vendorId << 16 | productId);
    }
}
