// Stand-in for the maker's FinModel server (which can't be had here): it offers none of its services.
using System;

namespace Galvira.FinModelClient
{
	/// <summary>
	///  Client of the maker's FinModel server; that server can't be had here, so the client
	///  offers none of its services.
	/// </summary>
	public class FimService
	{
	}

	/// <summary>
	///  The maker's account ping service: not available without its server.
	/// </summary>
	public static class FimPingAcctsService
	{
		public static bool IsAvailable
		{
			get { return false; }
		}
	}
}
