using System;

internal class JoystickEntry {
    public string DisplayName;
    public readonly ControllerStrings Strings;
    public readonly ButtonStates Layout;
    public string Description;
    public string IdentitySuffix;
    public string SerialNumber;
    public string FirmwareVersion;
    public string IdentityName;
    public string ProductName;
    public string ManufacturerName;
    public bool IsVirtual;
    public bool UsesLegacyMapping;
    public string ClassName;
    public string DevicePath;
    public string InstanceId;
    public int VendorId;
    public int ProductId;
    public string ProfileName;
    public string HardwareRevision;
    public string KeyLayoutName;
    public Rewired.PidVid VendorProductId;
    public Guid IdentityHash;

    public JoystickEntry() {
        this.Strings = new ControllerStrings();
        this.Layout = new ButtonStates();
    }
    public void InitializeIdentity() {
        // PidVid takes the product number first, then the vendor number; both are cut to 16 bits,
        // so values above 65535 lose their high bits.
        this.VendorProductId = new Rewired.PidVid((ushort)this.ProductId, (ushort)this.VendorId);
        string identity = this.IdentityName;
        // The suffix is appended only when non-empty, so a null or empty suffix gives the same
        // hash as the bare identity name.
        if(!string.IsNullOrEmpty(this.IdentitySuffix)) identity = this.IdentityName + this.IdentitySuffix;
        this.IdentityHash = Rewired.Utils.MiscTools.CreateGuidHashSHA1(identity);
    }
    /// <summary>
    /// Compares vendor, product, hardware revision, legacy-mapping flag and identity name only;
    /// display strings, serial number, path and instance id may differ between equivalent entries.
    /// </summary>
    public bool IsEquivalentTo(JoystickEntry entry) {
        if(entry == null) return false;
        if(this.VendorId != entry.VendorId) return false;
        if(this.ProductId != entry.ProductId) return false;
        if(this.HardwareRevision != entry.HardwareRevision) return false;
        if(this.UsesLegacyMapping != entry.UsesLegacyMapping) return false;
        if(this.IdentityName != entry.IdentityName) return false;
        return true;
    }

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
