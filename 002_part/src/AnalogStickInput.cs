/*
 * Tracks a two-axis analog stick: X lives in the inherited CurrentValue and Y in its own field,
 * each set through UpdateAxis by axis index. The constructor zeroes both axes, then opens a
 * one-second window, measured in unscaled time, during which every update is dropped. Angle turns
 * the current X and Y into a direction in hundredths of a degree.
 */
using System;
using Rewired;

internal class AnalogStickInput : InputElementBase
{
	private const float StartupDelaySeconds = 1f;

	public readonly int KeyCodeY;

	private int yValue;

	private AxisCalibration calibrationX;

	private AxisCalibration calibrationY;

	private double ignoreUntilTime;

	private bool isIgnoringInput;

	public int X => CurrentValue;

	public int Y => yValue;

	public void GetDebugText(out string xText, out string yText)
	{
		xText = " Value: " + CurrentValue + " " + calibrationX;
		yText = " Value: " + yValue + " " + calibrationY;
	}

	public int Angle
	{
		get
		{
			if (CurrentValue == 0 && yValue == 0)
			{
				return -1;
			}
			// Negating Y puts 0 degrees at negative Y and 90 at positive X. For example, X=1 and
			// Y=0 gives 9000, and X=-1 and Y=0 gives -90, which wraps to 27000. The cast truncates
			// before the wrap.
			int degrees = (int)(Math.Atan2(CurrentValue, yValue * -1f) * 180.0 / Math.PI);
			if (degrees < 0)
			{
				degrees += 360;
			}
			return degrees * 100;
		}
	}

	public AnalogStickInput(int keyCodeX, int keyCodeY, AxisState absInfoX, AxisState absInfoY)
		: base(keyCodeX)
	{
		KeyCodeY = keyCodeY;
		calibrationX = absInfoX;
		calibrationY = absInfoY;
		double realTime = ReInput.realTime;
		// These calls run before isIgnoringInput is set, so both axes really are written to zero
		// here.
		UpdateAxis(0, 0, realTime);
		UpdateAxis(0, 1, realTime);
		ignoreUntilTime = ReInput.time.unscaledTime + StartupDelaySeconds;
		isIgnoringInput = true;
	}

	public void UpdateAxis(int value, int axis, double time)
	{
		if (isIgnoringInput)
		{
			if (!(ReInput.time.unscaledTime > ignoreUntilTime))
			{
				return;
			}
			isIgnoringInput = false;
		}
		// IsStarted latches on the first nonzero value on either axis and is never cleared.
		if (!IsStarted && value != 0)
		{
			IsStarted = true;
		}
		if (axis == 0)
		{
			CurrentValue = value;
		}
		else
		{
			yValue = value;
		}
	}
}
