/*
 * Routes static debug, info and critical messages to a settable log, which by default discards
 * every message.
 */
using Taldero.Common;

namespace Taldero
{
	internal class Log : ITalderoLog
	{
		public void Debug(string str) { }

		public void Info(string str) { }

		public void Critical(string str) { }
	}

	public static class Diagnostic
    {
		public static void Debug(string str) => Log.Debug(str);
		public static void Info(string str) => Log.Info(str);
		public static void Critical(string str) => Log.Critical(str);

		public static ITalderoLog Log { get;set; } = new Log();
	}
}
