/*
 * Keeps one PubNub subscription per logged-in user, on a channel named from TalderoDataStore's
 * xmpp user and host joined by "@". It also turns incoming JSON messages into notification-center
 * events. The constructor builds the client and hooks login, logout and network events, which
 * toggle shouldStartClient and isNetworkConnected and call startClient or stopClient. startClient
 * stamps a new background loop that re-checks the subscription every three seconds; stopClient
 * ends it and unsubscribes. SDK status callbacks set availability, publish ready or disconnected,
 * and restart the loop when a subscription is lost while a user is still logged in.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubnubApi;
using Utilities;
using Taldero.Common;
using Model;

namespace Communication.PubSub
{
	public sealed class TalderoPubNub
	{
        public bool isRunning
        {
            get;
            private set;
        }

        public bool isAvailable
        {
            get;
            private set;
        }

        public bool shouldStartClient
        {
            get;
            private set;
        }

        public bool isNetworkConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Both keys go into the PNConfiguration built in the constructor and select the keyset
        /// that every publish and subscribe call uses.
        /// </summary>
        private const string pubNubPublishKey = "YOUR_PUBNUB_PUBLISH_KEY";
        private const string pubNubSubscribeKey = "YOUR_PUBNUB_SUBSCRIBE_KEY";

        static Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
        /// <summary>
        /// The single client is created in the constructor and shared by the status callbacks, the
        /// resubscribe loop and stopClient.
        /// </summary>
        Pubnub pubnub;

		public TalderoPubNub()
		{
            
            // Starts true so that the first login can start the client at once. OnNetworkConnected
            // only restarts after a recorded disconnect, so without this no start would happen
            // until the network dropped and came back.
            isNetworkConnected = true;

            PNConfiguration pnConfiguration = new PNConfiguration();
            pnConfiguration.SubscribeKey = pubNubSubscribeKey;
            pnConfiguration.PublishKey = pubNubPublishKey;

            // Lost connections are retried by the SDK under its linear policy, alongside this
            // class's own resubscribe loop.
            pnConfiguration.ReconnectionPolicy = PNReconnectionPolicy.LINEAR;
            // BODY verbosity makes the SDK emit request and response bodies, but they go to
            // PlatformPubnubLog, whose WriteToLog does nothing with them.
            pnConfiguration.LogVerbosity = PNLogVerbosity.BODY;
            pnConfiguration.PubnubLog = new PlatformPubnubLog();

            pubnub = new Pubnub(pnConfiguration);
   
            // Routes SDK callbacks: messages to OnNewMessage, presence to OnPresence and
            // subscription status to OnStatus.
            pubnub.AddListener(new SubscribeCallbackExt(
                        OnNewMessage,
                        OnPresence,
                        OnStatus
                        ));

            // Receiving app info counts as a login; a failed login and a logout both take the
            // logout path.
            TalderoNotificationCenter.OnGotAppInfo += onUserLoggedIn;
            TalderoNotificationCenter.OnCouldntLogIn += onUserLoggedOut;
            TalderoNotificationCenter.OnUserLoggedOut += onUserLoggedOut;

            TalderoNotificationCenter.OnNetworkConnected += TalderoNotificationCenter_OnNetworkConnected;
            TalderoNotificationCenter.OnNetworkReconnected += TalderoNotificationCenter_OnNetworkReconnected;
            TalderoNotificationCenter.OnNetworkDisconnected += TalderoNotificationCenter_OnNetworkDisconnected;

		}

        /// <summary>
        /// Records that the client is wanted even when offline, so a later OnNetworkConnected can
        /// start it.
        /// </summary>
        void onUserLoggedIn()
        {
            shouldStartClient = true;

            if (isNetworkConnected == true)
            {
                startClient();
            }
        }

        void onUserLoggedOut()
        {
            // Cleared before stopClient so that the disconnected status caused by the unsubscribe
            // does not pass the shouldStartClient check in OnStatus and restart the loop.
            shouldStartClient = false;

            stopClient();
        }

        void TalderoNotificationCenter_OnNetworkConnected()
        {
            TalderoLogger.Verbose("PubSub", "--------------------- Network Connected! ");
            Taldero.Diagnostic.Debug("--------------------- Network Connected! ");

            // Only a transition from disconnected restarts.
            if (shouldStartClient == true && isNetworkConnected == false)
            {
                TalderoLogger.Verbose("PubSub", "--------------------- It will start PubSub "); 
                Taldero.Diagnostic.Debug("--------------------- It will start PubSub "); 

                // Set before startClient so the state matches a live connection; a repeated
                // connected event then does nothing until a disconnect clears the flag again.
                isNetworkConnected = true;
                startClient();
            }
        }

        void TalderoNotificationCenter_OnNetworkReconnected()
        {
            TalderoLogger.Verbose("PubSub", "--------------------- Network Reconnected! It will stop Pubsub "); 
            Taldero.Diagnostic.Debug("--------------------- Network Reconnected! ");
            Taldero.Diagnostic.Debug("--------------------- It will stop PubSub "); 

            // Always stops first: isRunning goes false and all channels are dropped. startClient
            // then bumps the stamp, so at most one loop survives the reconnect.
            stopClient();
            
            if (shouldStartClient == true)
            {
                TalderoLogger.Verbose("PubSub", "--------------------- It will start PubSub "); 
                Taldero.Diagnostic.Debug("--------------------- It will start PubSub "); 

                isNetworkConnected = true;
                startClient();
            }
           
        }

        void TalderoNotificationCenter_OnNetworkDisconnected()
        {
            TalderoLogger.Verbose("PubSub", "--------------------- Network Disconnected! It will stop PubSub"); 
            Taldero.Diagnostic.Debug("--------------------- Network Disconnected! ");
            Taldero.Diagnostic.Debug("--------------------- It will stop PubSub "); 

            // Cleared before unsubscribing, so the PNDisconnectedCategory status that follows
            // fails the network check and does not start a new loop while offline.
            isNetworkConnected = false;
            stopClient();
        }

        /// <summary>
        /// Only subscribe and unsubscribe statuses change state; heartbeat statuses and other
        /// operations are read and ignored.
        /// </summary>
        private void OnStatus(Pubnub pubnubObj, PNStatus status)
        {
            Taldero.Diagnostic.Debug($"PUBNUB.OnStatus with operation {status.Operation}");
            switch (status.Operation)
            {
                case PNOperationType.PNSubscribeOperation:
                case PNOperationType.PNUnsubscribeOperation:

                    //statuscodes here https://www.pubnub.com/docs/net-core-40/pubnub-csharp-sdk-v4-dot-net-core-platform#withstatuscallback

                    TalderoLogger.Verbose("PubSub", "status.Category is " + status.Category);
                    switch (status.Category)
                    {
                        case PNStatusCategory.PNConnectedCategory:
                            //PNConnectedCategory -- Returned after successfully subscribing to a channel.
                            setAvailable(true);

                            break;

                        case PNStatusCategory.PNReconnectedCategory:
                            //PNReconnectedCategory -- Socket reconnected to bring a llayer of reliability to subscribe loop by
                            //subscribing with latest timetoken. Heuristics to attempt reconnection may depend on the SDK.

                            setAvailable(true);
                            break;

                        // Any lost subscription marks the client unavailable and, while a user is
                        // logged in (and, for a finished unsubscribe, the network is up), starts a
                        // new resubscribe loop under a new stamp.
                        case PNStatusCategory.PNDisconnectedCategory:
                            //PNDisconnectedCategory -- Return for operation complete, but client is not subscribed to any channel

                            setAvailable(false);
                            if (shouldStartClient == true && isNetworkConnected == true)
                                startClient();
                            break;

                        // Unlike the plain disconnect case, this restart does not check
                        // isNetworkConnected, so it also fires while the network is marked down.
                        case PNStatusCategory.PNUnexpectedDisconnectCategory:
                            setAvailable(false);
                            if (shouldStartClient == true)
                                startClient();
                            break;

                        case PNStatusCategory.PNAccessDeniedCategory:
                            setAvailable(false);
                            if (shouldStartClient == true)
                                startClient();
                            break;

                        //PNTimeoutCategory -- Cannot connect to origin. Either page load or AJAX request
                        //PNNetworkIssuesCategory -- Network is not available. This is the most likely error reason to happen on a device behind the firewall 
                        //where access to pubnub origin is limited.
                        case PNStatusCategory.PNTimeoutCategory:
                        // Timeouts and network issues leave availability and the loop unchanged;
                        // network events from the notification center drive recovery instead.
                        case PNStatusCategory.PNNetworkIssuesCategory:
                            break;
                    }
                    break;

                case PNOperationType.PNHeartbeatOperation:
                    bool heartbeatError = status.Error;
                    break;

            }

		}

		/// <summary>
		/// Presence events are only logged.
		/// </summary>
		private void OnPresence(Pubnub pubnubObj, PNPresenceEventResult presence)
		{
            Taldero.Diagnostic.Debug("Presence");
		}

        /// <summary>
        /// Expects each message to be a URL-encoded JSON string with an "action" field naming what
        /// happened.
        /// </summary>
        private void OnNewMessage(Pubnub pubnubObj, PNMessageResult<object> message)
		{
			if (message != null)
			{
				if (message.Channel != null)
				{
                    // The '+' to space swap runs before decoding, so an encoded plus survives:
                    // "a+b%2Bc" becomes "a b%2Bc", then "a b+c".
                    string jsonObject = System.Net.WebUtility.UrlDecode((message.Message as string).Replace('+', ' '));
                    Taldero.Diagnostic.Debug(jsonObject);

                    TalderoLogger.Info("Flow", "Got From Pub Sub: " + jsonObject);

                    // Parsing happens outside the try, but a missing "action" makes ToString throw
                    // inside it; that is logged as critical and the message is dropped.
                    JObject payload = JsonConvert.DeserializeObject<JObject>(jsonObject);
                    try
                    {
                        switch (payload["action"].ToString())
                        {
                            //do not forget to update TalderoDataStore.onAppStatus if new actions are added
                            case "ride_request":
                                TalderoLogger.Verbose("PubSub", "ride_request");
                                TalderoNotificationCenter.PublishRideRequest(new TalderoRideRequest(payload));
                                break;
                            case "ride_cancelled":
                                TalderoLogger.Verbose("PubSub", "ride_cancelled");
                                TalderoNotificationCenter.PublishRideCanceled(new TalderoRideCanceled(payload));
                                break;
                            case "payment_paid":
                                TalderoLogger.Verbose("PubSub", "payment_paid");
                                TalderoNotificationCenter.PublishOnTripEndedExternally(new TalderoRideEnded(payload));
                                break;
                            case "trip_is_paired":
                                TalderoLogger.Verbose("PubSub", "trip_is_paired");
                                TalderoNotificationCenter.PublishOnTripPairedExternally(new TalderoRidePaired(payload));
                                break;
                            case "ads":
                                TalderoLogger.Verbose("PubSub", "ads");
                                TalderoNotificationCenter.PublishOnNotificationReceived(new TalderoNotification(payload));
                                break;

                            // Unknown actions are logged and break into an attached debugger; they
                            // publish nothing.
                            default:
                                TalderoLogger.Verbose("PubSub", "'" + payload["action"] + "'");
                                Taldero.Diagnostic.Debug($"Unexpected message ({payload["action"]})");
                                Debugger.Break();
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        Taldero.Diagnostic.Critical("Error while deserializing message from PubNub");
                        Taldero.Diagnostic.Critical(e.ToString());
                    }
				}
				else
				{
					Debugger.Break();
				}
			}
			else
			{
				Debugger.Break();
			}
		}

        /// <summary>
        /// Publishes on every call, even without a change, so repeated connected or reconnected
        /// statuses announce ready more than once.
        /// </summary>
        void setAvailable(bool avail)
        {
            isAvailable = avail;
            if (isAvailable == true)
            {
                TalderoNotificationCenter.PublishPubSubReady();
            }
            else
            {
                TalderoNotificationCenter.PublishPubSubDisconnected();
            }
        }

        /// <summary>
        /// One tick of a self-scheduling loop. After three seconds it subscribes to the user's
        /// channel unless already subscribed, then schedules the next tick. The loop continues only
        /// while isRunning holds and stamp is still the latest start stamp.
        /// </summary>
        void resubscribe(int stamp)
        {
            Task.Delay(3000).ContinueWith(r =>
            {
                // A newer startClient raises _StartClientStamp and stopClient clears isRunning;
                // either case makes this tick end the loop silently.
                if (this.isRunning == true && stamp == _StartClientStamp)
                {
                    // Rebuilt each tick from the data store, so a changed user or host takes
                    // effect on the next tick.
                    string currentChannel = $"{TalderoDataStore.xmppUserName}@{TalderoDataStore.xmppHostName}";

                    List<String> subscribedChannels = pubnub.GetSubscribedChannels();
                    if (subscribedChannels != null)
                    {
                        foreach (var item in subscribedChannels)
                        {
                            if (String.Equals(item, currentChannel))
                            {
                                Taldero.Diagnostic.Debug("It is already subscribing to the channel... ignore it");
                                // Already subscribed: the loop only keeps polling, without issuing
                                // a second subscribe.
                                this.resubscribe(stamp);
                                return;
                            }
                        }
                    }

                    try
                    {
                        pubnub.Subscribe<string>()
                       .Channels(new string[] { currentChannel })
                       .Execute();
                    }
                    catch (ArgumentException ex1) //thread did alboert
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    //keep resubscribing after timeout
                    this.resubscribe(stamp);
                }
            }).ConfigureAwait(false);

        }



        /// <summary>
        /// Counts calls to startClient; each resubscribe loop carries the value it was started
        /// with.
        /// </summary>
        private int _StartClientStamp = 0;
        /// <summary>
        /// Returns false and changes nothing when the xmpp host or user is still null. Otherwise it
        /// marks the client running and starts a fresh loop.
        /// </summary>
        bool startClient( )
        {
            if (TalderoDataStore.xmppHostName != null && TalderoDataStore.xmppUserName != null)
            {
                int stamp;

                string currentChannel = string.Format("{0}@{1}",
                                                      TalderoDataStore.xmppUserName,
                                                      TalderoDataStore.xmppHostName);
                // Must be set before the loop is scheduled, or its first tick would fail the
                // isRunning check and end at once.
                isRunning = true; 
                Taldero.Diagnostic.Debug("We should assign is running in the event handler!!!");


                try
                {
                    // Interlocked gives each start a distinct stamp. If a loop runs with stamp 2,
                    // a second start makes the field 3 and the old loop stops at its next tick.
                    stamp = Interlocked.Increment(ref _StartClientStamp);
                    this.resubscribe(stamp);
                }
                catch (ArgumentException ex1) //thread did alboert
                {
                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }


                return true;
            }

            return false;
        }

        /// <summary>
        /// Does not change the stamp. A running loop notices isRunning is false on its next tick,
        /// at most three seconds later.
        /// </summary>
        void stopClient()
        {
            this.isRunning = false;
            pubnub.UnsubscribeAll<string>();
        }

        /// <summary>
        /// Publishes a fixed text to a fixed channel through the shared client; the callback reads
        /// the error flag and nothing more.
        /// </summary>
        void IfWeEverHaveToSendAMessage()
        {
            
            pubnub.Publish()
               .Channel("awesomeChannel")
               .Message("hello!!")
               .Async(new PNPublishResultExt((publishResult, publishStatus) =>
               {
                   bool publishError = publishStatus.Error;
               }));
        }

    }
}
