// Stand-in for the Sinch voice SDK (Com.Sinch.Android.Rtc): a client started for one user, that calls other
// users and hears the calls coming in for its user. Nobody is on the other end here: a placed call rings and
// is answered after a moment, and the host program rings the started client with a call (SinchClient.Ring).
// Changes of a call's state come on the main thread.
using System;
using Android.Host;

namespace Com.Sinch.Android.Rtc
{
	public enum CallState { Initiating, Progressing, Established, Ended }

	public class Call
	{
		internal Call(string remoteUserId, bool incoming)
		{
			CallId = Guid.NewGuid().ToString();
			RemoteUserId = remoteUserId;
			Incoming = incoming;
			State = incoming ? CallState.Progressing : CallState.Initiating;
		}

		public string CallId { get; }
		public string RemoteUserId { get; }
		public bool Incoming { get; }
		public CallState State { get; private set; }

		public event Action<Call> StateChanged;

		/// <summary>Takes an incoming call that is still ringing.</summary>
		public void Answer()
		{
			if (Incoming && State == CallState.Progressing)
				Set(CallState.Established);
		}

		public void Hangup()
		{
			Set(CallState.Ended);
		}

		/// <summary>An ended call stays ended.</summary>
		internal void Set(CallState state)
		{
			if (State == CallState.Ended || State == state)
				return;
			State = state;
			StateChanged?.Invoke(this);
		}
	}

	public class SinchClient
	{
		/// <summary>The client listening for calls on this device.</summary>
		static SinchClient started;

		public SinchClient(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; }

		public event Action<Call> IncomingCall;

		public void Start()
		{
			started = this;
		}

		public void Terminate()
		{
			if (started == this)
				started = null;
		}

		/// <summary>The other user's phone rings after half a second and they answer after two.</summary>
		public Call CallUser(string remoteUserId)
		{
			if (started != this)
				throw new InvalidOperationException("the client is not started");
			var call = new Call(remoteUserId, false);
			Device.Post(() => call.Set(CallState.Progressing), 500);
			Device.Post(() => call.Set(CallState.Established), 2000);
			return call;
		}

		/// <summary>The host: remoteUserId calls the started client's user; false when no client is started.</summary>
		public static bool Ring(string remoteUserId)
		{
			if (started == null)
				return false;
			started.IncomingCall?.Invoke(new Call(remoteUserId, true));
			return true;
		}
	}
}
