using _calnoTo.Clip;

namespace ClipLocalApi
{
	/// <summary>
	/// Clip Reformat Complete delegate
	/// </summary>
	public delegate void ClipReformatCompleteEventHandler(object _Sender, ClipReformatCompleteEventArgs _Event);

	/// <summary>
	/// Clip Reformat Percent Complete delegate
	/// </summary>
	public delegate void ClipReformatPercentCompleteEventHandler(object _Sender, ClipReformatPercentCompleteEventArgs _Event);
}
