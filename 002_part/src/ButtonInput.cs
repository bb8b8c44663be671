/*
 * Wraps one button: the raw integer goes to CurrentValue, and any value above zero feeds a pressed
 * flag into a single-slot loop set on the configured update loop.
 */
using Rewired;

internal class ButtonInput : InputElementBase
{
	private ButtonLoopSet buttonLoopSet;

	public bool IsPressed => buttonLoopSet.Current.effectiveValue[0];

	public ButtonInput(int keyCode, int initialValue)
		: base(keyCode)
	{
		buttonLoopSet = new ButtonLoopSet(ReInput.UserData.ConfigVars.updateLoop, 1);
		SetValue(initialValue, ReInput.realTime);
	}

	public void SetUpdateLoop(UpdateLoopType updateLoop)
	{
		buttonLoopSet.SetUpdateLoop(updateLoop);
	}

	public void ClearWasTrueThisFrame()
	{
		buttonLoopSet.Current.ClearWasTrueThisFrame();
	}

	public void SetValue(int value, double time)
	{
		CurrentValue = value;
		// IsStarted latches on the first positive value and is never cleared.
		if (!IsStarted && value > 0)
		{
			IsStarted = true;
		}
		buttonLoopSet.SetValue(0, value > 0, time);
	}
}
