using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace LANNOTRA
{
	/// <summary>
	/// DIO commands of the LAN module: ASCII ended by CR, one TCP connection a command.
	/// </summary>
	public static class DIOProtocol
	{
		/// <summary>
		/// Both codes are negative, so callers only test status &lt; 0.
		/// </summary>
		private const short ERR_CONNECT = -1;	// module can't be reached or didn't answer
		private const short ERR_REPLY = -2;		// module refused the command (?AA) or answered out of form

		public static short ReadDILatch(CIO io, ref CmdDebug cmdDebug, int latchType, ref uint channels, Byte[] pin)
		{
			string reply;
			uint latched;
			short status = SendCmd(io, ref cmdDebug, "L" + latchType, out reply);

			if (status < 0)
				return status;
			// The reply must be ! followed by hex digits. For example, !05 gives 5, which sets
			// pins 0 and 2. More than 8 hex digits overflow uint and fail here. On failure, pin
			// and channels keep their old values.
			if (reply.Length < 2 || reply[0] != '!' || !uint.TryParse(reply.Substring(1), NumberStyles.AllowHexSpecifier, null, out latched))
				return ERR_REPLY;

			channels = latched;
			for (int i = 0; i < pin.Length; i++)
				pin[i] = (Byte)((latched >> i) & 0x01);	// bit i is channel i
			return 0;
		}

		public static short ClearDILatch(CIO io, ref CmdDebug cmdDebug)
		{
			string reply;
			short status = SendCmd(io, ref cmdDebug, "C", out reply);

			if (status < 0)
				return status;
			// A clear is acknowledged only by !AA, for example !01 for address 1. Anything else,
			// ?01 included, is ERR_REPLY.
			return reply == "!" + io.module.address.ToString("X2") ? (short)0 : ERR_REPLY;
		}

		// sends $AA + cmd + CR, reads the reply up to CR
		private static short SendCmd(CIO io, ref CmdDebug cmdDebug, string cmd, out string reply)
		{
			StringBuilder answer = new StringBuilder();
			int b;

			// Stored before connecting, so it shows the command even when the connection fails.
			cmdDebug.sent = "$" + io.module.address.ToString("X2") + cmd;
			reply = String.Empty;
			try
			{
				using (TcpClient client = new TcpClient(io.host, io.port))
				{
					// A silent module makes the read throw after 1 s, which returns ERR_CONNECT
					// below.
					client.ReceiveTimeout = 1000;
					NetworkStream stream = client.GetStream();
					Byte[] data = Encoding.ASCII.GetBytes(cmdDebug.sent + "\r");
					stream.Write(data, 0, data.Length);
					// Stops at CR or at end of stream, and the CR is not kept.
					while ((b = stream.ReadByte()) >= 0 && b != 0x0D)
						answer.Append((char)b);
				}
			}
			catch (Exception ex)
			{
				// Every failure ends here, from name lookup to a timed-out read. A partial answer
				// is dropped and reply stays empty.
				cmdDebug.received = ex.Message;
				return ERR_CONNECT;
			}
			reply = cmdDebug.received = answer.ToString();
			return 0;
		}
	}
}
