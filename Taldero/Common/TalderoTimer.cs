/*
 * Runs a callback once per fixed delay on an async loop until paused; Start increments a run
 * counter that each loop compares against its own.
 */
using System;
using System.Threading.Tasks;
namespace Taldero.Common
{
	public class TalderoTimer
	{
		public bool IsOnPause => !alive;

		private int intervalMillis;

		private Action onInterval;

		private bool alive;

		private int run;

		public TalderoTimer(int intervalMillis, Action onInterval)
		{
			this.intervalMillis = intervalMillis;
			this.onInterval = onInterval;
		}

		public void Start()
		{
			alive = true;
			DoWork(++run);
		}

		private async void DoWork(int thisRun)
		{
			// A later Start replaces this loop, so one loop runs at a time.
			while (alive && thisRun == run)
			{
				await Task.Delay(intervalMillis);

                // Checked again after the delay so a Pause or Start made during the wait skips the
                // pending call.
                if (alive && thisRun == run)
                    onInterval?.Invoke();
            }
		}

		public void Pause()
		{
			alive = false;
		}
	}
}
