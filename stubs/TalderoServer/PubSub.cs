// Stand-in for the Taldero API server (not the real server): the server side of the PubSub channel
// transport that the PubnubApi stand-in uses (publish, and long-poll subscribe per channel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TalderoServer
{
	public sealed class PubSub
	{
		const int KeptPerChannel = 200;

		readonly object sync = new object ();
		readonly Dictionary<string, List<(long timetoken, string message)>> channels = new Dictionary<string, List<(long, string)>> ();
		/// <summary>Timetokens grow by one a message, from the start time, so a restarted server never goes back.</summary>
		long last = DateTime.UtcNow.Ticks;
		/// <summary>Completed and replaced on every publish, to wake the waiting subscribers.</summary>
		TaskCompletionSource<bool> published = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);

		public long Publish (string channel, string message)
		{
			TaskCompletionSource<bool> wake;
			long timetoken;
			lock (sync) {
				if (!channels.TryGetValue (channel, out var list))
					channels [channel] = list = new List<(long, string)> ();
				timetoken = ++last;
				list.Add ((timetoken, message));
				if (list.Count > KeptPerChannel)
					list.RemoveAt (0);
				wake = published;
				published = new TaskCompletionSource<bool> (TaskCreationOptions.RunContinuationsAsynchronously);
			}
			wake.SetResult (true);
			return timetoken;
		}

		/// <summary>
		/// The messages on the channel after the timetoken since, waiting up to wait for the first one.
		/// since 0 (or one this server never gave) means "from now": the current timetoken at once.
		/// </summary>
		public async Task<(long timetoken, List<string> messages)> Subscribe (string channel, long since, TimeSpan wait, CancellationToken cancel)
		{
			var deadline = DateTime.UtcNow + wait;
			while (true) {
				Task next;
				lock (sync) {
					if (since <= 0 || since > last)
						return (last, new List<string> ());
					var messages = channels.TryGetValue (channel, out var list) ? list.Where (m => m.timetoken > since).Select (m => m.message).ToList () : new List<string> ();
					if (messages.Count > 0 || DateTime.UtcNow >= deadline)
						return (last, messages);
					next = published.Task;
				}
				var left = deadline - DateTime.UtcNow;
				if (left > TimeSpan.Zero)
					await Task.WhenAny (next, Task.Delay (left, cancel));
				cancel.ThrowIfCancellationRequested ();
			}
		}
	}
}
