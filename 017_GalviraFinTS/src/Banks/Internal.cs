/*
 * Defines record type tags for the banks file, whose masks split a tag word at 0xF000 and 0x0FFF,
 * and the server flag bits.
 */
using System;

namespace Galvira.FinTS.Banks
{
	internal enum FinBanksRecordTag : ushort
	{
		String      = 0x0000,
		Bank        = 0x8000,
		Server      = 0x9000,

		TypeMask    = 0xF000,
		LengthMask  = 0x0FFF
	} // enum



	[Flags]
	public enum FinBanksServerFlags
	{
		None                = 0x0000,
		PIN1                = 0x0001,
		PIN2                = 0x0002,
		DDV1                = 0x0100,
		DDV2                = 0x0200
	} // flags
}
