/*
 * Races a task against a delay of timeoutSec seconds, returning the task's result if it finishes
 * first, or calling onTimeout and returning null.
 */
using System;
using System.Threading.Tasks;

namespace Utilities
{
  public class TalderoAwaitWithTimeout
  {
     public static async Task<T> AwaitWithTimeout<T>(Task<T> task, int timeoutSec, Action onTimeout)
        where T : class
     {
         // Task.Delay takes milliseconds, hence the factor of 1000. A timed-out task is left
         // running, not cancelled.
         if (await Task.WhenAny(task, Task.Delay(timeoutSec*1000)).ConfigureAwait(false) == task)
         {
             // The task has completed here, so Result does not block; a faulted task rethrows its
             // exception wrapped in an AggregateException.
             return task.Result;
         }
         else {
             // Operation timed out
             onTimeout();
             return null;
         }
         
     }
     
  }
}
