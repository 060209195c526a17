/*
 * Decouples app components through process-wide static events: subscribers attach handlers, and
 * the matching Publish method broadcasts to them. The Publish methods check for attached handlers
 * and pass the invocation to doPublish, which runs it synchronously and swallows any exception.
 * Events come in two shapes, no data or one untyped object that the publisher passes straight
 * through.
 */
using System;
using System.Diagnostics;
namespace Utilities{
	/// <summary>
	/// Holds no state besides the event fields, so a subscribed instance stays reachable until it
	/// unsubscribes.
	/// </summary>
	public static class TalderoNotificationCenter{

		public delegate void BroadcastHandler();
		/// <summary>
		/// Handlers must cast obj to whatever type the publisher sent; null is passed on unchanged.
		/// </summary>
		public delegate void BroadcastObjectHandler(object obj);


		/// <summary>
		/// Handlers run on the publisher's thread in subscription order; if one throws, the rest of
		/// the invocation list is skipped, the exception is swallowed and Debugger.Break is called,
		/// so the publisher never sees the error.
		/// </summary>
		static void doPublish(Action action){
			try{
				action();
			} catch(Exception){
				Debugger.Break();
			}
		}


		/************
		* LOGGED IN *
		*************/

		public static event BroadcastHandler OnUserLoggedIn;
		public static event BroadcastHandler OnCouldntLogIn;

		public static event BroadcastHandler OnUserLoggedOut;

		/// <summary>
		/// OnUserLoggedIn.Invoke becomes an Action bound to the current, immutable delegate, so
		/// handlers added or removed during the broadcast do not change who is called.
		/// </summary>
		public static void PublishUserLoggedIn(){
			if(OnUserLoggedIn != null){
				doPublish(OnUserLoggedIn.Invoke);
			}
		}
		/// <summary>
		/// A failed login is a separate event, so listeners for OnUserLoggedIn are not told.
		/// </summary>
		public static void PublishCouldntLogIn(){
			if(OnCouldntLogIn != null){
				doPublish(OnCouldntLogIn.Invoke);
			}
		}

		public static void PublishUserLoggedOut(){
			if(OnUserLoggedOut != null){
				doPublish(OnUserLoggedOut.Invoke);
			}
		}

		/**********
		* APPINFO *
		***********/
		public static event BroadcastHandler OnGotAppInfo;
		public static event BroadcastHandler OnCouldntGetAppInfo;

		/// <summary>
		/// Success and failure of the app info fetch are separate events with no payload.
		/// </summary>
		public static void PublishGotAppInfo(){
			if(OnGotAppInfo != null){
				doPublish(OnGotAppInfo.Invoke);
			}
		}
		public static void PublishCouldntGetAppInfo(){
			if(OnCouldntGetAppInfo != null){
				doPublish(OnCouldntGetAppInfo.Invoke);
			}
		}


		/**********
		* DRIVER' s JOB *
		***********/
		public static event BroadcastHandler OnDriverOnJob;
		public static event BroadcastHandler OnDriverOffJob;

		public static void PublishDriverOnJob(){
			if(OnDriverOnJob != null){
				doPublish(OnDriverOnJob.Invoke);
			}
		}
		public static void PublishDriverOffJob(){
			if(OnDriverOffJob != null){
				doPublish(OnDriverOffJob.Invoke);
			}
		}

		/**********
		* SOCKETS *
		***********/
		public static event BroadcastHandler OnPubSubReady;
		public static event BroadcastHandler OnPubSubDisconnected;

		public static void PublishPubSubReady(){
			if(OnPubSubReady != null){
				doPublish(OnPubSubReady.Invoke);
			}
		}
		public static void PublishPubSubDisconnected(){
			if(OnPubSubDisconnected != null){
				doPublish(OnPubSubDisconnected.Invoke);
			}
		}


		/**********
		* TRIPS   *
		**********/
		public static event BroadcastObjectHandler OnRideInfoFromDashboard;

		/// <summary>
		/// Of the trip events, only ride info from the dashboard, trip ended, ended externally,
		/// paired externally and notification received carry a payload.
		/// </summary>
		public static event BroadcastHandler OnNewRide;
		public static event BroadcastHandler OnDriverArrived;
		public static event BroadcastHandler OnTripStarted;
		public static event BroadcastObjectHandler OnTripEnded;
		public static event BroadcastHandler OnPaymentPending;
		public static event BroadcastHandler OnRidePaid;

		public static event BroadcastObjectHandler OnTripEndedExternally;

		public static event BroadcastObjectHandler OnTripPairedExternally;

		public static event BroadcastObjectHandler OnNotificationReceived;

