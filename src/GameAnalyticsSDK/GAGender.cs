/*
 * Gender values male and female as 1 and 2; Undefined is zero.
 */
using System.Runtime.CompilerServices;
namespace GameAnalyticsSDK
{
	public enum GAGender
	{
		Undefined = 0,
		male,
		female
	}
}
