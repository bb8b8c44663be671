internal class ButtonStates
{
    /// <summary>
    /// Index stored alongside fifteen fixed flags.
    /// </summary>
    public int ButtonIndex;

    public bool Button1;
    public bool Button2;
    public bool Button3;
    public bool Button4;
    public bool Button5;
    public bool Button6;
    public bool Button7;
    public bool Button8;
    public bool Button9;
    public bool Button10;
    public bool Button11;
    public bool Button12;
    public bool Button13;
    public bool Button14;
    public bool Button15;

    public ButtonStates()
    {
    }
}
