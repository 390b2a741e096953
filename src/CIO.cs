using System;

namespace LANNOTRA
{
	/// <summary>
	/// The connection to one LAN module: where it is and what it is.
	/// </summary>
	public class CIO
	{
		public string host;		// module's IP or name, set by whoever creates it
		public int port;		// module's TCP port
		/// <summary>
		/// Created with the connection, so diCh and address can be set right after construction.
		/// </summary>
		public Module module = new Module();

		public CIO(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		/// <summary>
		/// The module's description.
		/// </summary>
		public class Module
		{
			public int diCh;		// number of DI channels
			/// <summary>
			/// Sent as two hex digits: 1 gives $01 and 26 gives $1A.
			/// </summary>
			public int address = 1;	// module address, AA of the commands
		}
	}
}
