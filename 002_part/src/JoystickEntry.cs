/*
 * Holds one joystick's device strings and ids, plus capability strings and force-feedback state.
 * InitializeIdentity must run after the id and name fields are filled, because it derives
 * VendorProductId and IdentityHash from them. IsEquivalentTo matches entries on a subset of
 * fields.
 */
using System;

internal class JoystickEntry {
    public string ParentSysPath;
    public readonly ControllerStrings Capabilities;
    public readonly ButtonStates ForceFeedback;
    public string SysPath;
    public string IdentitySuffix;
    public string SysNum;
    public string DevNode;
    public string IdentityName;
    public string DevType;
    public string Name;
    public bool IsInitialized;
    public bool IsBluetooth;
    public string BusType;
    public string BluetoothAddress;
    public string Version;
    public int VendorId;
    public int ProductId;
    public string Manufacturer;
    public string Product;
    public string SerialNumber;
    public Rewired.PidVid VendorProductId;
    public Guid IdentityHash;

    public JoystickEntry() {
        // Both are readonly references created once, but their contents stay mutable.
        this.Capabilities = new ControllerStrings();
        this.ForceFeedback = new ButtonStates();
    }
    public void InitializeIdentity() {
        // Product id goes first and vendor id second; casting to ushort drops high bits, so
        // 0x10001 becomes 1.
        this.VendorProductId = new Rewired.PidVid((ushort)this.ProductId, (ushort)this.VendorId);
        string identity = this.IdentityName;
        // A non-empty suffix is appended before hashing, e.g. name "Pad" with suffix "_2" hashes
        // "Pad_2".
        if(!string.IsNullOrEmpty(this.IdentitySuffix)) identity = this.IdentityName + this.IdentitySuffix;
        // The hash depends only on name and suffix, so equal strings always yield the same Guid.
        this.IdentityHash = Rewired.Utils.MiscTools.CreateGuidHashSHA1(identity);
    }
    /// <summary>
    /// Compares vendor, product id, product string, Bluetooth flag and identity name only; sysfs
    /// paths, serial number, address and version may differ between equivalent entries.
    /// </summary>
    public bool IsEquivalentTo(JoystickEntry entry) {
        // A null argument never matches.
        if(entry == null) return false;
        if(this.VendorId != entry.VendorId) return false;
        if(this.ProductId != entry.ProductId) return false;
        // String comparison is by value, so two null Product strings count as equal.
        if(this.Product != entry.Product) return false;
        if(this.IsBluetooth != entry.IsBluetooth) return false;
        if(this.IdentityName != entry.IdentityName) return false;
        return true;
    }

    /// <summary>
    /// One raw capability string per event category.
    /// </summary>
    public class ControllerStrings {
        public string AbsCapabilities;
        public string EvCapabilities;
        public string FfCapabilities;
        public string KeyCapabilities;
        public string LedCapabilities;
        public string MscCapabilities;
        public string RelCapabilities;
        public string SndCapabilities;
        public string SwCapabilities;
    }
}
