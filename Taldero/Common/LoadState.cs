/*
 * Load-progress states, where the last five members are aliases sharing earlier members' numeric
 * values.
 */
namespace Taldero.Common
{
	public enum LoadState
	{
		Idle,
		Loading,
		Loaded,
		NotFound,
		Error,
		Found,
		NoData = Idle,
		NotLoaded = NotFound,
		Failure = Error,
		Missing = NotFound,
		NotProvided = Idle
	}
}
