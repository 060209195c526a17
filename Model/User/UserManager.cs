/*
 * Handles a driver's account work against a remote API and local stores: login and logout,
 * availability and location updates, sign-up checks and registration, license lookups against city
 * open-data sets, profile, picture, password and payout requests. Login is split between a state
 * machine, which calls back through the delegate methods, and static notification events
 * subscribed in the constructor. The caller's login success callback fires only after app info
 * arrives. Most other public methods follow one pattern. They build a string dictionary and call
 * the matching URL handler with a transport-failure lambda and a response lambda. Failures are
 * mapped onto an operation-specific status enum, and a successful payload is written into the
 * shared data store. The license lookups block the calling thread while open-data tasks run, and
 * they report results through the new-driver store.
 */
using System;
using System.Collections.Generic;
using Communication;
using Taldero.Common;
using Utilities;
using Communication.APIReturn;
using Taldero;
using Newtonsoft.Json.Linq;
using Communication.OpenData;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Globalization;

namespace Model.User
{
	/// <summary>
	/// Acts as the state machine's delegate, so the machine can ask this object to run the login
	/// and app-info requests. Credentials and callbacks are held in fields between doLogin and
	/// those delegated calls.
	/// </summary>
	public class UserManager : UserStateMachineDelegate
	{
		/// <summary>
		/// Captured by doLogin and read later by performLoginAPI, which runs only when the state
		/// machine calls login(). They stay set after the request finishes, so a repeated login()
		/// sends the same values.
		/// </summary>
		private bool _isVoIPOnly;
		private string _userName;
		private string _password;
		private string _appCode;
		private string _appVersion;
		private string _appVersionId;

		/// <summary>
		/// Caller callbacks from the latest doLogin; a later doLogin replaces them. Every call site
		/// uses ?.Invoke, so a null callback is simply skipped.
		/// </summary>
		private Action _onLoginSuccess;
		private Action<LoginStatus> _onLoginFailure;
		/// <summary>
		/// Created together with the manager; the constructor sets this object as the machine's
		/// callback delegate before any login can start.
		/// </summary>
		private UserStateMachine userStateMachine = new UserStateMachine();

		/// <summary>
		/// Holds the latest pub-sub ready or disconnected notification. successfullLogin uses it to
		/// push the matching mode after login, even when the connection changed before the user was
		/// logged in.
		/// </summary>
		private bool _isPubSubAvailable;
		/// <summary>
		/// Set and cleared only by the driving notifications wired in the constructor, and exposed
		/// read-only through IsDriving.
		/// </summary>
		private bool _isDriving;


		#region UserStateMachineDelegate implementation
		/// <summary>
		/// Statuses reported by getDriverEarnings. Transport failures and server error codes map to
		/// internalError, connectionError or timeout; anything else becomes unknown.
		/// </summary>
		public enum GetEarningsStatus { 
			internalError, 
			connectionError,
			timeout,
			unknown
		}
		/// <summary>
		/// Statuses shared by getDriverPayoutHistory and requestFullPayout, which use the same two
		/// mapping helpers.
		/// </summary>
		public enum PayoutHistoryStatus { 
			internalError, 
			connectionError,
			timeout,
			unknown
		}

		/// <summary>
		/// Wires this instance into the state machine and subscribes to static notification events.
		/// The login, logout and app-info handlers forward each outcome into the state machine, and
		/// the pub-sub and driving handlers update fields. Outcomes raised elsewhere therefore
		/// still reach the machine.
		/// </summary>
		public UserManager ()
		{
			userStateMachine.callBackDelegate = this;
			//We'll listen for the outcomes of login to be aware about what to do	
			TalderoNotificationCenter.OnUserLoggedIn += successfullLogin;
			TalderoNotificationCenter.OnCouldntLogIn += couldntLogin;
			TalderoNotificationCenter.OnUserLoggedOut += loggedOut;
            TalderoNotificationCenter.OnGotAppInfo += gotAppInfo;
			TalderoNotificationCenter.OnCouldntGetAppInfo += couldntGetAppInfo;

			TalderoNotificationCenter.OnPubSubReady += pubsubIsReady;
			TalderoNotificationCenter.OnPubSubDisconnected += pubsubIsDisconnected;
			// Driving state only flips the flag here; nothing in this class reacts to it beyond
			// the IsDriving getter.
			TalderoNotificationCenter.OnDriving += () => { _isDriving = true; };
			TalderoNotificationCenter.OnNotDriving += () => { _isDriving = false; };
		}

		/// <summary>
		/// Called by the state machine when it wants app info. The outcome is reported by the
		/// lambdas in performGetAppInfo and, on success, by the app-info notification.
		/// </summary>
		void UserStateMachineDelegate.getAppInfo ()
		{
			Diagnostic.Debug ("Request to call getAppInfo api");
			performGetAppInfo ();
		}

		/// <summary>
		/// Called by the state machine after doLogin has stored the credentials; it sends them to
		/// the login endpoint.
		/// </summary>
		void UserStateMachineDelegate.login ()
		{
			Diagnostic.Debug ("Request to call login api");
			performLoginAPI ();
		}

		#endregion


		#region API to be called by other entities

		/// <summary>
		/// Optional client credentials. performLoginAPI adds them to the login request only when
		/// both are non-blank.
		/// </summary>
		public string ClientId { get; set; }
		public string Base64ClientSecret { get; set; }

		public bool IsDriving { get { return _isDriving; } }

		/// <summary>
		/// Ends the session on the server. The failure lambda and the response lambda both call the
		/// caller's callback and then clear the local session, so the caller proceeds either way.
		/// Only the response lambda also tells the state machine about the logout, and it does so
		/// whatever the response's success flag says.
		/// </summary>
		public void doLogout(Action success) {
			UrlHandler.DriverLogout (
				new Dictionary<string,string>() { {"user_id", TalderoDataStore.userId } },
				(FailureReason reason) => { Diagnostic.Debug ("error"); success (); TalderoDataStore.logOut ();  },
				(TalderoCommReturn<object> ret) => { this.userStateMachine.didLogout(); success(); TalderoDataStore.logOut(); }
			);
		}

		/// <summary>
		/// Pass-through to the version endpoint. The caller receives the raw failure reason or
		/// response and does its own status handling.
		/// </summary>
		public void GetAppVersion(Dictionary<string, string> parms, Action<Utilities.FailureReason> onFailure, Action<Communication.APIReturn.TalderoCommReturn<Communication.APIReturn.GetAppVersion>> onSuccess) 
		{
			UrlHandler.GetVersion( parms,onFailure, onSuccess);
		}

		/// <summary>
		/// Stores everything performLoginAPI needs, then hands control to the state machine, which
		/// calls login() back through the delegate. The success callback is invoked later from
		/// gotAppInfo, not from the login response, so it waits for both the login and the app-info
		/// request.
		/// </summary>
		public void doLogin(bool isVoIPOnly, string userName, string password, string appCod, string version, string versionId, Action success, Action<LoginStatus> failure) {
			_isVoIPOnly = isVoIPOnly;
			this._userName = userName;
			this._password = password;
			this._appCode = appCod;
			this._appVersion = version;
			this._appVersionId = versionId;
			_onLoginSuccess = success;
			_onLoginFailure = failure;
			userStateMachine.doLogin ();
		}

		/// <summary>
		/// Lets outside code move the state machine into the failed-login state without sending any
		/// request.
		/// </summary>
		public void couldNotLogin() {
			userStateMachine.couldNotLogin ();
		}

		/// <summary>
		/// Refreshes the stored user info for a session that is already logged in, and does nothing
		/// when logged out. Transport failures and unsuccessful replies are only logged, so the
		/// stored info stays as it was.
		/// </summary>
		public void doLoginResync() {
			if (!TalderoDataStore.isLogged)
				return;

			UrlHandler.DriverLoginResynch ( 
				new Dictionary<string, string> { { "driver_id", TalderoDataStore.userId } },
				(Utilities.FailureReason reason) => { Diagnostic.Info ("Could not resync login at this moment... " + reason); },
				(TalderoCommReturn<TalderoDriverLoginInfo> ret) => { 
					if (!ret.success) {
						Diagnostic.Info ("Could not resync login at this moment... " + ret.responseCode + "/" + ret.response);
						return;
					}
					TalderoDataStore.saveUserInfo (ret.data);
				} );
		}

		#endregion

		#region Login Transition Actions

		/// <summary>
		/// Runs on the logged-in notification. After advancing the state machine, it pushes the
		/// pub-sub mode that matches the last known connection state. This covers the case where
		/// pub-sub became ready before login, when pubsubIsReady skipped the server call.
		/// </summary>
		private void successfullLogin() {
			userStateMachine.successfullLogin ();
			if (_isPubSubAvailable) {
				availableToTalkThruPubSub ();
			}
			else {
				notAvailableToTalkThruPubSub ();
			}
		}

		/// <summary>
		/// Runs on the logout and failed-login notifications and only forwards the outcome into the
		/// state machine.
		/// </summary>
		private void loggedOut() {
			userStateMachine.didLogout ();
		}

		private void couldntLogin() {
			userStateMachine.couldNotLogin ();
		}

        /// <summary>
        /// Runs on the app-info notification. It is the only place the caller's login success
        /// callback is invoked, after the state machine has recorded the app info.
        /// </summary>
        private void gotAppInfo() {
            userStateMachine.gotAppInfo();
            successfulLoginProcess ();
        }

		private void couldntGetAppInfo() {
			userStateMachine.couldNotGetAppInfo ();
		}

		#endregion
		#region Pub sub states
		/// <summary>
		/// The flag is always updated, but the server is told only while logged in; otherwise
		/// successfullLogin pushes the mode after login.
		/// </summary>
		private void pubsubIsReady() {
			_isPubSubAvailable = true;
			if (TalderoDataStore.isLogged) {
				availableToTalkThruPubSub ();
			}
		}

		/// <summary>
		/// Counterpart of pubsubIsReady for a lost connection: it clears the flag and marks the
		/// driver unavailable only when logged in.
		/// </summary>
		private void pubsubIsDisconnected() {
			_isPubSubAvailable = false;
			if (TalderoDataStore.isLogged) {
				notAvailableToTalkThruPubSub ();
			}
		}
		#endregion
		#region Actions