		public static void PublishOnNewRide(){
			if(OnNewRide != null){
				doPublish(OnNewRide.Invoke);
			}
		}
		public static void PublishOnDriverArrived(){
			if(OnDriverArrived != null){
				doPublish(OnDriverArrived.Invoke);
			}
		}
		public static void PublishOnTripStarted(){
			if(OnTripStarted != null){
				doPublish(OnTripStarted.Invoke);
			}
		}
		/// <summary>
		/// The lambda captures endTripInfo and reads OnTripEnded again when it runs, so every
		/// handler gets the same object, null included.
		/// </summary>
		public static void PublishOnTripEnded(object endTripInfo){
			if(OnTripEnded != null){
				doPublish(() => OnTripEnded(endTripInfo));
			}
		}
		public static void PublishOnTripEndedExternally(object rideEnded){
			if(OnTripEndedExternally != null){
				doPublish(() => OnTripEndedExternally(rideEnded));
			}
		}
		/// <summary>
		/// The payload parameter is named rideEnded here too; it is forwarded untouched like the
		/// others.
		/// </summary>
		public static void PublishOnTripPairedExternally(object rideEnded){
			if(OnTripPairedExternally != null){
				doPublish(() => OnTripPairedExternally(rideEnded));
			}
		}
		public static void PublishRideInfoFromDashboard(object dashboard){
			if(OnRideInfoFromDashboard != null){
				doPublish(() => OnRideInfoFromDashboard(dashboard));
			}
		}
		public static void PublishOnPaymentPending(){
			if(OnPaymentPending != null){
				doPublish(OnPaymentPending.Invoke);
			}
		}
		public static void PublishOnRidePaid(){
			if(OnRidePaid != null){
				doPublish(OnRidePaid.Invoke);
			}
		}

		public static void PublishOnNotificationReceived(object notification) {
			if(OnNotificationReceived != null){
				doPublish(() => OnNotificationReceived(notification));
			}
		}

		/************
		* REQUESTS    *
		************/
		public static event BroadcastObjectHandler OnRideRequest;
		public static event BroadcastObjectHandler OnRideCanceled;

		/// <summary>
		/// The request object is forwarded as is; handlers decide how to cast it.
		/// </summary>
		public static void PublishRideRequest(object rideRequest){
			if(OnRideRequest != null){
				doPublish(() => OnRideRequest(rideRequest));
			}
		}
		public static void PublishRideCanceled(object rideCanceled){
			if(OnRideCanceled != null){
				doPublish(() => OnRideCanceled(rideCanceled));
			}
		}

		/************
		* NETWORK    *
		************/
		public static event BroadcastHandler OnImageLoaded;

		public static void PublishImageLoaded(){
			if(OnImageLoaded != null){
				doPublish(OnImageLoaded.Invoke);
			}
		}

		/// <summary>
		/// Raised separately from OnImageLoaded; a data load does not notify image listeners.
		/// </summary>
		public static event BroadcastHandler OnDataLoaded;

		public static void PublishDataLoaded(){
			if(OnDataLoaded != null){
				doPublish(OnDataLoaded.Invoke);
			}
		}

		/// <summary>
		/// Connected, disconnected and reconnected are three separate events; publishing one never
		/// raises another.
		/// </summary>
		public static event BroadcastHandler OnNetworkConnected;
		public static event BroadcastHandler OnNetworkDisconnected;
		public static event BroadcastHandler OnNetworkReconnected;
		public static void PublishOnNetworkConnected(){
			if(OnNetworkConnected != null){
				doPublish(OnNetworkConnected.Invoke);
			}
		}
		public static void PublishOnNetworkDisconnected(){
			if(OnNetworkDisconnected != null){
				doPublish(OnNetworkDisconnected.Invoke);
			}
		}
		public static void PublishOnNetworkReconnected(){
			if(OnNetworkReconnected != null){
				doPublish(OnNetworkReconnected.Invoke);
			}
		}

		/************
		 * PHONE CALL *
		 ******/

		public static event BroadcastHandler OnIncomingCall;
		public static event BroadcastHandler OnCallProgressing;
		public static event BroadcastHandler OnCallEstablished;
		public static event BroadcastHandler OnCallEnded;

		/// <summary>
		/// Phone call state changes each get their own event with no payload, raised only when the
		/// matching Publish method is called.
		/// </summary>
		public static void PublishOnIncomingCall() {
			if (OnIncomingCall != null) {
				doPublish(OnIncomingCall.Invoke);
			}
		}

		public static void PublishOnCallProgressing() {
			if (OnCallProgressing != null) {
				doPublish(OnCallProgressing.Invoke);
			}
		}

		public static void PublishOnCallEstablished() {
			if (OnCallEstablished != null) {
				doPublish(OnCallEstablished.Invoke);
			}
		}

		public static void PublishOnCallEnded() {
			if (OnCallEnded != null) {
				doPublish(OnCallEnded.Invoke);
			}
		}

		/**********
		 * IsDriving *
		 **/

		public static event BroadcastHandler OnDriving;

		public static event BroadcastHandler OnNotDriving;

		public static event BroadcastObjectHandler OnDrivingDebug;

		public static void PublishOnDrivingDebug(object obj) {
		}

		public static void PublishOnDriving() {
		}

		public static void PublishOnNotDriving() {
		}

		/*******
		 * NEW MENU
		 **********/
		public static event BroadcastHandler OnTapHomeOnNewMenu;
		/// <summary>
		/// Like the rest, an exception in one menu handler stops the later ones and is swallowed.
		/// </summary>
		public static void PublishOnTapHomeOnNewMenu() {
			if (OnTapHomeOnNewMenu != null) {
				doPublish(OnTapHomeOnNewMenu.Invoke);
			}
		}
	}
}
