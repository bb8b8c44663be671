/// <summary>
/// Stores one axis's range data (min, max, fuzz, flat, resolution) and works out its resting Zero
/// value. The empty form is marked non-absolute, and an AxisState converts implicitly into the
/// absolute form. A null source converts to null.
/// </summary>
internal class AxisCalibration
{
	public readonly bool IsAbsolute;

	public readonly int Min;

	public readonly int Max;

	public int Fuzz;

	public int Flat;

	public readonly int Resolution;

	public readonly int Zero;

	public static AxisCalibration Create(int min, int max, int fuzz, int flat, int resolution)
	{
		return new AxisCalibration(min, max, fuzz, flat, resolution);
	}

	public static AxisCalibration CreateEmpty()
	{
		return new AxisCalibration();
	}

	private AxisCalibration()
	{
		IsAbsolute = false;
	}

	private AxisCalibration(int min, int max, int fuzz, int flat, int resolution)
	{
		IsAbsolute = true;
		Min = min;
		Max = max;
		Fuzz = fuzz;
		Flat = flat;
		Resolution = resolution;
		// Only the locals are replaced, so Min and Max still report the values passed in.
		if (min >= max)
		{
			min = -32768;
			max = 32767;
		}
		// With a positive-only range, the midpoint is used: 0..255 gives Zero=128. A range with no
		// positive max gives 0.
		if (min >= 0 || max <= 0)
		{
			if (min >= max || max <= 0)
			{
				Zero = 0;
			}
			else
			{
				Zero = (max + 1) / 2;
			}
		}
		else
		{
			// With a range that spans zero, for example -32768..32767 gives 0 and -10..20 gives
			// 11.
			Zero = max + 1 + min;
		}
	}

	public override string ToString()
	{
		if (IsAbsolute)
		{
			return "isAbsolute: " + IsAbsolute + " Min: " + Min + " Max: " + Max + " Zero: " + Zero + " Fuzz: " + Fuzz + " Flat: " + Flat + " Res: " + Resolution;
		}
		return "isAbsolute: " + IsAbsolute;
	}

	public static implicit operator AxisCalibration(AxisState source)
	{
		if (source == null)
		{
			return null;
		}
		return Create(source.Minimum, source.Maximum, source.Fuzz, source.Flat, source.Resolution);
	}
}
