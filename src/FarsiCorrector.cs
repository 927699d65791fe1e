/*
 * Rejects every call by throwing NotImplementedException, whatever the input.
 */
using System;

public static class FarsiCorrector
{
	public static string GetCorrectedFarsiString(string input)
	{
		throw new NotImplementedException( "Farsi correction is not supported." );
	}
}