		/// <summary>
		/// Sends the login request. If doLogin has not stored both a user name and a password, it
		/// returns without a request or callback, and the state machine gets no outcome. The device
		/// token is looked up per user name, and voip_only is sent as Yes or No.
		/// </summary>
		private void performLoginAPI () {
			if (_userName == null || _password == null)
				return;
			var parms = new Dictionary<string, string> { {"email", _userName }, { "password", _password }, { "app_code", _appCode }, { "app_version", _appVersion }, { "app_version_id", _appVersionId }, {"deviceToken", TalderoDataStore.getDeviceTokenFor(_userName)}, {"voip_only", _isVoIPOnly? "Yes" : "No" } };
			// Client credentials are added only as a pair. If either one is null or whitespace,
			// neither is sent.
			if (!String.IsNullOrWhiteSpace (this.ClientId) && !String.IsNullOrWhiteSpace (this.Base64ClientSecret)) {
				parms ["client_id"] = this.ClientId;
				parms ["base64_client_secret"] = this.Base64ClientSecret;
			}

			// A transport failure reports a mapped status first, for example noInternet becomes
			// connectionError, and then marks the state machine failed. Any response, successful
			// or not, goes to gotLoginInfo.
			UrlHandler.DriverLogin(parms, 
				(Utilities.FailureReason reason) => { _onLoginFailure?.Invoke(getLoginStatusFromFailure(reason)); couldntLogin (); }, 
				(TalderoCommReturn<TalderoDriverLoginInfo> loginInfo) => { gotLoginInfo (loginInfo); } 
			);

		}

		/// <summary>
		/// Checks the response in two layers: first the envelope's success flag with its response
		/// code, then the account status in the payload. Every rejection invokes the failure
		/// callback before couldntLogin, so the caller hears the reason before the state machine
		/// moves.
		/// </summary>
		private void gotLoginInfo (TalderoCommReturn<TalderoDriverLoginInfo> info) {
			if (!info.success) {
				// Only appNotSupported and notFound have their own login statuses; any other
				// response code is reported as internalError.
				switch (info.responseCode) {
					case ResponseCode.appNotSupported:
						_onLoginFailure?.Invoke (LoginStatus.appNotSupported);
						break;
					case ResponseCode.notFound:
						_onLoginFailure?.Invoke (LoginStatus.notFound);
						break;

					default:
						System.Diagnostics.Debugger.Break ();
						_onLoginFailure?.Invoke(LoginStatus.internalError);
						break;
				}
				couldntLogin ();
				return;
			}
			// A successful envelope can still carry a rejected account. Only status success falls
			// through to saving; any status not listed here becomes unknown.
			switch (info.data.status) {
				case TalderoCommLoginStatus.notFound:
					_onLoginFailure?.Invoke (LoginStatus.notFound);
					couldntLogin ();
					return;
				case TalderoCommLoginStatus.deleted:
					_onLoginFailure?.Invoke (LoginStatus.deleted);
					couldntLogin ();
					return;
				case TalderoCommLoginStatus.inactivated:
					_onLoginFailure?.Invoke (LoginStatus.inactivated);
					couldntLogin ();
					return;
				case TalderoCommLoginStatus.success:
					break;
				default:
					_onLoginFailure?.Invoke (LoginStatus.unknown);
					couldntLogin ();
					return;
			}
			// Saving the user info is the last step of this method. The login success callback is
			// not called yet; it waits for the app-info step.
			TalderoDataStore.saveUserInfo (info.data); 


		}
		/// <summary>
		/// Fetches app info for the logged-in user as a driver. A transport failure is mapped like
		/// a login failure, while any unsuccessful response is reported as connectionError. On
		/// success the info is only stored; the caller's success callback comes later through
		/// gotAppInfo.
		/// </summary>
		private void performGetAppInfo() {
			UrlHandler.GetAppInfo(new Dictionary<string, string> { { "user_id", TalderoDataStore.userId }, { "user_type", "driver"}},
				(Utilities.FailureReason reason) => { 
					Diagnostic.Debug("Error while logging in " + reason);
					_onLoginFailure?.Invoke(getLoginStatusFromFailure(reason));
					couldntLogin ();
				}, 
				(TalderoCommReturn<TalderoAppInfo> appInfo) => {
					if (appInfo.success) {
						TalderoDataStore.setApInfo(appInfo.data);
					}
					else {
						System.Diagnostics.Debugger.Break ();
						_onLoginFailure?.Invoke(LoginStatus.connectionError);
						couldntLogin ();
					}
				}
			);	
		}

		/// <summary>
		/// Uses ?.Invoke, so a login started with a null success callback still completes without
		/// error.
		/// </summary>
		private void successfulLoginProcess () {
			_onLoginSuccess?.Invoke ();
		}
		/// <summary>
		/// Tells the server this driver can be reached through pub-sub. Transport failures and
		/// error responses are logged and otherwise ignored. A successful reply whose payload says
		/// not available throws from inside the callback.
		/// </summary>
		private void availableToTalkThruPubSub() {
			UrlHandler.updatePubSubMode(new Dictionary<string, string> { 
				{ "user_id", TalderoDataStore.userId},
				{ "user_type", "driver" },
				{ "mode", "available"}
				},
				(Utilities.FailureReason reason) => { Diagnostic.Debug("Error while updating pubsub mode to available, ignoring: " + reason); },
				(TalderoCommReturn<TalderoPubSubCommInfo> ret) => {
					if (ret.success) {
						if (!ret.data.isAvailable)
							throw new Exception("Did not returned as avaliable. Why?");
					}
					else {
						Diagnostic.Debug ("returned error while trying to make pubsub.available: " + ret.responseCode + "." + ret.response);
					}
				}
			);
		}
		/// <summary>
		/// Same request with mode unavailable. Here a successful reply that still reports available
		/// throws.
		/// </summary>
		private void notAvailableToTalkThruPubSub() {
			UrlHandler.updatePubSubMode(new Dictionary<string, string> { 
				{ "user_id", TalderoDataStore.userId},
				{ "user_type", "driver" },
				{ "mode", "unavailable"}
				},
				(Utilities.FailureReason reason) => { Diagnostic.Debug("Error while updating pubsub mode to unavailable, ignoring: " + reason); },
				(TalderoCommReturn<TalderoPubSubCommInfo> ret) => {
					if (ret.success) {
						if (ret.data.isAvailable)
							throw new Exception("Did not returned as unavaliable. Why?");
					}
					else {
						Diagnostic.Debug ("returned error while trying to make pubsub.unavailable: " + ret.responseCode + "." + ret.response);
					}
				}
			);
		}

		/// <summary>
		/// Maps a transport failure to a login status: internalError stays internalError,
		/// noInternet becomes connectionError and timeout stays timeout. Any other reason, for
		/// example rideNotFound, becomes unknown. The other ...FromFailure helpers below follow the
		/// same three-case pattern for their own enums.
		/// </summary>
		private LoginStatus getLoginStatusFromFailure(FailureReason reason ) {
			LoginStatus ret = LoginStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = LoginStatus.internalError; break;
				case FailureReason.noInternet: ret = LoginStatus.connectionError; break;
				case FailureReason.timeout: ret = LoginStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		#endregion

		/// <summary>
		/// Loads the dashboard for the given driver and stores it, passing resynching through to
		/// the store. If the dashboard carries ride information, it is published as a notification
		/// before success is invoked, so listeners get the ride before the caller's callback runs.
		/// Any unsuccessful response is reported as internalError.
		/// </summary>
		public void getDriverDashboard(string driverId, Action<GetDashboardStatus> failure, Action success, bool resynching=false) {
			UrlHandler.getDriverDashboard(new Dictionary<string, string> { { "user_id", driverId }},
				(reason) => {
					failure?.Invoke(getGetDashboardStatusFromFailure(reason));
			 	
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetDashboardStatus.internalError);
						return;
					}

					TalderoDataStore.setDriverDashboard(ret.data, resynching);

					if (ret.data.rideInformation != null) {
						TalderoNotificationCenter.PublishRideInfoFromDashboard(ret.data.rideInformation);
					}

					success?.Invoke();
				});
		}

		/// <summary>
		/// Same three-case mapping as getLoginStatusFromFailure, onto dashboard statuses.
		/// </summary>
		private GetDashboardStatus getGetDashboardStatusFromFailure(FailureReason reason ) {
			GetDashboardStatus ret = GetDashboardStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = GetDashboardStatus.internalError; break;
				case FailureReason.noInternet: ret = GetDashboardStatus.connectionError; break;
				case FailureReason.timeout: ret = GetDashboardStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Asks the server to set availability to Yes. appVersionNotSupported is reported on its
		/// own and other error responses as internalError. If the reply names an availability other
		/// than onJob, the method logs and returns without calling either callback. A reply for a
		/// different driver id is only logged; the store is still updated with the driverId
		/// argument.
		/// </summary>
		public void onJob(string driverId, Action<OnOffJobStatus> failure, Action success) {
			UrlHandler.updateDriverAvailability(new Dictionary<string, string> { { "user_id", driverId },  {"availability", "Yes" } },
				(reason) => {
					failure?.Invoke(getOnOffJobStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.appVersionNotSupported) {
							failure?.Invoke(OnOffJobStatus.appVersionNotSupported);
							return;							
						}
						failure?.Invoke(OnOffJobStatus.internalError);
						return;
					}
					if (ret.data.availability != TalderoDriverAvailability.onJob) {
						Diagnostic.Debug("Didnt go to OnJob");
						return;
					}

					if (ret.data.driverId != TalderoDataStore.userId) {
						Diagnostic.Debug("OnJob came for another driver: Expected (" + TalderoDataStore.userId + ") but received (" + ret.data.driverId + ")");
					}
					TalderoDataStore.driverIsOnJob(driverId);

					success?.Invoke();
				});
		}

