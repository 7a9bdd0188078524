/*
 * Fixed numeric result codes, from zero for success to four for continue.
 */
namespace Galvira.BankingForms
{
	public enum GrabPaymtResultCode
	{
		Success						= 0,
		Failure						= 1,
		Cancelled					= 2,
		RetryPermission				= 3,
		Continue					= 4,
	}
}
