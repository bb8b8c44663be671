/*
 * Holds an integer input value and reports it as a float through the -1 to 1 target range passed
 * to ValueInNewRange, using either an absolute calibration or an optional relative range. The
 * static factories choose which constructor runs and whether the axis counts as calibrated.
 * SetValue and Advance store the raw value together with its time. The CalibratedValue getter
 * reads that time for its timeout reset.
 */
using Rewired;
using Rewired.Utils;

internal class CalibratedAxis : InputElementBase {
    public readonly AxisCalibration Range;
    private readonly AxisRange relativeRange;
    private bool isCalibrated;
    private double lastUpdateTime;

    public bool IsCalibrated {
        get { return this.isCalibrated; }
        set { this.isCalibrated = value; }
    }
    public float CalibratedValue {
        get {
            if(this.Range.IsAbsolute) {
                // A raw value exactly at the calibrated rest point returns 0 directly instead of
                // going through the rescale.
                if(this.CurrentValue == this.Range.Zero) return 0f;
                return MathTools.ValueInNewRange((float)this.CurrentValue, (float)this.Range.Min, (float)this.Range.Max, -1f, 1f);
            }
            // An axis that is uncalibrated or has no relative range returns the raw integer
            // unscaled.
            if(!this.isCalibrated || this.relativeRange == null) return this.CurrentValue;
            // Once no update has arrived for longer than Timeout, the stored value is reset to
            // Zero, so the getter itself changes state and the axis returns to rest.
            if(this.relativeRange.Timeout > 0f && ReInput.realTime > this.lastUpdateTime + this.relativeRange.Timeout) {
                this.CurrentValue = this.relativeRange.Zero;
            }
            return MathTools.ValueInNewRange((float)this.CurrentValue, (float)this.relativeRange.Minimum, (float)this.relativeRange.Maximum, -1f, 1f);
        }
    }

    /// <summary>
    /// Stamping time here makes any timeout count from construction; a zero value leaves IsStarted
    /// false.
    /// </summary>
    private CalibratedAxis(int keyCode, AxisRange relativeRange = null) : base(keyCode) {
        this.Range = AxisCalibration.CreateEmpty();
        this.relativeRange = relativeRange;
        this.SetValue(0, ReInput.realTime);
    }
    private CalibratedAxis(int keyCode, AxisState absoluteState) : base(keyCode) {
        this.Range = (AxisCalibration)absoluteState;
        this.SetValue(absoluteState.Value, ReInput.realTime);
    }

    public void SetValue(int value, double time) {
        this.CurrentValue = value;
        this.lastUpdateTime = time;
        // IsStarted latches: only a nonzero value sets it, and nothing here clears it.
        if(!this.IsStarted && value != 0) this.IsStarted = true;
    }
    public void Advance(int delta, double time) {
        // Adds the delta to the stored value, for example 5 with delta -2 stores 3 and refreshes
        // the update time.
        this.SetValue(this.CurrentValue + delta, time);
    }

    public static CalibratedAxis CreateDefault(int keyCode) {
        // The cast selects the AxisRange constructor rather than the AxisState one.
        return new CalibratedAxis(keyCode, (AxisRange)null);
    }
    public static CalibratedAxis CreateCalibrated(int keyCode, AxisRange range) {
        CalibratedAxis axis = new CalibratedAxis(keyCode, range);
        // Set after construction because the constructor itself never marks the axis calibrated.
        axis.isCalibrated = true;
        return axis;
    }
    public static CalibratedAxis CreateFromAbsolute(int keyCode, AxisState state) {
        return new CalibratedAxis(keyCode, state);
    }
}
