// The host's part: shows a DILatchCtrl for the module at HOST:PORT and updates it twice a second.
// Usage: example.exe HOST PORT CHANNELS
using System;
using System.Windows.Forms;

namespace LANNOTRA
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			CIO io = new CIO(args[0], int.Parse(args[1]));
			// Must be set before DILatchCtrl is built, because the control lays its channels out
			// from diCh when it is constructed.
			io.module.diCh = int.Parse(args[2]);
			EventCenter.Raised += (message, source) => Console.WriteLine(source + message);

			// false makes the control talk to the module; true sends nothing.
			DILatchCtrl ctrl = new DILatchCtrl(io, false);
			Form form = new Form();
			form.Text = "DI Latch";
			form.ClientSize = ctrl.Size;
			form.Controls.Add(ctrl);

			Timer timer = new Timer();
			timer.Interval = 500;
			timer.Tick += delegate { ctrl.UpdateDILatch(); };
			timer.Start();
			Application.Run(form);
		}
	}
}
