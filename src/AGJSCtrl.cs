namespace DORLERO
{
	/// <summary>
	/// A script control of the generated pages; the engine keeps an array of them.
	/// </summary>
	internal struct AGJSCtrl
	{
	}

	/// <summary>
	/// Holds the static functions that "function/Name/..." control conditions call.
	/// </summary>
	internal static class condition
	{
	}
}
