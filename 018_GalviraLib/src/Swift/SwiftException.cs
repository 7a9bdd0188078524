using System;

namespace Galvira.Swift
{
	/// <summary>
	/// Thrown on SWIFT data that cannot be read.
	/// </summary>
	public class SwiftException : Exception
	{
		public SwiftException(string sMessage)
			: base(sMessage)
		{
		}
	}

	/// <summary>
	/// Reading options of a <see cref="SwiftReader"/>.
	/// </summary>
	[Flags]
	public enum SwiftOptions
	{
		// "@@" stands for a line break, as in the data of old FinTS (ISS) servers
		ISSBackwardsCompatible = 0x01,
		All = 0x7F
	}
}
