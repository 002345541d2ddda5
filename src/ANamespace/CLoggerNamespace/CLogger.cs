using System;


namespace ANamespace.CLoggerNamespace
{
	/// <summary>
	/// One log file a channel and a day, in the Log folder under the current directory; each
	/// Append opens, appends and closes the file, as AClass.EscribirLog does.
	/// </summary>
	public class CLogger
	{
		// Channel of the communications with the reader and the card
		public const string COMM = "COMM";

		public static void Append(string strLine, string strCanal)
		{
			string sDate = System.DateTime.Today.ToString("yyyy-MM-dd");
			System.IO.Directory.CreateDirectory("Log");
			System.IO.File.AppendAllText(System.IO.Path.Combine("Log", strCanal + sDate + ".txt"), System.DateTime.Now + ": " + strLine + Environment.NewLine);
		}
	}
}
