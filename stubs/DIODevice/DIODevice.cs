// Stand-in for the LAN DI module, a device that is not rebuilt here: a TCP server on 127.0.0.1
// that keeps a high-latch and a low-latch mask, answers $AAL1 and $AAL0 from them, $AAC by
// clearing both and ?AA to anything else, and prints each command with its reply.
// Usage: DIODevice.exe PORT HIGH LOW	(masks in hex, e.g. 5020 05 0A)
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LANNOTRA
{
	public class DIODevice
	{
		public uint highLatch;
		public uint lowLatch;
		private string address = "01";	// AA
		private TcpListener listener;

		public DIODevice(int port, uint high, uint low)
		{
			highLatch = high;
			lowLatch = low;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
		}

		public int port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public static void Main(string[] args)
		{
			DIODevice device = new DIODevice(int.Parse(args[0]), Convert.ToUInt32(args[1], 16), Convert.ToUInt32(args[2], 16));
			Console.WriteLine("DIODevice on 127.0.0.1:" + device.port);
			device.Serve();
		}

		// one connection at a time, commands ended by CR until the client closes
		public void Serve()
		{
			while (true)
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					StringBuilder cmd = new StringBuilder();
					int b;
					while ((b = stream.ReadByte()) >= 0)
					{
						if (b != 0x0D)
						{
							cmd.Append((char)b);
							continue;
						}
						string reply = Answer(cmd.ToString());
						Console.WriteLine(cmd + " -> " + reply);
						Byte[] data = Encoding.ASCII.GetBytes(reply + "\r");
						stream.Write(data, 0, data.Length);
						cmd.Length = 0;
					}
				}
			}
		}

		private string Answer(string cmd)
		{
			if (cmd == "$" + address + "L1")
				return "!" + highLatch.ToString("X2");
			if (cmd == "$" + address + "L0")
				return "!" + lowLatch.ToString("X2");
			if (cmd != "$" + address + "C")
				return "?" + address;
			highLatch = 0;
			lowLatch = 0;
			return "!" + address;
		}
	}
}
