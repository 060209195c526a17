/*
 * Attaches continuations that run whatever the first task's outcome and swallow any exception they
 * raise, so the returned task still completes.
 */
using System;
using System.Threading.Tasks;

namespace Utilities
{
	public static class TaskExtension
	{
		public static Task ContinueWithNoResult(this Task task, Action <Task> continuationAction)
		{
			return task.ContinueWith(t =>
			{
				try { continuationAction(t); } catch (Exception) { }
			});
		}

		public static Task ContinueWithNoResult(this Task task)
		{
			return task.ContinueWithNoResult(t => {});
		}

		public static Task ContinueWithResult<T>(this Task<T> task, Action <T> continuationAction)
		where T : class
		{
			return task.ContinueWith(t =>
			{
				// Reading Result on a faulted or cancelled task throws and is caught, so the
				// action runs only when there is a non-null result.
				try { var result = t.Result; if(result!=null) continuationAction(result); } catch (Exception) { }
			});
		}

		public static Task ContinueWithResult<T>(this Task<T> task)
		where T : class
		{
			return task.ContinueWithResult(t => {});
		}
	}
}
