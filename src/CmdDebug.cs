using System;

namespace LANNOTRA
{
	/// <summary>
	/// What one command sent to the module and what it got back.
	/// </summary>
	public class CmdDebug
	{
		public string cmdName;
		/// <summary>
		/// Stays empty until SendCmd runs. received then holds the reply without its CR, or the
		/// exception message.
		/// </summary>
		public string sent = String.Empty;
		public string received = String.Empty;

		public CmdDebug(string name)
		{
			cmdName = name;
		}
	}
}
