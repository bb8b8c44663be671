/// <summary>
/// Holds an integer range with a zero point and a float timeout; Minimum and Maximum stay
/// int.MinValue unless the four-argument constructor sets them.
/// </summary>
internal class AxisRange
{
    public int Zero;
    public float Timeout;
    public int Minimum = int.MinValue;
    public int Maximum = int.MinValue;

    public AxisRange()
    {
    }

    public AxisRange(int minimum, int maximum, int zero, float timeout)
    {
        this.Minimum = minimum;
        this.Maximum = maximum;
        this.Zero = zero;
        this.Timeout = timeout;
    }
}
