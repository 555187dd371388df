using System;

namespace Nooj
{
	/// <summary>
	/// ConsoleLog: diagnostic messages, written to the error output.
	/// </summary>
	public class ConsoleLog
	{
		//------------------------------------------------------------------
		// ConsoleLog.WriteLog: never throws
		//------------------------------------------------------------------
		public static void WriteLog(string message)
		{
			try
			{
				Console.Error.WriteLine (message);
			}
			catch (Exception)
			{
			}
		}
	}
}