		/// <summary>
		/// Counterpart of onJob with availability No, expecting offJob back. The same silent return
		/// without a callback applies when the reply does not match.
		/// </summary>
		public void offJob(string driverId, Action<OnOffJobStatus> failure, Action success) {
			UrlHandler.updateDriverAvailability(new Dictionary<string, string> { { "user_id", driverId },  {"availability", "No" } },
				(reason) => {
					failure?.Invoke(getOnOffJobStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.appVersionNotSupported) {
							failure?.Invoke(OnOffJobStatus.appVersionNotSupported);
							return;							
						}
						failure?.Invoke(OnOffJobStatus.internalError);
						return;
					}
					if (ret.data.availability != TalderoDriverAvailability.offJob) {
						Diagnostic.Debug("Didnt go to OffJob");
						return;
					}

					if (ret.data.driverId != TalderoDataStore.userId) {
						Diagnostic.Debug("OffJob came for another driver: Expected (" + TalderoDataStore.userId + ") but received (" + ret.data.driverId + ")");
					}
					TalderoDataStore.driverIsOffJob(driverId);
					success?.Invoke();
				});
		}

		/// <summary>
		/// Shared by onJob and offJob for transport failures; appVersionNotSupported can only come
		/// from a server response, never from here.
		/// </summary>
		private OnOffJobStatus getOnOffJobStatusFromFailure(FailureReason reason ) {
			OnOffJobStatus ret = OnOffJobStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = OnOffJobStatus.internalError; break;
				case FailureReason.noInternet: ret = OnOffJobStatus.connectionError; break;
				case FailureReason.timeout: ret = OnOffJobStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Coordinates and accuracy are formatted with the invariant culture, so the decimal
		/// separator is always a dot. For example, 40.75 is sent as "40.75" even on a device whose
		/// culture writes "40,75". The returned position info is stored before success is invoked.
		/// </summary>
		public void updateDriverLocation(string driverId, double latitude, double longitude, double course, double error, Action<UpdateDriverLocationStatus> failure, Action success) {
			UrlHandler.updateDriverLocation(new Dictionary<string, string> { { "user_id", driverId }, {"latitude", latitude.ToString(CultureInfo.InvariantCulture) }, { "longitude", longitude.ToString(CultureInfo.InvariantCulture)}, { "course", course.ToString(CultureInfo.InvariantCulture)}, { "error", error.ToString(CultureInfo.InvariantCulture)} },
				(reason) => {
					failure?.Invoke(getUpdateDriverLocationFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(UpdateDriverLocationStatus.internalError);
						return;
					}
					
					TalderoDataStore.setDriverPositionInfo(ret.data);
					success?.Invoke();
				});
		}


		/// <summary>
		/// Ride-tracking variant: it adds ride_id, eta and route to the same request and handles
		/// the reply like the shorter overload. eta is an int and is formatted with plain ToString.
		/// </summary>
		public void updateDriverLocation(string driverId, string rideId,  double latitude, double longitude, double course, double error, int eta, string route, Action<UpdateDriverLocationStatus> failure, Action success) {
			UrlHandler.updateDriverLocation(new Dictionary<string, string> { { "user_id", driverId }, {"ride_id", rideId }, {"latitude", latitude.ToString(CultureInfo.InvariantCulture) }, { "longitude", longitude.ToString(CultureInfo.InvariantCulture)}, { "course", course.ToString(CultureInfo.InvariantCulture)}, { "error", error.ToString(CultureInfo.InvariantCulture)}, {"eta", eta.ToString()}, {"route", route} },
				(reason) => {
					failure?.Invoke(getUpdateDriverLocationFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(UpdateDriverLocationStatus.internalError);
						return;
					}
					
					TalderoDataStore.setDriverPositionInfo(ret.data);
					success?.Invoke();
				});
		}

		/// <summary>
		/// Unlike the other mappers, this one keeps rideNotFound as its own status instead of
		/// folding it into unknown.
		/// </summary>
		private UpdateDriverLocationStatus getUpdateDriverLocationFailure(FailureReason reason ) {
			UpdateDriverLocationStatus ret = UpdateDriverLocationStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateDriverLocationStatus.internalError; break;
				case FailureReason.rideNotFound: ret = UpdateDriverLocationStatus.rideNotFound; break;
				case FailureReason.noInternet: ret = UpdateDriverLocationStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateDriverLocationStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}
		/// <summary>
		/// Loads reference lists in one request and writes areas, categories, models, types and
		/// brands to the store before success is called. RegisterTLCDriver and the city lookups
		/// read these lists; RegisterTLCDriver uses First, which throws when a list is empty or has
		/// no match.
		/// </summary>
		public void getAreasAndCategories(Action<GetAreasAndCategoriesStatus> failure, Action onSuccess) {
			UrlHandler.GetAreasAndCategories (
				(reason) => {
					failure?.Invoke(getGetAreasAndCategoriesStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetAreasAndCategoriesStatus.internalError);
						return;
					}

					TalderoDataStore.setServingAreas(ret.data.locations);
					TalderoDataStore.setVehicleCategories(ret.data.categories);

					TalderoDataStore.setVehicleModels(ret.data.models);
					TalderoDataStore.setVehicleTypes(ret.data.vehicleTypes);
					TalderoDataStore.setVehicleBrands(ret.data.brands);

					onSuccess?.Invoke();
				});
		}

		/// <summary>
		/// Asks whether a newer build exists for the given version and build. Transport failures
		/// are ignored, and onSuccess is called only when the reply says Update, so it only ever
		/// receives true; no update means no callback at all.
		/// </summary>
		public void getAppVersionUpdate(string version, string build, Action<bool> onSuccess){
			UrlHandler.GetAppVersion(
				new Dictionary<string, string>() { {"os", "ios"}, {"app", "driver"}, {"version", version}, {"build", build}},
				(reason) => {
				},
				(appVersionUpdate) => {
					if (appVersionUpdate.data.Update)
						onSuccess?.Invoke (appVersionUpdate.data.Update);
				});
		}

		private GetAreasAndCategoriesStatus getGetAreasAndCategoriesStatusFromFailure(FailureReason reason ) {
			GetAreasAndCategoriesStatus ret = GetAreasAndCategoriesStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = GetAreasAndCategoriesStatus.internalError; break;
				case FailureReason.noInternet: ret = GetAreasAndCategoriesStatus.connectionError; break;
				case FailureReason.timeout: ret = GetAreasAndCategoriesStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

	 	/// <summary>
	 	/// Checks whether a phone number is free for a new driver. A leading country code is
	 	/// stripped: with country code "+1", "+12125550100" is sent as "2125550100", while
	 	/// "2125550100" goes unchanged. Server rejections are translated by
	 	/// GetCheckForNewDriverStatusFromReason.
	 	/// </summary>
	 	public void CheckPhoneForNewDriver(string contryCode, string phoneNumber, Action<CheckInfoForNewDriverStatus> failure, Action<TalderoCheckInfoForNewDriverInfo> success) {

			var parms = new Dictionary<string, string >();
			parms["user_type"] = "driver";
			parms["country_code"] = contryCode;
			if (phoneNumber.StartsWith(contryCode))
				parms["phone_number"] = phoneNumber.Substring(contryCode.Length);
			else
				parms["phone_number"] = phoneNumber;

			UrlHandler.CheckPhoneNewDriver(parms,
				(reason) => {
					failure?.Invoke(GetCheckInfoForNewDriverStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetCheckForNewDriverStatusFromReason(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});			
		}

		/// <summary>
		/// Variant with a fixed +1 dial code. It strips a leading "+1" (two characters) and sends
		/// email, dial_code and phone_number through checkInfoForNewDriver.
		/// </summary>
		public void CheckInfoForNewDriver(string email, string phoneNumber, Action<CheckInfoForNewDriverStatus> failure, Action<TalderoCheckInfoForNewDriverInfo> success) {

			var parms = new Dictionary<string, string >();
			parms["email"] = email;
			parms["dial_code"] = "+1";
			if (phoneNumber.StartsWith("+1"))
				parms["phone_number"] = phoneNumber.Substring(2);
			else
				parms["phone_number"] = phoneNumber;
			
			this.checkInfoForNewDriver(parms, failure, success);
		}

		/// <summary>
		/// Shared new-driver check request. The caller supplies the full parameter set, and the
		/// reply is handled exactly as in CheckPhoneForNewDriver.
		/// </summary>
		public void checkInfoForNewDriver(Dictionary<string, string> parms, Action<CheckInfoForNewDriverStatus> failure, Action<TalderoCheckInfoForNewDriverInfo> success) {

			UrlHandler.CheckInfoForNewDriver(parms,
				(reason) => {
					failure?.Invoke(GetCheckInfoForNewDriverStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetCheckForNewDriverStatusFromReason(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		/// <summary>
		/// Transport failures for both new-driver checks use the usual three cases; any other
		/// reason becomes unknown.
		/// </summary>
		private CheckInfoForNewDriverStatus GetCheckInfoForNewDriverStatusFromFailure(FailureReason reason ) {
			CheckInfoForNewDriverStatus ret = CheckInfoForNewDriverStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = CheckInfoForNewDriverStatus.internalError; break;
				case FailureReason.noInternet: ret = CheckInfoForNewDriverStatus.connectionError; break;
				case FailureReason.timeout: ret = CheckInfoForNewDriverStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Turns a server rejection into a specific status. alreadyInUse with response "email" or
		/// "phone_number" gives the matching in-use status, and invalidParameter with
		/// "phone_number" gives invalidNumber. Everything else becomes internalError, including
		/// alreadyInUse naming another field. The response text must be non-null for those two
		/// codes, because Equals is called on it.
		/// </summary>
		private CheckInfoForNewDriverStatus GetCheckForNewDriverStatusFromReason(ResponseCode code, string response) {
			if (code == ResponseCode.alreadyInUse) {
				if (response.Equals ("email"))
					return CheckInfoForNewDriverStatus.emailAlreadyInUse;
				if (response.Equals ("phone_number"))
					return CheckInfoForNewDriverStatus.phoneAlreadyInUse;
			}
			if (code == ResponseCode.invalidParameter && response.Equals ("phone_number"))
				return CheckInfoForNewDriverStatus.invalidNumber;
			
			return CheckInfoForNewDriverStatus.internalError;
		}

		/// <summary>
		/// Builds the alert text for a check failure. connectionError and timeout share one
		/// message, and internalError and unknown share another. Any other value puts its enum name
		/// into the message.
		/// </summary>
		public AlertDialogData DialogDataFromFailureReason(CheckInfoForNewDriverStatus reason) {
			var ret = new AlertDialogData();

			switch (reason) {
				case CheckInfoForNewDriverStatus.emailAlreadyInUse: 
					ret.Title = "Invalid Data"; ret.Message = "Email is already in use"; 
					break;
				case CheckInfoForNewDriverStatus.phoneAlreadyInUse:
					ret.Title = "Invalid Data"; ret.Message = "Phone number is already in use"; 
					break;
				case CheckInfoForNewDriverStatus.invalidNumber: 
					ret.Title = "Invalid Data"; ret.Message = "Mobile number is invalid. Please provide a valid number."; 
					break;
				case CheckInfoForNewDriverStatus.connectionError:
				case CheckInfoForNewDriverStatus.timeout:
					ret.Title = "Could not Log in"; ret.Message = "Could not reach our servers. Check your internet connection."; 
					break;
				case CheckInfoForNewDriverStatus.internalError:
				case CheckInfoForNewDriverStatus.unknown:
					ret.Title = "Communication Error"; ret.Message = "Could not connect to our servers. Please Try again."; 
					break;
				default:
					ret.Title = "Internal Error"; ret.Message = "Login returned an unexpected value (" + reason + ")."; 
					break;
			}
			return ret;
		}

		/// <summary>
		/// Looks up a New York driver license in two open-data sets and records the outcome in the
		/// new-driver store. Success is signalled only through that store; the failure callback is
		/// used for notFound and unknown. The call blocks the calling thread until both lookups
		/// finish.
		/// </summary>
		public void GetNYCDriverInfo(string license, Action<GetDriverInfoStatus> failure) {
			// Every path below ends in SaveDriverInfo or NotFoundDriverInfo for the same license
			// after this start mark.
			NewDriverDataStore.StartLoadingDriverInfo(license);

			// One fixed license string returns a canned record, expiring two years from now and
			// marked wheelchair trained, without any network call.
			if (license.ToUpper().Equals("11101")) {				
				TalderoDriverInfo ret = new TalderoDriverInfo();
				ret.expirationDate = DateTime.Now.AddYears(2);
				ret.isWheelchairTrained = true;
				ret.licenseNumber = "11101";
				ret.name = "BELVEVEX Test Driver";
				NewDriverDataStore.SaveDriverInfo(license, ret);
				return;
			}
			// Each lookup reports a transport failure through a lambda that overwrites its local
			// status; otherwise the status stays Success. Both requests are issued before WaitAll
			// blocks on them.
			Task<object> resultTaxi;
			FailureReason taxiDriverStatus = FailureReason.Success;
			resultTaxi = Communication.OpenData.NYC.UrlHandler.GetTaxiDriverInfo(license, (reason) => { taxiDriverStatus = reason; });

			Task<Object> resultFHV;
			FailureReason fhvDriverStatus = FailureReason.Success;
			resultFHV = Communication.OpenData.NYC.UrlHandler.GetFHVDriverInfo (license, (reason) => {fhvDriverStatus = reason;});

			// WaitAll throws an AggregateException if either task faults. The status variables are
			// read only after it returns.
			Task.WaitAll(resultTaxi, resultFHV);

			var taxiDriverInfoArray = resultTaxi.Result as JArray;
			var fhvDriverInfoArray = resultFHV.Result as JArray;

			// Any failure status, or any result that is not a JSON array, counts as an error for
			// both sources together. If the session already holds a driver license, a record is
			// built from it instead, with the stored first name and category medallion for a taxi
			// license type or FHV otherwise. Without one, a null record is saved and unknown is
			// reported.
			if (taxiDriverStatus != FailureReason.Success || fhvDriverStatus != FailureReason.Success 
				|| taxiDriverInfoArray == null || fhvDriverInfoArray == null ) {
				Diagnostic.Debug("Error while tring to get NYC taxi driver info");
				Diagnostic.Debug("      taxiDriverStatus is " + taxiDriverStatus);
				Diagnostic.Debug("       fhvDriverStatus is " + fhvDriverStatus);
				Diagnostic.Debug("   taxiDriverInfoArray is " + taxiDriverInfoArray);
				Diagnostic.Debug("    fhvDriverInfoArray is " + fhvDriverInfoArray);
				if (TalderoDataStore.extraDriverLicense != null) {
					TalderoDriverInfo ret = new TalderoDriverInfo();
					ret.expirationDate = DateTime.Now.AddYears(2);
					ret.isWheelchairTrained = false;
					ret.licenseNumber = TalderoDataStore.extraDriverLicense;
					ret.name = TalderoDataStore.firstName;
					ret.category = TalderoDataStore.extraDriverLicenseType == TalderoExtraDriverLicenseType.taxi? DriverCategory.medallion : DriverCategory.FHV;
					ret.isWheelchairTrained = false;
					NewDriverDataStore.SaveDriverInfo(license, ret);
					return;
				}
				NewDriverDataStore.SaveDriverInfo(license, null);
				failure?.Invoke(GetDriverInfoStatus.unknown); 
				return;
			}
			else if (taxiDriverInfoArray.Count == 0 && fhvDriverInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundDriverInfo(license);
				failure?.Invoke(GetDriverInfoStatus.notFound);
				return;
			}
			// The first row of each set is used. The FHV row is applied after the taxi row, so its
			// expiration, license number and name win when both are present. Category flags are
			// OR-ed: a MEDALLION TAXI DRIVER row plus a FOR HIRE VEHICLE DRIVER row gives
			// medallion | FHV. Wheelchair training becomes true if either row says WAV.
			TalderoDriverInfo info = new TalderoDriverInfo();
			if (taxiDriverInfoArray != null && taxiDriverInfoArray.Count != 0) {
				var taxiDriver = taxiDriverInfoArray[0] as JObject;
				// DateTime.Parse uses the current culture and throws on text it cannot read. A
				// missing key makes the JObject indexer return null, and ToString on it then
				// throws.
				info.expirationDate = DateTime.Parse(taxiDriver["expiration_date"].ToString());
				info.licenseNumber = taxiDriver["license_number"].ToString();
				info.name = taxiDriver["name"].ToString();
				// A type outside the two known strings adds no category flag.
				switch (taxiDriver["type"].ToString()) {
					case "MEDALLION TAXI DRIVER":
						info.category |=  DriverCategory.medallion; break;
					case "FOR HIRE VEHICLE DRIVER":
						info.category |=  DriverCategory.FHV; break;
					default:
						Debugger.Break ();
						break;
				}
				if (taxiDriver["wheelchair_accessible_trained"] != null && taxiDriver["wheelchair_accessible_trained"].ToString() == "WAV") {
					info.isWheelchairTrained = true;
				}
			}
			if (fhvDriverInfoArray != null && fhvDriverInfoArray.Count != 0) {
				var fhvDriver = fhvDriverInfoArray[0] as JObject;
				info.expirationDate = DateTime.Parse(fhvDriver["expiration_date"].ToString());
				info.licenseNumber = fhvDriver["license_number"].ToString();
				info.name = fhvDriver["name"].ToString();
				switch (fhvDriver["type"].ToString()) {
					case "MEDALLION TAXI DRIVER":
						info.category |=  DriverCategory.medallion; break;
					case "FOR HIRE VEHICLE DRIVER":
						info.category |=  DriverCategory.FHV; break;
					default:
						Debugger.Break ();
						break;
				}
				if (fhvDriver["wheelchair_accessible_trained"] != null && fhvDriver["wheelchair_accessible_trained"].ToString() == "WAV") {
					info.isWheelchairTrained = true;
				}
			}
			NewDriverDataStore.SaveDriverInfo(license, info);
		}

		/// <summary>
		/// Vehicle counterpart of GetNYCDriverInfo. It queries the yellow and green cab data sets
		/// with the license upper-cased and blocks until both return.
		/// </summary>
		public void GetNYCVehicleInfo(string license, Action<GetVehicleInfoStatus> failure) {
			NewDriverDataStore.StartLoadingVehicleInfo(license);

			// Matched case-insensitively through ToUpper. It returns a canned
			// wheelchair-accessible medallion record expiring one year from now, with no network
			// call.
			if (license.ToUpper().Equals("1WT01")) {
				TalderoVehicleInfo info = new TalderoVehicleInfo();
				info.driverName = "BELVEVEX Test Driver";
				info.expirationDate = DateTime.Now.AddYears(1);
				info.license = license.ToUpper();
				info.licensePlate = "LP" + license.ToUpper();
				info.modelYear = "2017";
				info.VIN = "JTDKN3DU9D1637204";
				info.vehicleLicenseType = VehicleLicenseType.medallion;
				info.vehicleType = VehicleType.WAV;

				NewDriverDataStore.SaveVehicleInfo(license, info);
				return;	
			}
			Task<object> resultYellowCab;
			FailureReason yellowCabStatus = FailureReason.Success;
			resultYellowCab = Communication.OpenData.NYC.UrlHandler.GetYellowCabInfo(license.ToUpper(), (reason)=>{ yellowCabStatus = reason; });

			Task<object> resultGreenCab;
			FailureReason greenCabStatus = FailureReason.Success;
			resultGreenCab = Communication.OpenData.NYC.UrlHandler.GetGreenCabInfo (license.ToUpper(), (reason) => {greenCabStatus = reason;});

			Task.WaitAll(resultYellowCab, resultGreenCab);

			var yellowCabInfoArray = resultYellowCab.Result as JArray;
			var greenCabInfoArray = resultGreenCab.Result as JArray;

			// On error, a stored vehicle license, if any, yields a standard medallion record
			// expiring one year from now, with the plate set to the license text. Otherwise null
			// is saved and unknown is reported.
			if (yellowCabStatus != FailureReason.Success || greenCabStatus != FailureReason.Success 
				|| yellowCabInfoArray == null || greenCabInfoArray == null ) {
				Diagnostic.Debug("Error while tring to get NYC taxi cab info");
				Diagnostic.Debug(" yellowCabStatus is " + yellowCabStatus);
				Diagnostic.Debug("  greenCabStatus is " + greenCabStatus);
				Diagnostic.Debug("   yellowCabInfo is " + yellowCabInfoArray);
				Diagnostic.Debug("    greenCabInfo is " + greenCabInfoArray);

				if (TalderoDataStore.extraVehicleLicense != null) {
					TalderoVehicleInfo info = new TalderoVehicleInfo();
					info.driverName = TalderoDataStore.firstName;
					info.expirationDate = DateTime.Now.AddYears(1);
					info.license = TalderoDataStore.extraVehicleLicense;
					info.licensePlate = TalderoDataStore.extraVehicleLicense;
					info.modelYear = "2017";
					info.VIN = "JTDKN3DU9D1637204";
					info.vehicleLicenseType = VehicleLicenseType.medallion;
					info.vehicleType = VehicleType.standard;

					NewDriverDataStore.SaveVehicleInfo(license, info);
					return;	
				}
				NewDriverDataStore.SaveVehicleInfo(license, null);
				failure?.Invoke(GetVehicleInfoStatus.unknown);
				return;
			}
			else if (yellowCabInfoArray.Count == 0 && greenCabInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundVehicleInfo(license);
				failure?.Invoke(GetVehicleInfoStatus.notFound);
				return;
			}
			// Yellow row fields are applied first, and its expiration is set to one year from now
			// rather than read from the row. vehicle_type HYB or WAV is OR-ed into the type flags,
			// and medallion_type selects medallion or medallionNamed.
			TalderoVehicleInfo vehicleInfo = new TalderoVehicleInfo();
			if (yellowCabInfoArray != null &&  yellowCabInfoArray.Count != 0) {
				var cab = yellowCabInfoArray[0] as JObject;
				vehicleInfo.licensePlate = cab["dmv_license_plate_number"].ToString();
				vehicleInfo.license = cab["license_number"].ToString();
				vehicleInfo.expirationDate = DateTime.Now.AddYears(1);
				vehicleInfo.driverName = cab["name"].ToString();
				vehicleInfo.modelYear = cab["model_year"].ToString();
				vehicleInfo.VIN = cab["vehicle_vin_number"].ToString();
				if (cab["vehicle_type"] != null) {
					switch (cab["vehicle_type"].ToString()) {
						case "HYB": vehicleInfo.vehicleType |= VehicleType.HYB; break;
						case "WAV": vehicleInfo.vehicleType |= VehicleType.WAV; break;
						default:
							Debugger.Break();
							break;
					}
				}
				switch (cab["medallion_type"].ToString()) {
					case "OWNER MUST DRIVE":
						vehicleInfo.vehicleLicenseType = VehicleLicenseType.medallion;
						break;
					case "NAMED DRIVER":
						vehicleInfo.vehicleLicenseType = VehicleLicenseType.medallionNamed;
						break;
					default:
						Debugger.Break();
						break;
				}
			}
			// An inactive green row (active is NO) ends the lookup as notFound, even when the
			// yellow row matched. Otherwise the green row overwrites the yellow fields, reads its
			// own expiration date, adds WAV when listed and sets the license type to standard.
			if (greenCabInfoArray != null && greenCabInfoArray.Count != 0) {
				var cab = greenCabInfoArray[0] as JObject;
				if (cab["active"].ToString() == "NO") {
					NewDriverDataStore.NotFoundVehicleInfo(license);
					failure?.Invoke(GetVehicleInfoStatus.notFound);
					return;
				}
				vehicleInfo.licensePlate = cab["dmv_license_plate_number"].ToString();
				vehicleInfo.license = cab["vehicle_license_number"].ToString();
				vehicleInfo.expirationDate = DateTime.Parse(cab["expiration_date"].ToString());
				vehicleInfo.driverName = cab["name"].ToString();
				vehicleInfo.modelYear = cab["vehicle_year"].ToString();
				vehicleInfo.VIN = cab["vehicle_vin_number"].ToString();
				if (cab["wheelchair_accessible"] != null) {
					if (cab["wheelchair_accessible"].ToString() == "WAV")
						vehicleInfo.vehicleType |= VehicleType.WAV;
					else
						Debugger.Break();
				}
				vehicleInfo.vehicleLicenseType = VehicleLicenseType.standard;
			}
			NewDriverDataStore.SaveVehicleInfo(license, vehicleInfo);
		}
		#region Sign Up Data

		/// <summary>
		/// Assembles a full registration request from the arguments and the stored lists. Phone
		/// example: "+1 (212) 555-0100" loses its leading +1 by ordinal match, then every space,
		/// parenthesis and dash, giving "2125550100". Each First throws InvalidOperationException
		/// when nothing matches, so getAreasAndCategories must have loaded the lists and the
		/// new-driver city must be set.
		/// </summary>
		public void RegisterTLCDriver (string email, string password, string firstName, string lastName, string referralCode,string countryCode, string phoneNumber, TalderoDriverInfo driverInfo, Action<RegisterDriverStatus> failure, Action<TalderoNewDriverInfo> success) {
			var parms = new Dictionary<string, string >();
			parms["email"] = email;
			parms["password"] = password;
			parms["user_name"] = firstName;
			parms["last_name"] = lastName;

			// referral_code is sent only when non-empty; null and empty are treated alike.
			if (!String.IsNullOrEmpty(referralCode))
				parms["referral_code"] = referralCode;

			parms["country_code"] = countryCode;
			parms["phone_number"] = (phoneNumber.StartsWith("+1", StringComparison.Ordinal)? phoneNumber.Substring(2) : phoneNumber).Replace(" ", "").Replace("(", "").Replace(")", "").Replace("-", "");
			// Names are compared lower-cased, so an area named "New York" matches the city "new
			// york". Category, type and make take the first stored entries, and the model is the
			// first one belonging to the first brand.
			parms["driver_location"] = TalderoDataStore.servingAreas.First(area => area.name.ToLower().Equals(NewDriverDataStore.city.ToLower())).locationId;
			parms["category"] = TalderoDataStore.vehicleCategories.First().categoryId;

			parms["vehicle_type"] = TalderoDataStore.vehicleTypes.First().vehicleTypeId;
			parms["vehicle_make"] = TalderoDataStore.vehicleBrands.First().brandId;
			parms["vehicle_model"] = TalderoDataStore.vehicleModels.First(m => m.brandId.Equals(TalderoDataStore.vehicleBrands.First().brandId)).modelId;

			parms["vehicle_year"] = "2017";
			parms["vehicle_license_plate"] = "TALDERO";
			parms["vehicle_license"] = NewDriverDataStore.vehicleLicense;
			parms["vehicle_license"] = "&Medallion";
			parms["vehicle_license_type"] = TalderoExtraVehicleLicenseType.taxi.GetString();
			parms["vehicle_accessible"] = "Yes";
			parms["driver_license"] = driverInfo.licenseNumber;

			// The license type follows the lookup's category flags. Any record with the medallion
			// flag, including medallion | FHV, registers as taxi; everything else registers as
			// FHV.
			if (driverInfo.category.HasFlag(DriverCategory.medallion))
				parms["driver_license_type"] = TalderoExtraDriverLicenseType.taxi.GetString();
			else
				parms["driver_license_type"] = TalderoExtraDriverLicenseType.FHV.GetString();

			parms["driver_accessible"] = driverInfo.isWheelchairTrained? "Yes" : "No";
			parms["runtime_platform"] = DeviceService.instance.RuntimePlatform;

			registerDriver(parms, failure, success);
		} 

		/// <summary>
		/// Sends the registration. Rejections with alreadyInUse on email or phone map to the in-use
		/// statuses, and every other rejection maps to unknown.
		/// </summary>
		public void registerDriver(Dictionary<string, string> parms, Action<RegisterDriverStatus> failure, Action<TalderoNewDriverInfo> success) {
			UrlHandler.registerDriver(parms,
				(reason) => {
					failure?.Invoke(registerDriverStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(registerDriverStatusFromErrorCode(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});

		}

		/// <summary>
		/// Registration transport failures use the usual three-case mapping.
		/// </summary>
		private RegisterDriverStatus registerDriverStatusFromFailure(FailureReason reason ) {
			RegisterDriverStatus ret = RegisterDriverStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = RegisterDriverStatus.internalError; break;
				case FailureReason.noInternet: ret = RegisterDriverStatus.connectionError; break;
				case FailureReason.timeout: ret = RegisterDriverStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		private RegisterDriverStatus registerDriverStatusFromErrorCode(ResponseCode code, string response) {
			if (code == ResponseCode.alreadyInUse) {
				if (response.Equals ("email"))
					return RegisterDriverStatus.emailAlreadyInUse;
				if (response.Equals ("phone_number"))
					return RegisterDriverStatus.phoneAlreadyInUse;
			}
			return RegisterDriverStatus.unknown;
		}
		#endregion
			

		/// <summary>
		/// Rejects pictures over 2,097,152 bytes (2 × 1024 × 1024) before any request. A
		/// 2,097,153-byte image fails with pictureTooBig, while one of exactly 2,097,152 bytes is
		/// sent. On success the returned user info replaces the stored one before success is
		/// invoked.
		/// </summary>
		public void updateDriverPicture(string driverId, byte[] jpegPicture, Action<UpdateDriverPictureStatus> failure, Action success) {
			var parms = new Dictionary<string, string > ();
			parms ["user_id"] = driverId;
			if (jpegPicture.Length > 2_097_152) {
				failure?.Invoke (UpdateDriverPictureStatus.pictureTooBig);
				return;
			}
			UrlHandler.updateDriverPicture(parms, jpegPicture,
				(reason) => {
					failure?.Invoke(updateProfilePictureStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.notFound) {
							failure?.Invoke(UpdateDriverPictureStatus.notFound);
							return;
						}
						failure?.Invoke(UpdateDriverPictureStatus.internalError);
						return;
					}
					TalderoDataStore.saveUserInfo(ret.data);
					success?.Invoke();
				});
		}			

		private UpdateDriverPictureStatus updateProfilePictureStatusFromFailure(FailureReason reason ) {
			UpdateDriverPictureStatus ret = UpdateDriverPictureStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateDriverPictureStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateDriverPictureStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateDriverPictureStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Same size limit and flow as updateDriverPicture, for the vehicle picture; the reply is
		/// also stored as user info.
		/// </summary>
		public void updateVehiclePicture(string driverId, byte[] jpegPicture, Action<UpdateVehiclePictureStatus> failure, Action success) {
			var parms = new Dictionary<string, string > ();
			parms ["user_id"] = driverId;
			if (jpegPicture.Length > 2_097_152) {
				failure?.Invoke (UpdateVehiclePictureStatus.pictureTooBig);
				return;
			}
			UrlHandler.updateVehiclePicture(parms, jpegPicture,
				(reason) => {
					failure?.Invoke(updateVehiclePictureStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.notFound) {
							failure?.Invoke(UpdateVehiclePictureStatus.notFound);
							return;
						}
						failure?.Invoke(UpdateVehiclePictureStatus.internalError);
						return;
					}
					TalderoDataStore.saveUserInfo(ret.data);
					success?.Invoke();
				});
		}			

		private UpdateVehiclePictureStatus updateVehiclePictureStatusFromFailure(FailureReason reason ) {
			UpdateVehiclePictureStatus ret = UpdateVehiclePictureStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateVehiclePictureStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateVehiclePictureStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateVehiclePictureStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Fetches ratings and reviews. notFound has its own status and other rejections are
		/// internalError. The data is handed to the caller without being stored.
		/// </summary>
		public void getDriverReviews(string driverId, Action<GetDriverReviewStatus> failure, Action<TalderoDriverReviewInfo> success) {
			UrlHandler.GetDriverRating(new Dictionary<string, string> { { "user_id", driverId }},
				(reason) => {
					failure?.Invoke(getDriverReviewStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.notFound)
							failure?.Invoke(GetDriverReviewStatus.notFound);
						else
							failure?.Invoke(GetDriverReviewStatus.internalError);
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		private GetDriverReviewStatus getDriverReviewStatusFromFailure(FailureReason reason ) {
			GetDriverReviewStatus ret = GetDriverReviewStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = GetDriverReviewStatus.internalError; break;
				case FailureReason.noInternet: ret = GetDriverReviewStatus.connectionError; break;
				case FailureReason.timeout: ret = GetDriverReviewStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}


		/// <summary>
		/// Starts password recovery by email. On success the email is remembered in the new-driver
		/// store and any old otp is cleared. On any failure both are cleared, so later steps read
		/// null.
		/// </summary>
		public void checkDriverForPasswordRecovery(string email, Action<CheckDriverForPasswordRecoveryStatus> failure, Action success) {
			UrlHandler.DriverCheckForPasswordRecovery(new Dictionary<string, string> { { "email", email }, { "user_type", "driver" } },
				(reason) => {
					failure?.Invoke(checkDriverForPasswordRecoveryStatusFromFailure(reason));
					NewDriverDataStore.email = null;
					NewDriverDataStore.otp = null;
				}, 
				(ret) => {
					if (!ret.success) {
						NewDriverDataStore.email = null;
						NewDriverDataStore.otp = null;
						if (ret.responseCode == ResponseCode.notFound)
							failure?.Invoke(CheckDriverForPasswordRecoveryStatus.notFound);
						else
							failure?.Invoke(CheckDriverForPasswordRecoveryStatus.internalError);
						return;
					}
					NewDriverDataStore.email = email;
					NewDriverDataStore.otp = null;
					Diagnostic.Debug("Password recovery code sent");
					success?.Invoke();
				});
		}

		private CheckDriverForPasswordRecoveryStatus checkDriverForPasswordRecoveryStatusFromFailure(FailureReason reason ) {
			CheckDriverForPasswordRecoveryStatus ret = CheckDriverForPasswordRecoveryStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = CheckDriverForPasswordRecoveryStatus.internalError; break;
				case FailureReason.noInternet: ret = CheckDriverForPasswordRecoveryStatus.connectionError; break;
				case FailureReason.timeout: ret = CheckDriverForPasswordRecoveryStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Completes recovery with the emailed code and the new password. Error responses and
		/// success both clear the stored email and otp; a transport failure leaves them untouched.
		/// </summary>
		public void updateDriverPassword(string email, string otp, string newPassword, Action<UpdateDriverPasswordStatus> failure, Action success) {
			UrlHandler.UpdatePasswordRecovery(
				new Dictionary<string, string> { 
					{ "email", email }, 
					{ "user_type", "driver" },
					{ "otp", otp },
					{ "password", newPassword }},
				(reason) => {
					failure?.Invoke(updateDriverPasswordStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						NewDriverDataStore.email = null;
						NewDriverDataStore.otp = null;
						if (ret.responseCode == ResponseCode.notFound)
							failure?.Invoke(UpdateDriverPasswordStatus.notFound);
						else
							failure?.Invoke(UpdateDriverPasswordStatus.internalError);
						return;
					}
					NewDriverDataStore.email = null;
					NewDriverDataStore.otp = null;
					success?.Invoke();
				});
		}

		private UpdateDriverPasswordStatus updateDriverPasswordStatusFromFailure(FailureReason reason ) {
			UpdateDriverPasswordStatus ret = UpdateDriverPasswordStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateDriverPasswordStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateDriverPasswordStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateDriverPasswordStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}


		/// <summary>
		/// A password change goes through the general profile update. The current name, driver
		/// license, license type and wheelchair flag from the store are therefore resent together
		/// with the old and new passwords.
		/// </summary>
		public void chageDriverPassword(string oldPassword, string newPasword, Action<UpdateDriverProfileStatus> failure, Action success) {
			var parms = new Dictionary<string, string>();
			parms["user_id"] = TalderoDataStore.userId;
			parms["user_name"] = TalderoDataStore.firstName; 
			parms["last_name"] = TalderoDataStore.lastName; 
			parms["driver_license"] = TalderoDataStore.extraDriverLicense;
			// GetString turns the stored license type into its wire string, the same conversion
			// RegisterTLCDriver uses.
			parms["driver_license_type"] = TalderoDataStore.extraDriverLicenseType.GetString();
			parms["driver_accessible"] = TalderoDataStore.isWheelchairTrained? "Yes" : "No";

			parms["old_password"] = oldPassword;
			parms["new_password"] = newPasword;
			updateDriverProfile(parms, failure, success);
		}

		/// <summary>
		/// invalidParameter naming old_password becomes invalidPassword, and other rejections
		/// become internalError. The success callback runs before the returned user info is saved,
		/// so code inside it still sees the previously stored info.
		/// </summary>
		public void updateDriverProfile(Dictionary<string, string> parms, Action<UpdateDriverProfileStatus> failure, Action success) {
			UrlHandler.UpdateDriverProfile(parms,
				(reason) => {
					failure?.Invoke(updateDriverProfileStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						if (ret.responseCode == ResponseCode.invalidParameter && ret.response == "old_password") {
							failure?.Invoke(UpdateDriverProfileStatus.invalidPassword);
							return;
						}

						failure?.Invoke(UpdateDriverProfileStatus.internalError);
						return;
					}
					success?.Invoke();
					TalderoDataStore.saveUserInfo(ret.data);
				});
		}

		private UpdateDriverProfileStatus updateDriverProfileStatusFromFailure(FailureReason reason ) {
			UpdateDriverProfileStatus ret = UpdateDriverProfileStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateDriverProfileStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateDriverProfileStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateDriverProfileStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Same flow as updateDriverProfile without the password case; every rejection is
		/// internalError and the reply is saved after success.
		/// </summary>
		public void updateVehicleProfile(Dictionary<string, string> parms, Action<UpdateVehicleProfileStatus> failure, Action success) {
			UrlHandler.UpdateVehicleProfile(parms,
				(reason) => {
					failure?.Invoke(updateVehicleProfileStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(UpdateVehicleProfileStatus.internalError);
						return;
					}
					success?.Invoke();
					TalderoDataStore.saveUserInfo(ret.data); 
				});
		}

		private UpdateVehicleProfileStatus updateVehicleProfileStatusFromFailure(FailureReason reason ) {
			UpdateVehicleProfileStatus ret = UpdateVehicleProfileStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateVehicleProfileStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateVehicleProfileStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateVehicleProfileStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Runs each merchant's check with the stored driver and vehicle licenses. Each check that
		/// succeeds stores its own merchant, and failures go to the shared failure callback. An
		/// exception thrown while starting a check is caught and ends the loop, so later merchants
		/// are not checked.
		/// </summary>
		public void FindRideMerchant(IRideMerchant[] rideMerchants, Action<RideMerchantFailureReason> failure) {
			try {
				foreach (var rideMerchant in rideMerchants) {				
					rideMerchant.CheckDriverAndMedallion(TalderoDataStore.extraDriverLicense, TalderoDataStore.extraVehicleLicense, () => { TalderoDataStore.setRideMerchant(rideMerchant); } , failure);
				}
			}
			catch (System.Exception) {
				Debugger.Break ();
			}			
		}			

		#region Payment Methods

		/// <summary>
		/// Sends the home address only. Server rejections go through
		/// GetUpdateDriverPaymentInfoStatusFromErrorCode, like the ACH enrollment below.
		/// </summary>
		public void updateDriverPaymentAddressInfo(
			string driverId,
			string homeStreetAddress,
			string homeCityAddress,
			string homeStateAddress,
			string homeZipAddress,
			Action<UpdateDriverPaymentInfoStatus> failure, Action success 
		) {
			UrlHandler.UpdateDriverPaymentAddress(new Dictionary<string, string> { 
				{ "user_id", driverId },  
				{"home_street_address", homeStreetAddress}, 
				{"home_city_address", homeCityAddress},
				{"home_state_address", homeStateAddress},    
				{"home_zip_address", homeZipAddress}
			},
				(reason) => {
					failure?.Invoke(GetUpdateDriverPaymentInfoStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetUpdateDriverPaymentInfoStatusFromErrorCode(ret.responseCode,ret.response));
						return;
					}

					success?.Invoke();
				});
		}

		/// <summary>
		/// Enrolls ACH payouts. The birth date goes as three separate integer strings. The SSN has
		/// dashes and spaces removed, so "111-22 3333" is sent as "111223333"; other characters
		/// pass through unchanged.
		/// </summary>
		public void enrollDriverAchPayment(
			string driverId,
			string firstName,
			string lastName,
			string homeStreetAddress,
			string homeCityAddress,
			string homeStateAddress,
			string homeZipAddress,
			int dayOfBirth,
			int monthOfBirth,
			int yearOfBirth,
			string ssn,
			string bankAccountNumber,
			string bankRoutingNumber,
			Action<UpdateDriverPaymentInfoStatus> failure, Action success 
		) {
			UrlHandler.EnrollDriverAchPayment(new Dictionary<string, string> { 
				{ "user_id", driverId },  
				{"first_name", firstName}, 
				{"last_name", lastName}, 
				{"home_street_address", homeStreetAddress}, 
				{"home_city_address", homeCityAddress},
				{"home_state_address", homeStateAddress},    
				{"home_zip_address", homeZipAddress},
				{"day_of_birth", dayOfBirth.ToString()},
				{"month_of_birth", monthOfBirth.ToString()},
				{"year_of_birth", yearOfBirth.ToString()},    
				{"ssn", ssn.Replace("-", "").Replace(" ", "")},
				{"bank_account_number", bankAccountNumber},
				{"bank_routing_number", bankRoutingNumber},
			},
				(reason) => {
					failure?.Invoke(GetUpdateDriverPaymentInfoStatusFromFailure(reason));

				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetUpdateDriverPaymentInfoStatusFromErrorCode(ret.responseCode,ret.response));
						return;
					}

					success?.Invoke();
				});
		}

		private UpdateDriverPaymentInfoStatus GetUpdateDriverPaymentInfoStatusFromFailure(FailureReason reason) {
			UpdateDriverPaymentInfoStatus ret = UpdateDriverPaymentInfoStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = UpdateDriverPaymentInfoStatus.internalError; break;
				case FailureReason.noInternet: ret = UpdateDriverPaymentInfoStatus.connectionError; break;
				case FailureReason.timeout: ret = UpdateDriverPaymentInfoStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}
		/// <summary>
		/// Maps server error codes: notFound to driverNotFound, internalError and invalidParameter
		/// both to internalError, and anything else to unknown. The error text is not consulted.
		/// </summary>
		private UpdateDriverPaymentInfoStatus GetUpdateDriverPaymentInfoStatusFromErrorCode(ResponseCode errorCode,string error) {
			UpdateDriverPaymentInfoStatus ret = UpdateDriverPaymentInfoStatus.unknown;
			switch (errorCode) {
				case ResponseCode.notFound: ret = UpdateDriverPaymentInfoStatus.driverNotFound; break;
				case ResponseCode.internalError: ret = UpdateDriverPaymentInfoStatus.internalError; break;
				case ResponseCode.invalidParameter: ret = UpdateDriverPaymentInfoStatus.internalError; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Fetches the ACH payout info for the logged-in user and passes it to the caller without
		/// storing it.
		/// </summary>
		public void getDriverPaymentInfo(Action<GetDriverPaymentInfoStatus> failure, Action<TalderoACHPayoutInfo> success) {
			UrlHandler.GetDriverPaymentAddress(new Dictionary<string, string> { 
					{ "user_id", TalderoDataStore.userId }
				},
				(reason) => {
					failure?.Invoke(GetDriverPaymentAddressStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetDriverPaymentInfoStatusFromErrorCode(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		private GetDriverPaymentInfoStatus GetDriverPaymentAddressStatusFromFailure(FailureReason reason ) {
			GetDriverPaymentInfoStatus ret = GetDriverPaymentInfoStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = GetDriverPaymentInfoStatus.internalError; break;
				case FailureReason.noInternet: ret = GetDriverPaymentInfoStatus.connectionError; break;
				case FailureReason.timeout: ret = GetDriverPaymentInfoStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}
		/// <summary>
		/// Same code mapping as the payment update, but notFound keeps the plain notFound status.
		/// </summary>
		private GetDriverPaymentInfoStatus GetDriverPaymentInfoStatusFromErrorCode(ResponseCode errorCode,string error) {
			GetDriverPaymentInfoStatus ret = GetDriverPaymentInfoStatus.unknown;
			switch (errorCode) {
				case ResponseCode.notFound: ret = GetDriverPaymentInfoStatus.notFound; break;
				case ResponseCode.internalError: ret = GetDriverPaymentInfoStatus.internalError; break;
				case ResponseCode.invalidParameter: ret = GetDriverPaymentInfoStatus.internalError; break;
				default:
					break;
			}
			return ret;
		}
		#endregion

		/// <summary>
		/// The payout history request and the full payout request below share one status enum and
		/// its mappings. Both send the logged-in driver id and return a payout history.
		/// </summary>
		public void getDriverPayoutHistory(Action<PayoutHistoryStatus> failure, Action<TalderoDriverPayoutHistory> success) {
			UrlHandler.getPayoutHistory(new Dictionary<string, string> { 
				{ "driver_id", TalderoDataStore.userId }
			},
				(reason) => {
					failure?.Invoke(GetPayoutHistoryStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetPayoutHistoryStatusFromErrorCode(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		public void requestFullPayout(Action<PayoutHistoryStatus> failure, Action<TalderoDriverPayoutHistory> success) {
			UrlHandler.requestFullPayout(new Dictionary<string, string> { 
				{ "driver_id", TalderoDataStore.userId }
			},
				(reason) => {
					failure?.Invoke(GetPayoutHistoryStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetPayoutHistoryStatusFromErrorCode(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		private PayoutHistoryStatus GetPayoutHistoryStatusFromFailure(FailureReason reason ) {
			PayoutHistoryStatus ret = PayoutHistoryStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = PayoutHistoryStatus.internalError; break;
				case FailureReason.noInternet: ret = PayoutHistoryStatus.connectionError; break;
				case FailureReason.timeout: ret = PayoutHistoryStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}
		/// <summary>
		/// notFound is not listed here, so it ends up as unknown.
		/// </summary>
		private PayoutHistoryStatus GetPayoutHistoryStatusFromErrorCode(ResponseCode errorCode,string error) {
			PayoutHistoryStatus ret = PayoutHistoryStatus.unknown;
			switch (errorCode) {
				case ResponseCode.internalError: ret = PayoutHistoryStatus.internalError; break;
				case ResponseCode.invalidParameter: ret = PayoutHistoryStatus.internalError; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Converts both bounds to UTC unless they already are; ToUniversalTime treats Local and
		/// Unspecified values as local time. Bounds are formatted as dot-separated fields, so
		/// 9:05:03 on a given day ends in "09.05.03", with no zone marker added.
		/// </summary>
		public void getDriverEarnings(DateTime from, DateTime to, Action<GetEarningsStatus> failure, Action<TalderoDriverEarnings> success) {

			var fromUTC = from.Kind == DateTimeKind.Utc ? from : from.ToUniversalTime();
			var toUTC = to.Kind == DateTimeKind.Utc ? to : to.ToUniversalTime();

			UrlHandler.getDriverEarnings(new Dictionary<string, string> { 
				{ "driver_id", TalderoDataStore.userId },
				{ "from_YYYY_MM_DD_HH_MM_SSZ", fromUTC.ToString("yyyy.MM.dd.HH.mm.ss")},
				{ "to_YYYY_MM_DD_HH_MM_SSZ", toUTC.ToString("yyyy.MM.dd.HH.mm.ss")}
			},
				(reason) => {
					failure?.Invoke(GetGetEarningsStatusFromFailure(reason));
				}, 
				(ret) => {
					if (!ret.success) {
						failure?.Invoke(GetGetEarningsStatusFromErrorCode(ret.responseCode, ret.response));
						return;
					}
					success?.Invoke(ret.data);
				});
		}

		private GetEarningsStatus GetGetEarningsStatusFromFailure(FailureReason reason ) {
			GetEarningsStatus ret = GetEarningsStatus.unknown;
			switch (reason) {
				case FailureReason.internalError: ret = GetEarningsStatus.internalError; break;
				case FailureReason.noInternet: ret = GetEarningsStatus.connectionError; break;
				case FailureReason.timeout: ret = GetEarningsStatus.timeout; break;
				default:
					break;
			}
			return ret;
		}
		/// <summary>
		/// As with the payout mapping, notFound and any other code become unknown.
		/// </summary>
		private GetEarningsStatus GetGetEarningsStatusFromErrorCode(ResponseCode errorCode,string error) {
			GetEarningsStatus ret = GetEarningsStatus.unknown;
			switch (errorCode) {
				case ResponseCode.internalError: ret = GetEarningsStatus.internalError; break;
				case ResponseCode.invalidParameter: ret = GetEarningsStatus.internalError; break;
				default:
					break;
			}
			return ret;
		}

		/// <summary>
		/// Chooses the city's lookup. The stored location id is matched against the serving areas,
		/// falling back to New York when there is no id or no match. Boston is checked before
		/// Cambridge, and either the area name or the new-driver city can select a city. When the
		/// area name is neither, the new-driver city must be non-null for Equals.
		/// </summary>
		public void GetDriverInfo(string license, Action<GetDriverInfoStatus> failure) {
			var cityName = "New York";
			if (TalderoDataStore.LocationId != null) {
				var area = TalderoDataStore.servingAreas.FirstOrDefault (a => a.locationId.Equals (TalderoDataStore.LocationId));
				if (area != null) {
					cityName = area.name;
				}
			}

			if (cityName == "Boston" || NewDriverDataStore.city.Equals("Boston")) {
				this.GetBostonDriverInfo (license, failure);
				return;
			}
			if (cityName == "Cambridge" || NewDriverDataStore.city.Equals("Cambridge")) {
				this.GetCambridgeDriverInfo (license, failure);
				return;
			}
			this.GetNYCDriverInfo (license, failure);
		}

		/// <summary>
		/// Single-source lookup for Boston hackney records. The error fallback always uses category
		/// medallion, and only the value Yes marks wheelchair training.
		/// </summary>
		public void GetBostonDriverInfo(string license, Action<GetDriverInfoStatus> failure) {
			NewDriverDataStore.StartLoadingDriverInfo(license);

			Task<object> resultTaxi;
			FailureReason taxiDriverStatus = FailureReason.Success;
			resultTaxi = Communication.OpenData.Boston.UrlHandler.GetTaxiDriverInfo(license, (reason) => { taxiDriverStatus = reason; });

			Task.WaitAll(resultTaxi);

			var taxiDriverInfoArray = resultTaxi.Result as JArray;


			if (taxiDriverStatus != FailureReason.Success || taxiDriverInfoArray == null ) {
				if (TalderoDataStore.extraDriverLicense != null) {
					TalderoDriverInfo ret = new TalderoDriverInfo();
					ret.expirationDate = DateTime.Now.AddYears(2);
					ret.isWheelchairTrained = false;
					ret.licenseNumber = TalderoDataStore.extraDriverLicense;
					ret.name = TalderoDataStore.firstName;
					ret.category = DriverCategory.medallion;
					ret.isWheelchairTrained = false;
					NewDriverDataStore.SaveDriverInfo(license, ret);
					return;
				}
				NewDriverDataStore.SaveDriverInfo(license, null);
				failure?.Invoke(GetDriverInfoStatus.unknown); 
				return;
			}
			else if (taxiDriverInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundDriverInfo(license);
				failure?.Invoke(GetDriverInfoStatus.notFound);
				return;
			}
			TalderoDriverInfo info = new TalderoDriverInfo();
			if (taxiDriverInfoArray != null && taxiDriverInfoArray.Count != 0) {
				var taxiDriver = taxiDriverInfoArray[0] as JObject;
				info.expirationDate = DateTime.Parse(taxiDriver["expiration_date"].ToString());
				info.licenseNumber = taxiDriver["hackney_id_number"].ToString();
				// Name is last name, comma, first name with no space: last name A and first name B
				// give "A,B".
				info.name = taxiDriver["last_name"].ToString() + "," + taxiDriver["first_name"].ToString();
				info.category = DriverCategory.medallion;

				if (taxiDriver["wheelchair_accessible_trained"] != null && taxiDriver["wheelchair_accessible_trained"].ToString() == "Yes") {
					info.isWheelchairTrained = true;
				}
			}
			NewDriverDataStore.SaveDriverInfo(license, info);
		}
		/// <summary>
		/// Same as GetBostonDriverInfo, against the Cambridge data set.
		/// </summary>
		public void GetCambridgeDriverInfo(string license, Action<GetDriverInfoStatus> failure) {
			NewDriverDataStore.StartLoadingDriverInfo(license);

			Task<object> resultTaxi;
			FailureReason taxiDriverStatus = FailureReason.Success;
			resultTaxi = Communication.OpenData.Cambridge.UrlHandler.GetTaxiDriverInfo(license, (reason) => { taxiDriverStatus = reason; });

			Task.WaitAll(resultTaxi);

			var taxiDriverInfoArray = resultTaxi.Result as JArray;


			if (taxiDriverStatus != FailureReason.Success || taxiDriverInfoArray == null ) {
				if (TalderoDataStore.extraDriverLicense != null) {
					TalderoDriverInfo ret = new TalderoDriverInfo();
					ret.expirationDate = DateTime.Now.AddYears(2);
					ret.isWheelchairTrained = false;
					ret.licenseNumber = TalderoDataStore.extraDriverLicense;
					ret.name = TalderoDataStore.firstName;
					ret.category = DriverCategory.medallion;
					ret.isWheelchairTrained = false;
					NewDriverDataStore.SaveDriverInfo(license, ret);
					return;
				}
				NewDriverDataStore.SaveDriverInfo(license, null);
				failure?.Invoke(GetDriverInfoStatus.unknown); 
				return;
			}
			else if (taxiDriverInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundDriverInfo(license);
				failure?.Invoke(GetDriverInfoStatus.notFound);
				return;
			}
			TalderoDriverInfo info = new TalderoDriverInfo();
			if (taxiDriverInfoArray != null && taxiDriverInfoArray.Count != 0) {
				var taxiDriver = taxiDriverInfoArray[0] as JObject;
				info.expirationDate = DateTime.Parse(taxiDriver["expiration_date"].ToString());
				info.licenseNumber = taxiDriver["hackney_id_number"].ToString();
				info.name = taxiDriver["last_name"].ToString() + "," + taxiDriver["first_name"].ToString();
				info.category = DriverCategory.medallion;

				if (taxiDriver["wheelchair_accessible_trained"] != null && taxiDriver["wheelchair_accessible_trained"].ToString() == "Yes") {
					info.isWheelchairTrained = true;
				}
			}
			NewDriverDataStore.SaveDriverInfo(license, info);
		}

		/// <summary>
		/// Unlike GetDriverInfo, this writes the resolved city into both stores before dispatching.
		/// The new-driver city check therefore matches cityName, and RegisterTLCDriver later
		/// resolves its area from it.
		/// </summary>
		public void GetVehicleInfo(string license, Action<GetVehicleInfoStatus> failure) {
			var cityName = "New York";
			if (TalderoDataStore.LocationId != null) {
				var area = TalderoDataStore.servingAreas.FirstOrDefault (a => a.locationId.Equals (TalderoDataStore.LocationId));
				if (area != null) {
					cityName = area.name;
				}
			}
			NewDriverDataStore.city = cityName;
			TalderoDataStore.setCity(cityName);

			if (cityName == "Boston" || NewDriverDataStore.city.Equals("Boston")) {
				this.GetBostonVehicleInfo (license, failure);
				return;
			}
			if (cityName == "Cambridge" || NewDriverDataStore.city.Equals("Cambridge")) {
				this.GetCambridgeVehicleInfo (license, failure);
				return;
			}
			this.GetNYCVehicleInfo (license, failure);
		}		
		/// <summary>
		/// Cambridge cab lookup: the plate comes from ma_registration, the license from
		/// medallion_number and the name from d_b_a. A missing model year defaults to "2018" and a
		/// missing color to "white"; color is lower-cased and the VIN upper-cased. The row sets no
		/// vehicle type or license type.
		/// </summary>
		public void GetCambridgeVehicleInfo(string license, Action<GetVehicleInfoStatus> failure) {
			NewDriverDataStore.StartLoadingVehicleInfo(license);
			Task<object> resultYellowCab;
			FailureReason yellowCabStatus = FailureReason.Success;
			resultYellowCab = Communication.OpenData.Cambridge.UrlHandler.GetYellowCabInfo(license.ToUpper(), (reason)=>{ yellowCabStatus = reason; });

			Task.WaitAll(resultYellowCab);

			var yellowCabInfoArray = resultYellowCab.Result as JArray;

			if (yellowCabStatus != FailureReason.Success || yellowCabInfoArray == null ) {
				Diagnostic.Debug("Error while tring to get Cambridge taxi cab info");
				Diagnostic.Debug(" yellowCabStatus is " + yellowCabStatus);
				Diagnostic.Debug("   yellowCabInfo is " + yellowCabInfoArray);

				if (TalderoDataStore.extraVehicleLicense != null) {
					TalderoVehicleInfo info = new TalderoVehicleInfo();
					info.driverName = TalderoDataStore.firstName;
					info.expirationDate = DateTime.Now.AddYears(1);
					info.license = TalderoDataStore.extraVehicleLicense;
					info.licensePlate = TalderoDataStore.extraVehicleLicense;
					info.modelYear = "2017";
					info.VIN = "JTDKN3DU9D1637204";
					info.vehicleLicenseType = VehicleLicenseType.medallion;
					info.vehicleType = VehicleType.standard;
					NewDriverDataStore.SaveVehicleInfo(license, info);
					return;	
				}
				NewDriverDataStore.SaveVehicleInfo(license, null);
				failure?.Invoke(GetVehicleInfoStatus.unknown);
				return;
			}
			else if (yellowCabInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundVehicleInfo(license);
				failure?.Invoke(GetVehicleInfoStatus.notFound);
				return;
			}
			TalderoVehicleInfo vehicleInfo = new TalderoVehicleInfo();
			if (yellowCabInfoArray != null &&  yellowCabInfoArray.Count != 0) {
				var cab = yellowCabInfoArray[0] as JObject;
				vehicleInfo.licensePlate = cab["ma_registration"].ToString();

				vehicleInfo.license = cab["medallion_number"].ToString();
				vehicleInfo.expirationDate = DateTime.Now.AddYears(1);
				vehicleInfo.driverName = cab["d_b_a"].ToString();

				vehicleInfo.modelYear = cab["model_year"] != null ? cab["model_year"].ToString() : "2018";
				vehicleInfo.color = cab["color"] != null ? cab["color"].ToString().ToLower() : "white";

				vehicleInfo.VIN = cab["vin"].ToString().ToUpper ();
			}
			NewDriverDataStore.SaveVehicleInfo(license, vehicleInfo);
		}

		/// <summary>
		/// Same mapping as the Cambridge lookup, against Boston data. It adds WAV when a driver
		/// record already loaded into the new-driver store is wheelchair trained, so that only
		/// applies if the driver lookup finished first.
		/// </summary>
		public void GetBostonVehicleInfo(string license, Action<GetVehicleInfoStatus> failure) {
			NewDriverDataStore.StartLoadingVehicleInfo(license);
			Task<object> resultYellowCab;
			FailureReason yellowCabStatus = FailureReason.Success;
			resultYellowCab = Communication.OpenData.Boston.UrlHandler.GetYellowCabInfo(license.ToUpper(), (reason)=>{ yellowCabStatus = reason; });

			Task.WaitAll(resultYellowCab);

			var yellowCabInfoArray = resultYellowCab.Result as JArray;

			if (yellowCabStatus != FailureReason.Success || yellowCabInfoArray == null ) {
				Diagnostic.Debug("Error while tring to get Cambridge taxi cab info");
				Diagnostic.Debug(" yellowCabStatus is " + yellowCabStatus);
				Diagnostic.Debug("   yellowCabInfo is " + yellowCabInfoArray);

				if (TalderoDataStore.extraVehicleLicense != null) {
					TalderoVehicleInfo info = new TalderoVehicleInfo();
					info.driverName = TalderoDataStore.firstName;
					info.expirationDate = DateTime.Now.AddYears(1);
					info.license = TalderoDataStore.extraVehicleLicense;
					info.licensePlate = TalderoDataStore.extraVehicleLicense;
					info.modelYear = "2017";
					info.VIN = "JTDKN3DU9D1637204";
					info.vehicleLicenseType = VehicleLicenseType.medallion;
					info.vehicleType = VehicleType.standard;
					NewDriverDataStore.SaveVehicleInfo(license, info);
					return;	
				}
				NewDriverDataStore.SaveVehicleInfo(license, null);
				failure?.Invoke(GetVehicleInfoStatus.unknown);
				return;
			}
			else if (yellowCabInfoArray.Count == 0) {
				NewDriverDataStore.NotFoundVehicleInfo(license);
				failure?.Invoke(GetVehicleInfoStatus.notFound);
				return;
			}
			TalderoVehicleInfo vehicleInfo = new TalderoVehicleInfo();
			if (yellowCabInfoArray != null &&  yellowCabInfoArray.Count != 0) {
				var cab = yellowCabInfoArray[0] as JObject;
				vehicleInfo.licensePlate = cab["ma_registration"].ToString();

				vehicleInfo.license = cab["medallion_number"].ToString();
				vehicleInfo.expirationDate = DateTime.Now.AddYears(1);
				vehicleInfo.driverName = cab["d_b_a"].ToString();

				vehicleInfo.modelYear = cab["model_year"] != null ? cab["model_year"].ToString() : "2018";
				vehicleInfo.color = cab["color"] != null ? cab["color"].ToString().ToLower() : "white";

				vehicleInfo.VIN = cab["vin"].ToString().ToUpper ();
				if (NewDriverDataStore.driverInfo != null && NewDriverDataStore.driverInfo.isWheelchairTrained) {
					vehicleInfo.vehicleType = VehicleType.WAV;
				}
			}
			NewDriverDataStore.SaveVehicleInfo(license, vehicleInfo);
		}
	}
}
