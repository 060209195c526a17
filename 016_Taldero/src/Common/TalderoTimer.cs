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

		public TalderoTimer(int intervalMillis, Action onInterval)
		{
			this.intervalMillis = intervalMillis;
			this.onInterval = onInterval;
		}

		public void Start()
		{
			alive = true;
			DoWork();
		}

		private async void DoWork()
		{
			while (alive)
			{
				// The first action runs one full interval after Start, never immediately.
				await Task.Delay(intervalMillis);

                // Checked again after the delay so a Pause during the wait cancels the pending
                // call.
                if (alive)
                    onInterval?.Invoke();
            }
		}

		public void Pause()
		{
			alive = false;
		}
	}
}
