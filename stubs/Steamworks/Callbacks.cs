// Stands in for the Steam client API's callbacks (Steamworks). With no Steam client no callback is
// ever posted; a call result set on an invalid call handle reports an I/O failure at once, as the
// callers' failure branches expect.
namespace Steamworks
{
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T> { func = func };
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate func;

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T> { func = func };
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null)
			{
				this.func = func;
			}
			if (hAPICall.m_SteamAPICall == SteamAPICall_t.Invalid.m_SteamAPICall && this.func != null)
			{
				this.func(default(T), true);
			}
		}
	}
}
