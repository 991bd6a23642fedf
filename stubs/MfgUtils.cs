// Stand-in for the outside manufacturing utilities (logging and small helpers) the drivers call;
// they can't be had here. Only the members the drivers call are written.
using System;
using System.Diagnostics;
using System.Threading;

namespace Agilent.Apa.MfgTools.MfgUtils
{
	public enum LogVerbosityEnum { HIGH, ERROR, RESTRICTED, AGGRESSIVE, Summary, Debug, Any }

	public static class LoggingUtils
	{
		public static void WriteTextBasedOnVerbosity(LogVerbosityEnum level, string text)
		{
			Trace.WriteLine(level + ": " + text);
		}

		public static void WriteTextBasedOnVerbosity(LogVerbosityEnum level, string text, int width)
		{
			WriteTextBasedOnVerbosity(level, text.PadRight(width));
		}

		public static void logErrorMessage(string source, string message)
		{
			Trace.WriteLine("ERROR " + source + ": " + message);
		}
	}

	public static class MiscUtils
	{
		public static void sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		public static double clip(double value, double min, double max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		/// <summary>
		/// True when firmware revision rev is later than reference: dot-separated fields are
		/// compared in order, as numbers where both are numbers, else as text.
		/// </summary>
		public static bool FwRevAfter(string rev, string reference)
		{
			string[] revFields = rev.Split('.');
			string[] refFields = reference.Split('.');
			for (int i = 0; i < Math.Min(revFields.Length, refFields.Length); i++)
			{
				int revNumber, refNumber;
				int order = int.TryParse(revFields[i], out revNumber) && int.TryParse(refFields[i], out refNumber)
					? revNumber.CompareTo(refNumber)
					: string.CompareOrdinal(revFields[i], refFields[i]);
				if (order != 0) return order > 0;
			}
			return revFields.Length > refFields.Length;
		}
	}
}
