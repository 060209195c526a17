// Stand-in for the PubNub C# SDK (PubnubApi), which no registry here serves: only the members
// that TalderoPubNub and PlatformPubnubLog call. Messages really travel: subscribe long-polls
// and publish posts to the PubSub paths of the server that TALDERO_SERVER names
// (GET /pubsub/subscribe?channel=C&since=N, POST /pubsub/publish?channel=C).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PubnubApi
{
	public enum PNReconnectionPolicy { NONE, LINEAR, EXPONENTIAL }

	public enum PNLogVerbosity { NONE, BODY }

	public enum PNOperationType { PNSubscribeOperation, PNUnsubscribeOperation, PNHeartbeatOperation, PNPublishOperation }

	public enum PNStatusCategory
	{
		PNConnectedCategory,
		PNReconnectedCategory,
		PNDisconnectedCategory,
		PNUnexpectedDisconnectCategory,
		PNAccessDeniedCategory,
		PNTimeoutCategory,
		PNNetworkIssuesCategory,
		PNAcknowledgmentCategory
	}

	public interface IPubnubLog
	{
		void WriteToLog(string logText);
	}

	public class PNConfiguration
	{
		public string SubscribeKey { get; set; }
		public string PublishKey { get; set; }
		public PNReconnectionPolicy ReconnectionPolicy { get; set; }
		public PNLogVerbosity LogVerbosity { get; set; }
		public IPubnubLog PubnubLog { get; set; }
	}

	public class PNStatus
	{
		public PNOperationType Operation { get; set; }
		public PNStatusCategory Category { get; set; }
		public bool Error { get; set; }
	}

	public class PNMessageResult<T>
	{
		public T Message { get; set; }
		public string Channel { get; set; }
		public long Timetoken { get; set; }
	}

	public class PNPresenceEventResult
	{
	}

	public class PNPublishResult
	{
		public long Timetoken { get; set; }
	}

	public class SubscribeCallbackExt
	{
		internal readonly Action<Pubnub, PNMessageResult<object>> message;
		internal readonly Action<Pubnub, PNPresenceEventResult> presence;
		internal readonly Action<Pubnub, PNStatus> status;

		public SubscribeCallbackExt(Action<Pubnub, PNMessageResult<object>> message, Action<Pubnub, PNPresenceEventResult> presence, Action<Pubnub, PNStatus> status)
		{
			this.message = message;
			this.presence = presence;
			this.status = status;
		}
	}

	public class PNPublishResultExt
	{
		internal readonly Action<PNPublishResult, PNStatus> callback;

		public PNPublishResultExt(Action<PNPublishResult, PNStatus> callback)
		{
			this.callback = callback;
		}
	}

	public class Pubnub
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(40) };
		readonly PNConfiguration config;
		readonly List<SubscribeCallbackExt> listeners = new List<SubscribeCallbackExt>();
		readonly Dictionary<string, CancellationTokenSource> channels = new Dictionary<string, CancellationTokenSource>();

		public Pubnub(PNConfiguration config)
		{
			this.config = config;
		}

		public void AddListener(SubscribeCallbackExt listener)
		{
			lock (listeners)
				listeners.Add(listener);
		}

		public SubscribeOperation<T> Subscribe<T>() => new SubscribeOperation<T>(this);

		public PublishOperation Publish() => new PublishOperation(this);

		public List<string> GetSubscribedChannels()
		{
			lock (channels)
				return channels.Keys.ToList();
		}

		public void UnsubscribeAll<T>()
		{
			List<CancellationTokenSource> stopped;
			lock (channels)
			{
				stopped = channels.Values.ToList();
				channels.Clear();
			}
			stopped.ForEach(c => c.Cancel());
			if (stopped.Count > 0)
				notify(PNOperationType.PNUnsubscribeOperation, PNStatusCategory.PNDisconnectedCategory, false);
		}

		static string server => Environment.GetEnvironmentVariable("TALDERO_SERVER")?.TrimEnd('/');

		/// <summary>
		/// Logs every body and error whenever a PubnubLog is set, whatever LogVerbosity says; the
		/// PubNub SDK writes nothing at NONE.
		/// </summary>
		void log(string text) => config.PubnubLog?.WriteToLog(text);

		void notify(PNOperationType operation, PNStatusCategory category, bool error)
		{
			var status = new PNStatus { Operation = operation, Category = category, Error = error };
			foreach (var listener in listenersNow())
				listener.status?.Invoke(this, status);
		}

		List<SubscribeCallbackExt> listenersNow()
		{
			lock (listeners)
				return listeners.ToList();
		}

		internal void subscribe(IEnumerable<string> names)
		{
			foreach (string channel in names)
			{
				var cts = new CancellationTokenSource();
				lock (channels)
				{
					if (channels.ContainsKey(channel))
						continue;
					channels[channel] = cts;
				}
				Task.Run(() => poll(channel, cts));
			}
		}

		/// <summary>
		/// Asks for the current timetoken, reports the subscription, then long-polls for what is
		/// published after it until unsubscribed or the server can't be reached.
		/// </summary>
		async Task poll(string channel, CancellationTokenSource cts)
		{
			long since = 0;
			bool connected = false;
			while (!cts.IsCancellationRequested)
			{
				try
				{
					if (server == null)
						throw new HttpRequestException("TALDERO_SERVER is not set");
					string url = $"{server}/pubsub/subscribe?channel={Uri.EscapeDataString(channel)}&since={since}";
					string body = await http.GetStringAsync(url, cts.Token).ConfigureAwait(false);
					log(body);
					using var reply = JsonDocument.Parse(body);
					since = reply.RootElement.GetProperty("timetoken").GetInt64();
					if (!connected)
					{
						connected = true;
						notify(PNOperationType.PNSubscribeOperation, PNStatusCategory.PNConnectedCategory, false);
					}
					foreach (var message in reply.RootElement.GetProperty("messages").EnumerateArray())
					{
						var result = new PNMessageResult<object> { Message = message.GetString(), Channel = channel, Timetoken = since };
						foreach (var listener in listenersNow())
							listener.message?.Invoke(this, result);
					}
				}
				catch (Exception e) when (!cts.IsCancellationRequested)
				{
					log(e.Message);
					lock (channels)
					{
						if (channels.TryGetValue(channel, out var current) && current == cts)
							channels.Remove(channel);
					}
					notify(PNOperationType.PNSubscribeOperation, connected ? PNStatusCategory.PNUnexpectedDisconnectCategory : PNStatusCategory.PNNetworkIssuesCategory, true);
					// Whatever the ReconnectionPolicy, polling stops for good after one failure
					// and the channel leaves the subscribed list. The PubNub SDK with LINEAR or
					// EXPONENTIAL retries instead and reports PNReconnectedCategory.
					return;
				}
				catch (Exception)
				{
					return;
				}
			}
		}

		internal void publish(string channel, object message, PNPublishResultExt callback)
		{
			Task.Run(async () => {
				var status = new PNStatus { Operation = PNOperationType.PNPublishOperation, Category = PNStatusCategory.PNAcknowledgmentCategory };
				var result = new PNPublishResult();
				try
				{
					// A string message is posted as its raw text. Other messages are serialized to
					// JSON. Each received message is read back with GetString, so the server must
					// hand back strings. The PubNub SDK JSON-encodes every message and decodes it
					// on receipt.
					string text = message as string ?? JsonSerializer.Serialize(message);
					var response = await http.PostAsync($"{server}/pubsub/publish?channel={Uri.EscapeDataString(channel)}", new StringContent(text, Encoding.UTF8, "text/plain")).ConfigureAwait(false);
					response.EnsureSuccessStatusCode();
					using var reply = JsonDocument.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
					result.Timetoken = reply.RootElement.GetProperty("timetoken").GetInt64();
				}
				catch (Exception e)
				{
					log(e.Message);
					status.Error = true;
					status.Category = PNStatusCategory.PNNetworkIssuesCategory;
				}
				callback?.callback?.Invoke(result, status);
			});
		}
	}

	public class SubscribeOperation<T>
	{
		readonly Pubnub pubnub;
		string[] channels = new string[0];

		internal SubscribeOperation(Pubnub pubnub)
		{
			this.pubnub = pubnub;
		}

		public SubscribeOperation<T> Channels(string[] channels)
		{
			this.channels = channels;
			return this;
		}

		public void Execute() => pubnub.subscribe(channels);
	}

	public class PublishOperation
	{
		readonly Pubnub pubnub;
		string channel;
		object message;

		internal PublishOperation(Pubnub pubnub)
		{
			this.pubnub = pubnub;
		}

		public PublishOperation Channel(string channel)
		{
			this.channel = channel;
			return this;
		}

		public PublishOperation Message(object message)
		{
			this.message = message;
			return this;
		}

		public void Async(PNPublishResultExt callback) => pubnub.publish(channel, message, callback);
	}
}
