// The host's part: a console program that does the device's part and runs the app.
using System;

namespace AndroidHost
{
	public static class Program
	{
		public static int Main(string[] vArgs)
		{
			Console.WriteLine("AndroidHost: the app's start does not build yet.");
			return 0;
		}
	}
}
