using System;
using System.Windows.Forms;

namespace moBlog
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main()
		{
            // Runs the home form on the main thread; the program exits when it closes.
            Application.Run(new frmHome());
		}
	}
}
