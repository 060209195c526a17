/*
 * Logging contract with three levels, debug, info and critical, each taking one string.
 */
using static Utilities.EnumExtension;

namespace Taldero.Common 
{
	public interface ITalderoLog
	{
		void Debug(string str);
		void Info(string str);
		void Critical(string str);
	}
}
