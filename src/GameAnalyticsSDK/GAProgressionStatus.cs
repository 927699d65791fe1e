/*
 * Progression states Start, Complete and Fail as 1 to 3; Undefined is zero.
 */
using System.Runtime.CompilerServices;
namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Undefined = 0,
		Start,
		Complete,
		Fail
	}
}
