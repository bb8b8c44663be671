/// <summary>
/// Base for input elements: stores a key code, a protected raw value and a started flag, exposed
/// read-only through Value and Started.
/// </summary>
internal abstract class InputElementBase {
    public readonly int KeyCode;
    protected int CurrentValue;
    protected bool IsStarted;

    public int Value {
        get { return this.CurrentValue; }
    }
    public bool Started {
        get { return this.IsStarted; }
    }
    public InputElementBase(int keyCode) {
        this.KeyCode = keyCode;
    }
}
