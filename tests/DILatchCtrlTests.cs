/*
 * Tests DILatchCtrl against a DIODevice on loopback. Each test starts its own device on a free
 * port and points a CIO at it. Results are read back through the control's children, found by name
 * (position, text, back color), or through the device's latch masks. Protocol tests call
 * DIOProtocol directly with a closed port or a wrong module address.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LANNOTRA
{
	public class DILatchCtrlTests
	{
		/// <summary>
		/// AssertLit expects this dark green on channels whose bit is clear.
		/// </summary>
		static Color offColor = Color.FromArgb(0, 64, 0);

		// the stand-in module on a free port, serving in the background
		static DIODevice StartDevice(uint high, uint low)
		{
			// Port 0 lets the listener take any free port, read back through device.port.
			DIODevice device = new DIODevice(0, high, low);
			Thread serve = new Thread(device.Serve);
			// Serve never returns, so a background thread keeps it from holding the test process
			// open.
			serve.IsBackground = true;
			serve.Start();
			return device;
		}

		static CIO NewIO(int port, int diCh)
		{
			CIO io = new CIO("127.0.0.1", port);
			io.module.diCh = diCh;
			return io;
		}

		static Control Find(Control ctrl, string name)
		{
			// Searches direct children only; a missing name throws IndexOutOfRangeException.
			return ctrl.Controls.Find(name, false)[0];
		}

		// each of the 8 channels is Lime where its bit is set in the mask, dark green where not
		static void AssertLit(DILatchCtrl ctrl, int high, int low)
		{
			for (int i = 0; i < 8; i++)
			{
				// With high 0x05, bits 0 and 2 are set, so DIH_Latch0 and DIH_Latch2 must be Lime
				// and the other six offColor.
				Assert.Equal((high >> i & 1) == 1 ? Color.Lime : offColor, Find(ctrl, "DIH_Latch" + i).BackColor);
				Assert.Equal((low >> i & 1) == 1 ? Color.Lime : offColor, Find(ctrl, "DIL_Latch" + i).BackColor);
			}
		}

		[Fact]
		public void LayoutPutsFourChannelsBesideTitlesAndMoreInRowsOfEight()
		{
			// With the second argument true the control sends nothing, as
			// OfflineControlSendsNothing checks, so port 1 is never dialed.
			DILatchCtrl four = new DILatchCtrl(NewIO(1, 4), true);
			Control hiTitle = Find(four, "lbHiLatchDI"), loTitle = Find(four, "lbLoLatchDI"), button = Find(four, "btnClrLatch");
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal("CH:0" + i, Find(four, "DIH_Latch" + i).Text);
				Assert.Equal(hiTitle.Top, Find(four, "DIH_Latch" + i).Top);
				Assert.Equal(loTitle.Top, Find(four, "DIL_Latch" + i).Top);
			}
			// With four channels each title and its channels share one row, and the rows stack
			// above the button.
			Assert.True(loTitle.Top > hiTitle.Bottom && button.Top > loTitle.Bottom && four.Height > button.Bottom);

			DILatchCtrl sixteen = new DILatchCtrl(NewIO(1, 16), true);
			Control hi0 = Find(sixteen, "DIH_Latch0"), hi8 = Find(sixteen, "DIH_Latch8"), lo0 = Find(sixteen, "DIL_Latch0");
			Assert.True(hi0.Top > Find(sixteen, "lbHiLatchDI").Bottom);
			Assert.Equal(hi0.Top, Find(sixteen, "DIH_Latch7").Top);
			Assert.Equal(hi0.Left, hi8.Left);
			// Sixteen channels wrap into rows of eight below each title, channel 8 directly under
			// channel 0.
			Assert.True(hi8.Top > hi0.Bottom && Find(sixteen, "lbLoLatchDI").Top > Find(sixteen, "DIH_Latch15").Bottom);
			Assert.Equal(hi8.Left, Find(sixteen, "DIL_Latch8").Left);
			Assert.True(Find(sixteen, "DIL_Latch15").Top > lo0.Bottom && Find(sixteen, "btnClrLatch").Top > Find(sixteen, "DIL_Latch15").Bottom);
			Assert.True(sixteen.Height > Find(sixteen, "btnClrLatch").Bottom && sixteen.Width >= Find(sixteen, "DIL_Latch7").Right);
		}

		[Fact]
		public void UpdateLightsLatchedChannels()
		{
			DILatchCtrl ctrl = new DILatchCtrl(NewIO(StartDevice(0x05, 0x0A).port, 8), false);
			ctrl.UpdateDILatch();
			AssertLit(ctrl, 0x05, 0x0A);	// high CH:00, CH:02; low CH:01, CH:03
		}

		[Fact]
		public void ClearButtonClearsModuleLatches()
		{
			DIODevice device = StartDevice(0x05, 0x0A);
			DILatchCtrl ctrl = new DILatchCtrl(NewIO(device.port, 8), false);
			ctrl.UpdateDILatch();
			((Button)Find(ctrl, "btnClrLatch")).PerformClick();
			// The click sends $01C, which makes the device zero both masks; the OR is 0 only when
			// both are.
			Assert.Equal(0u, device.highLatch | device.lowLatch);
			ctrl.UpdateDILatch();
			AssertLit(ctrl, 0, 0);
		}

		[Fact]
		public void OfflineControlSendsNothing()
		{
			DIODevice device = StartDevice(0x05, 0x0A);
			DILatchCtrl ctrl = new DILatchCtrl(NewIO(device.port, 8), true);
			ctrl.UpdateDILatch();
			((Button)Find(ctrl, "btnClrLatch")).PerformClick();
			Assert.Equal(0x05u, device.highLatch);
			Assert.Equal(0x0Au, device.lowLatch);
			Assert.Equal(Color.DarkGreen, Find(ctrl, "DIH_Latch0").BackColor);
			Assert.Equal(Color.DarkGreen, Find(ctrl, "DIL_Latch1").BackColor);
		}

		[Fact]
		public void InitDIFailureIsRaisedThroughEventCenter()
		{
			string got = null;
			Action<string, string> listener = (message, source) => got = source;
			EventCenter.Raised += listener;
			try
			{
				// A control built with diCh 0 is expected to raise its failure with "InitDI failed
				// " as the source.
				new DILatchCtrl(NewIO(1, 0), true);
			}
			finally
			{
				EventCenter.Raised -= listener;
			}
			Assert.Equal("InitDI failed ", got);
		}

		[Fact]
		public void UnreachableModuleGivesNegativeStatusAndNoException()
		{
			// Starting and then stopping a listener yields a port nothing listens on, so SendCmd
			// fails to connect and returns ERR_CONNECT.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			CIO io = NewIO(((IPEndPoint)closed.LocalEndpoint).Port, 8);
			closed.Stop();
			CmdDebug cmdDebug = new CmdDebug("DIHiLatch");
			uint channels = 0;

			Assert.True(DIOProtocol.ReadDILatch(io, ref cmdDebug, 1, ref channels, new Byte[8]) < 0);
			Assert.True(DIOProtocol.ClearDILatch(io, ref cmdDebug) < 0);
			new DILatchCtrl(io, false).UpdateDILatch();
		}

		[Fact]
		public void RefusedCommandGivesNegativeStatusAndLeavesPins()
		{
			CIO io = NewIO(StartDevice(0x05, 0x0A).port, 8);
			// $02L1 does not match the device's 01 commands, so it replies ?01; ReadDILatch
			// rejects that because it does not start with '!', and returns before writing pin.
			io.module.address = 2;	// the module is 01: it answers ?01
			CmdDebug cmdDebug = new CmdDebug("DIHiLatch");
			uint channels = 0;
			Byte[] pin = { 1, 0, 1, 0, 1, 0, 1, 0 };

			Assert.True(DIOProtocol.ReadDILatch(io, ref cmdDebug, 1, ref channels, pin) < 0);
			Assert.Equal("?01", cmdDebug.received);
			Assert.Equal(new Byte[] { 1, 0, 1, 0, 1, 0, 1, 0 }, pin);
			Assert.True(DIOProtocol.ClearDILatch(io, ref cmdDebug) < 0);
		}
	}
}
