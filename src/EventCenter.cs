using System;

namespace LANNOTRA
{
	/// <summary>
	/// Hands messages of the controls to whatever the host subscribed.
	/// </summary>
	public static class EventCenter
	{
		public static event Action<string, string> Raised;	// (message, source)

		public static void Raise(string message, string source)
		{
			// Copied first, so a handler removed on another thread between the test and the call
			// cannot cause a null call.
			Action<string, string> handler = Raised;
			if (handler != null)
				handler(message, source);
		}
	}
}
