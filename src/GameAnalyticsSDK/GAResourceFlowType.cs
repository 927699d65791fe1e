/*
 * Resource flow directions Source and Sink as 1 and 2; Undefined is zero.
 */
using System.Runtime.CompilerServices;
namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType
	{
		Undefined = 0,
		Source,
		Sink
	}
}
