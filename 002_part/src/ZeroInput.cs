/// <summary>
/// Input element with code 0 that never sets a value itself.
/// </summary>
internal class ZeroInput : InputElementBase
{
	public ZeroInput()
		: base(0)
	{
	}
}
