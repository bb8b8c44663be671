internal class ButtonStates
{
    /// <summary>
    /// The number of effects the device holds at once, stored alongside fifteen force-feedback
    /// capability flags.
    /// </summary>
    public int EffectCount;

    public bool Sine;
    public bool Constant;
    public bool Square;
    public bool Triangle;
    public bool SawUp;
    public bool SawDown;
    public bool Ramp;
    public bool Spring;
    public bool Friction;
    public bool Damper;
    public bool Inertia;
    public bool Custom;
    public bool Gain;
    public bool Autocenter;
    public bool Rumble;

    public ButtonStates()
    {
    }
}
