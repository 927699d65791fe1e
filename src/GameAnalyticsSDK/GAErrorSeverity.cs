/*
 * Severity levels Debug through Critical, numbered 1 to 5; Undefined is zero.
 */
using System.Runtime.CompilerServices;
namespace GameAnalyticsSDK
{
	public enum GAErrorSeverity
	{
		Undefined = 0,
		Debug,
		Info,
		Warning,
		Error,
		Critical
	}
}
