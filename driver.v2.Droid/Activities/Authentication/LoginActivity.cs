/*
 * Runs the driver sign-in screen. At start it checks the overlay and runtime permissions, then
 * starts location updates once they are granted. On each resume it restores the saved email and
 * password and may press the log-in button itself. Log-in runs on a pool thread through the user
 * manager; on success it saves the credentials, optionally loads areas, driver, vehicle and
 * merchant data, then fetches the dashboard. A ride in pending-payment state is marked paid in
 * cash before moving on, and an unverified driver is sent to add a missing picture or payout
 * details, or is logged out.
 */
using System;

using System.Threading;
using System.Timers;
using System.Resources;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Locations;
using Android.Runtime;
using Android.Content.PM;
using Android.Provider;
using Android.Preferences;
using Android.Util;
using Android.Views;
using driver.v2.Droid.Common.Constants;
using Communication.FenleNia;

using Model;
using Model.Ride;
using Model.User;

using Utilities;

using Taldero;

namespace driver.v2.Droid.Activities.Authentication
{
    [Activity(Label = "LoginActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : BaseActivity, IActivityTalderoExtended, ILocationListener
    {
        /// <summary>
        /// Checked together in OnCreate and requested together with request code 0. Only a refusal
        /// of the two location entries stops the flow in OnRequestPermissionsResult; refusals of
        /// the others are let through.
        /// </summary>
        readonly string[] PermissionsLocation =
        {
          Android.Manifest.Permission.SystemAlertWindow,
          Android.Manifest.Permission.AccessCoarseLocation,
          Android.Manifest.Permission.AccessFineLocation,
          Android.Manifest.Permission.CallPhone,
          Android.Manifest.Permission.RecordAudio,
        };
        /// <summary>
        /// Starts true and is cleared in OnCreate when any listed permission is missing, and set
        /// back to true only in OnRequestPermissionsResult. OnResume and OnActivityResult read it
        /// to choose between starting location updates and asking again.
        /// </summary>
        private bool havePermission = true;
        /// <summary>
        /// Fetched on the first setupLocationManager call and reused on later calls, since that
        /// method runs again from OnResume, OnActivityResult and the permission result.
        /// </summary>
        LocationManager _locMgr;


        /// <summary>
        /// Set while the profile-picture screen is open, and cleared inside the logout callback
        /// that follows its result in OnActivityResult.
        /// </summary>
        bool collectingMissedUserPicture;
        /// <summary>
        /// Set when the payout-details query starts and not cleared anywhere in this class, so that
        /// query runs at most once per instance of the activity.
        /// </summary>
        bool checkingIfNeedToProvidePayment;

        EditText emailField, passwordField;
        TextView forgotPasswordBtn, logInBtn, versionText;
        /// <summary>
        /// Filled in OnResume. ReadStoredPassword and GetExtraInfo both write through editor, so
        /// they rely on OnResume having run first.
        /// </summary>
        ISharedPreferences prefs;
        ISharedPreferencesEditor editor;
        /// <summary>
        /// The overlay check comes before the permission request. When it returns false, the system
        /// settings screen is open and the permission request or location start waits for
        /// OnActivityResult instead.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoginMain);

            SetupOutlets();
            SetupButtons();
            // One missing permission is enough to mark the whole set as not granted.
            foreach (var permission in PermissionsLocation)
            {
                if (CheckSelfPermission(permission) != Permission.Granted)
                {
                    havePermission = false;
                }
            }

            this.SoftKeyboardVisibleChanged += LoginActivity_SoftKeyboardVisibleChanged;

            if (checkDrawOverlayPermission())
            {
                if (!havePermission)
                {
                    RequestLocationPermissions();
                    return;
                }
                else
                {
                    setupLocationManager();
                }
            }
        }

        /// <summary>
        /// Runs after OnCreate and again on every return from a launched screen. Each time it
        /// restarts location updates when allowed, refills both fields from storage and ends with
        /// the automatic log-in check, which needs the fields already filled.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (havePermission)
            {
                setupLocationManager();
            }
            prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            editor = prefs.Edit();
            emailField.Text = prefs.GetString("email", "");
            passwordField.Text = ReadStoredPassword();

            autoLogin();
        }

        /// <summary>
        /// Moves a password left in plain preferences into secure storage, deletes the preference
        /// entry and returns the password; with no plain copy it reads secure storage instead,
        /// giving "" when nothing is there. If secure storage throws, it falls back to the plain
        /// value, or "" when there was none, and the plain entry is then kept. The async calls are
        /// blocked on, so this runs synchronously on the UI thread during OnResume.
        /// </summary>
        private string ReadStoredPassword()
        {
            string stored = prefs.GetString("password", null);
            try
            {
                if (stored != null)
                {
                    Xamarin.Essentials.SecureStorage.SetAsync("password", stored).GetAwaiter().GetResult();
                    editor.Remove("password");
                    editor.Apply();
                    return stored;
                }
                return Xamarin.Essentials.SecureStorage.GetAsync("password").GetAwaiter().GetResult() ?? "";
            }
            catch (Exception)
            {
                return stored ?? "";
            }
        }

        void setupLocationManager()
        {
            // ?? keeps an existing manager; the as cast gives null if the service is not a
            // LocationManager.
            _locMgr = _locMgr ?? GetSystemService(Context.LocationService) as LocationManager;

            Criteria criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine,
                PowerRequirement = Power.NoRequirement,
                BearingRequired = true
            };

            // Passing true limits the choice to enabled providers, so null or empty means none
            // fits and no updates are requested.
            string bestProvider = _locMgr.GetBestProvider(criteriaForLocationService, true);

            if (!string.IsNullOrEmpty(bestProvider))
            {
                // Asks for updates every 2000 ms or after 1 metre of movement, delivered to
                // OnLocationChanged. The passive provider's last known fix is published right away
                // so a position goes out before the first update arrives.
                _locMgr.RequestLocationUpdates(bestProvider, 2000, 1, this);
                TalderoLocationManager.PublishLocationUpdate(this, _locMgr.GetLastKnownLocation(LocationManager.PassiveProvider));
            }
            else
            {
                Log.Warn("LocationDemo", "Could not determine a location provider.");
            }
        }

        /// <summary>
        /// If Android reports that a rationale should be shown for any listed permission, an
        /// explanation dialog comes first and the request is made from its button. Otherwise the
        /// system prompt opens directly.
        /// </summary>
        void RequestLocationPermissions()
        {
            bool needsRational = false;
            foreach (var permission in PermissionsLocation)
            {
                if (ShouldShowRequestPermissionRationale(permission))
                {
                    needsRational = true;
                    break;
                }
            }

            if (needsRational)
            {
                ShowAlert("Need permission", "We need to have access to your position so we can get you trips and access to your mic in case of you need to talk to the passenger.", () =>
                {
                    RequestPermissions(PermissionsLocation, 0);
                });
            }
            else
            {
                RequestPermissions(PermissionsLocation, 0);
            }
        }

        /// <summary>
        /// Only a refused coarse or fine location permission stops here, with an alert whose button
        /// kills the process. Refusals of overlay, phone or audio fall through, after which
        /// havePermission is set and location updates start.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; ++i)
            {
                if (grantResults[i] != Permission.Granted)
                {
                    if (permissions[i] == Android.Manifest.Permission.AccessCoarseLocation || permissions[i] == Android.Manifest.Permission.AccessFineLocation)
                    {
                        ShowAlert("Need Location access", "Cannot Continue without Location access. Please enable and try again.", () =>
                        {
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        });
                        return;
                    }
                }
            }

            havePermission = true;
            setupLocationManager();
        }

        /// <summary>
        /// The picture and payout screens both return under CollectMissedUserInfo. The driver is
        /// logged out whatever the result, and only Result.Ok restarts at
        /// InitialAuthenticationActivity with ClearTop. Every other request code, including 10101
        /// from the overlay settings screen, resumes the permission or location step that OnCreate
        /// left waiting.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == RequestCodes.CollectMissedUserInfo)
            {
                Singleton.driver.userManager.doLogout(() =>
                {
                    collectingMissedUserPicture = false;
                    if (resultCode == Result.Ok)
                    {
                        Intent returnIntent = new Intent(this, typeof(InitialAuthenticationActivity));
                        returnIntent.AddFlags(ActivityFlags.ClearTop);
                        RestartActivity(returnIntent);
                    }
                });
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);

            if (!havePermission)
            {
                RequestLocationPermissions();
            }
            else
            {
                setupLocationManager();
            }
        }

        /// <summary>
        /// Below API 23 overlays need no runtime grant. Otherwise, when drawing overlays is not yet
        /// allowed, it opens the system overlay settings page for this package under request code
        /// 10101 and returns false. The answer comes back through OnActivityResult.
        /// </summary>
        public bool checkDrawOverlayPermission() 
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }
            if (!Settings.CanDrawOverlays(this))
            {
                Intent intent = new Intent(Settings.ActionManageOverlayPermission, Android.Net.Uri.Parse("package:" + PackageName));
                StartActivityForResult(intent, 10101);
                return false;
            }
            else
            {
                return true;
            }
        }
       

        /// <summary>
        /// Must run before SetupButtons and OnResume, which both use these views.
        /// </summary>
        void SetupOutlets()
        {
            emailField = FindViewById<EditText>(Resource.Id.emailField);
            passwordField = FindViewById<EditText>(Resource.Id.passwordField);
            logInBtn = FindViewById<TextView>(Resource.Id.logInBtn);
            forgotPasswordBtn = FindViewById<TextView>(Resource.Id.forgotPasswordBtn);
            versionText = FindViewById<TextView>(Resource.Id.gStatusTxtHolder);
        }

        /// <summary>
        /// Presses log in on the user's behalf when the string stored under "date" in the private
        /// autoLogin preferences equals today's short date string. Both strings come from the
        /// current culture's short date format, so the match depends on that format staying the
        /// same.
        /// </summary>
        private void autoLogin()
        {
            String currentDate;
            DateTime now = DateTime.Today.Date;
            currentDate = now.ToShortDateString();
            String lastLoginDate = GetSharedPreferences("autoLogin", FileCreationMode.Private).GetString("date", "");

            if (currentDate.Equals(lastLoginDate))
            {
                logInBtn.PerformClick();
            }
        }

        void SetupButtons()
        {

            // Shows the loading overlay on the UI thread, then runs Login on a pool thread, so its
            // field checks and the network call happen off the UI thread.
            logInBtn.Click += (object sender, EventArgs e) => 
            {
                this.ShowLoadingOverlay("Please Wait ...", "Logging in");
                ThreadPool.QueueUserWorkItem(o => Login());
            };

            forgotPasswordBtn.Click += (object sender, EventArgs e) => ForgotPassword();

            versionText.Text = "Taldero v" + MainApplication.getFullVersionString();

        }

        /// <summary>
        /// Hides the version line while the soft keyboard is up. When the keyboard hides, a
        /// one-shot 10 ms timer brings the line back; Elapsed fires on a pool thread, so the view
        /// change is posted with RunOnUiThread.
        /// </summary>
        private void LoginActivity_SoftKeyboardVisibleChanged(object sender, EventArgs e)
        {
            if (SoftKeyboardVisible)
            {
                versionText.Visibility = ViewStates.Gone;
            }
            else
            {
                System.Timers.Timer timer = new System.Timers.Timer(10)
                {
                    AutoReset = false
                };
                timer.Elapsed += (System.Object etimer, System.Timers.ElapsedEventArgs eea) =>
                {
                  RunOnUiThread(() => {
                      versionText.Visibility = ViewStates.Visible;
                  });
                };
                timer.Start();
            }
        }

        /// <summary>
        /// Trim(' ') removes only spaces, so a field holding only tabs or newlines passes the empty
        /// check; for the email it then meets the format test. The first failing check shows an
        /// alert and returns false.
        /// </summary>
        bool FieldsAreValid()
        {
            if (emailField.Text.Trim(' ') == "")
            {
                this.ShowAlert("Error", "Must provide email address", null);
                return false;
            }
            else if (!emailField.Text.IsValidEmail(true))
            {
                this.ShowAlert("Error", "Invalid Email address", null);
                return false;
            }

            if (passwordField.Text.Trim(' ') == "")
            {
                this.ShowAlert("Error", "Must provide a password", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Success shows nothing. NetworkError and Unknown share the connection message.
        /// </summary>
        void ShowLoginReason(LoginStatus reason)
        {
            switch (reason)
            {
                case LoginStatus.Success:
                    break;
                case LoginStatus.NotSameApp:
                    ShowAlert("Couldn't Log in", "This Version is no longer supported. Please go to the store and update it.", null);
                    break;
                case LoginStatus.InvalidUserNamePassword:
                    ShowAlert("Couldn't Log in", "Invalid User or Password", null);
                    break;
                case LoginStatus.UserDeleted:
                    ShowAlert("Coudln't Log in", "Your user has being deleted, please contact Taldero", null);
                    break;
                case LoginStatus.UserNotActive:
                    ShowAlert("Couldn't Log in", "Your user has being deactivated, please contact Taldero", null);
                    break;
                case LoginStatus.NetworkError:
                case LoginStatus.Unknown:
                    ShowAlert("Couldn't Log in", "Could not reach our servers. Check your internet connection. (LA172)", null);
                    break;
                case LoginStatus.CommunicationError:
                    ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (LA177)", null);
                    break;
                default:
                    ShowAlert("Internal Error", "Login returned an unexpected value (" + reason.ToString() + "). (LA181)", null);
                    break;
            }
        }

        /// <summary>
        /// With invalid fields the overlay is hidden and nothing is sent. Otherwise doLogin gets
        /// the VoIP flag, both field values, a fixed client tag and two version strings. The
        /// parameterless callback starts the chat manager and GetExtraInfo; the reason callback
        /// hides the overlay first and shows the matching alert once it is hidden.
        /// </summary>
        void Login()
        {

            if (!FieldsAreValid())
            {
                this.HideLoadingOverlay(() => { });
                return;
            }
            // Logs the inverse of IsVoIPOnly as whether the device can place phone calls.
            Diagnostic.Debug(String.Format("Can device make phone call? {0}", !IsVoIPOnly));
            Singleton.driver.userManager.doLogin(
                                                this.IsVoIPOnly,
                                                emailField.Text,
                                                passwordField.Text,
                                                "Android.Driver.V1",
                                                MainApplication.getVersionString(),
                                                MainApplication.getVersionIdString(),
                                                () => {
                                                    InitFreshChat();
                                                    GetExtraInfo();
                                                },
                                                reason => 
                                                { 
                                                    this.HideLoadingOverlay(() => 
                                                    { 
                                                        ShowLoginReason(reason);
                                                        
                                                    });
                                                }
                 
                );

        }

        void ForgotPassword()
        {
            RestartActivity(typeof(Login.Recover.RecoverMainActivity));

        }

        /// <summary>
        /// Called from the dashboard request's failure callback with the reason it reports.
        /// </summary>
        void ShowDashboardReason(GetDashboardStatus reason)
        {
            
            switch (reason)
            {
                case GetDashboardStatus.NetworkError:
                case GetDashboardStatus.Unknown:
                    ShowAlert("Couldn't Log in", "Could not reach our servers. Check your internet connection", null);
                    break;
                case GetDashboardStatus.Success:
                case GetDashboardStatus.CommunicationError:
                    ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (LVC231)", null);
                    break;
                default:
                    ShowAlert("Internal Error", "Login returned an unexpected value (" + reason.ToString() + "). (LVC235)", null);
                    break;
            }
        }

        /// <summary>
        /// Called from the pending-ride lookup's failure callback in ThereIsPendingPayment.
        /// </summary>
        void ShowPendingPaymentReason(GetRideInfoRequestStatus reason)
        {
            switch (reason)
            {
                case GetRideInfoRequestStatus.NetworkError:
                case GetRideInfoRequestStatus.Unknown:
                    ShowAlert("Couldn't recovery pending ride payment", "Could not reach our servers. Check your internet connection. (LVC336)", null);
                    break;
                case GetRideInfoRequestStatus.Success:
                case GetRideInfoRequestStatus.CommunicationError:
                    ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (LVC343)", null);
                    break;
                default:
                    ShowAlert("Internal Error", "Get pending ride info returned an unexpected value (" + reason.ToString() + "). (LVC349)", null);
                    break;
            }
        }

        void GetExtraInfo()
        {
            // The message of the day is shown once Online resumes.
            MainApplication.message = TalderoDataStore.motdMessage;

            // The email goes to plain preferences and any plain password copy is removed. A
            // secure-storage failure is swallowed, so log-in carries on without the password being
            // saved.
            editor.PutString("email", emailField.Text);
            editor.Remove("password");
            editor.Apply();
            try
            {
                Xamarin.Essentials.SecureStorage.SetAsync("password", passwordField.Text ?? "").GetAwaiter().GetResult();
            }
            catch (Exception)
            {
            }

            // The extra lookups run only when both licence values are set, and on a pool thread
            // because the areas wait blocks. Otherwise the dashboard is fetched at once.
            if (TalderoDataStore.extraDriverLicense != null && TalderoDataStore.extraVehicleLicense != null)
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    // The look-ups pick the driver's city from the serving areas, so those are loaded first.
                    var areas = new ManualResetEventSlim();
                    // areas.Set serves both as the failure lambda and as the success delegate, so
                    // Wait returns after either outcome.
                    Singleton.driver.userManager.getAreasAndCategories(reason => areas.Set(), areas.Set);
                    areas.Wait();
                    // The driver, vehicle and merchant callbacks are empty, and GetDashboard is
                    // called straight after the three requests.
                    Singleton.driver.userManager.GetDriverInfo(TalderoDataStore.extraDriverLicense, reason =>
                    {
                    });

                    Singleton.driver.userManager.GetVehicleInfo(TalderoDataStore.extraVehicleLicense, reason =>
                    {
                    });
                    Singleton.driver.userManager.FindRideMerchant(new Taldero.Common.IRideMerchant[] { new UrlHandler() }, reason => { });
                    
                    GetDashboard();
                }
                );
            }
            else
            {
                GetDashboard();
            }
            
        }

        private void InitFreshChat() 
        {
            driver.v2.Droid.FreshchatManager.Init();
        }

       

        /// <summary>
        /// Logs who signed in, then asks for the dashboard, where the first callback is the failure
        /// path. On success, a ride in PendingPayment goes to ThereIsPendingPayment with the
        /// overlay still showing; otherwise the overlay is hidden and MoveToNextScreen runs.
        /// </summary>
        void GetDashboard()
        {
            Utilities.TalderoLogger.Info("User", "User is " + TalderoDataStore.firstName + " " + TalderoDataStore.lastName + " with " + TalderoDataStore.userId);

            Singleton.driver.userManager.getDriverDashboard(TalderoDataStore.userId,
                                                            reason => 
                                                            { 
                                                                this.HideLoadingOverlay(() => 
                                                                { 
                                                                    ShowDashboardReason(reason); 
                                                                });
                                                            },
                                                             
                                                            () =>
                                                            { 
                                                                if (Singleton.driver.rideManager.rideStatus == RideStatus.PendingPayment)
                                                                {
                                                                    ThereIsPendingPayment();
                                                                    return;
                                                                } else {
                                                                    this.HideLoadingOverlay(() =>
                                                                    {
                                                                       MoveToNextScreen();
                                                                    });
                                                                }
                                                            },
                                                         false
                                                         );
                                                           
        }

        /// <summary>
        /// Runs for an unverified driver, from MoveToNextScreen and from the image-loaded event.
        /// While the picture is Loading it returns and waits for that event. Missing opens the
        /// picture screen, and any state other than Loaded ends as not verified. With the picture
        /// loaded, the payout details are queried once.
        /// </summary>
        void CannotGoToNext() 
        {
            if ( TalderoDataStore.profilePictureState == Taldero.Common.LoadState.Loading)
            {
                return;
            }

			// The flag stops a second picture screen opening when both MoveToNextScreen and the
			// image-loaded event reach this point, and stops the uploaded picture's image-loaded
			// event opening the payout screen while the picture screen's logout is under way.
			if (collectingMissedUserPicture)
			{
				return;
			}

            if ( TalderoDataStore.profilePictureState == Taldero.Common.LoadState.Missing )
            {
				collectingMissedUserPicture = true;
				Intent intent = new Intent(this, typeof(driver.v2.Droid.Activities.Authentication.Register.AddProfilePictureActivity));
				intent.PutExtra("mode", "login");
				this.StartActivityForResult(intent, RequestCodes.CollectMissedUserInfo);
                return;
            }

            if (TalderoDataStore.profilePictureState != Taldero.Common.LoadState.Loaded)
            {
				ShowNotVerified();
                return;
            }

			if (checkingIfNeedToProvidePayment)
			{
				return;
			}
			// Set before the query starts, so any later call returns at the check above.
			checkingIfNeedToProvidePayment = true;
			Singleton.driver.userManager.getDriverPaymentInfo(
								(GetDriverPaymentInfoStatus reason) =>
								{
									switch (reason)
									{
										// No payout details found opens the payout-details screen. Any
										// other status, or the second callback, treats the driver as
										// not verified.
										case GetDriverPaymentInfoStatus.notFound:
											// Uses the same request code as the picture screen, so
											// its result also logs the driver out in
											// OnActivityResult.
											Intent intent = new Intent(this, typeof(AddPaymentInfoActivity));
											intent.PutExtra("mode", "login");
											this.StartActivityForResult(intent, RequestCodes.CollectMissedUserInfo);
											break;
										default:
											ShowNotVerified();
											break;
									}
								},
								info =>
								{
									ShowNotVerified();
								}
				);
        }

		/// <summary>
		/// Posts the alert to the UI thread. Its button logs the driver out and then restarts at
		/// InitialAuthenticationActivity on the UI thread.
		/// </summary>
		void ShowNotVerified()
		{
			RunOnUiThread(() =>
			{
				ShowAlert("Not Verified Yet", "Your information has not being verified yet. Please come back later.", () =>
				{
					Singleton.driver.userManager.doLogout(() =>
					{
						RunOnUiThread(() => { RestartActivity(typeof(InitialAuthenticationActivity)); });
					});
				});
			}
			);
		}

		/// <summary>
		/// Verified drivers go on to OfflineActivity through the overload that takes a type; others
		/// go through the picture and payout checks in CannotGoToNext.
		/// </summary>
		void MoveToNextScreen()
		{
			if ( ! TalderoDataStore.isVerified )
            {
                CannotGoToNext();
                return;
            }
			MoveToNextScreen(typeof(OfflineActivity));
		}

        /// <summary>
        /// Looks up the pending ride by the stored user and ride ids. Failure hides the overlay and
        /// shows the reason; success passes the ride info to MakePayment on the UI thread.
        /// </summary>
        void ThereIsPendingPayment()
        {
            Singleton.driver.rideManager.getRideInfo(TalderoDataStore.userId, Singleton.driver.rideManager.rideId,
                        (GetRideInfoRequestStatus reason) => {
                this.HideLoadingOverlay(() => { ShowPendingPaymentReason(reason); });
            },
                        rideInfo => 
                        {
                            this.RunOnUiThread(() => { MakePayment(rideInfo); });
                        });
            
        }

        /// <summary>
        /// Records the ride as paid in cash with the fare text built as "$ " followed by the fare,
        /// so a fare of 12 sends "$ 12". Success hides the overlay and then moves on through
        /// MoveToNextScreen.
        /// </summary>
        void MakePayment(Communication.APIReturn.TalderoDriverDashboardRideInfo rideInfo)
        {
            Singleton.driver.rideManager.ridePaidInCash(
               TalderoDataStore.userId,
               Singleton.driver.rideManager.rideId,
               string.Format("$ {0}", rideInfo.fare),
                                                      ShowMakePaymentReason,
                                                      () =>
            this.HideLoadingOverlay(() =>
                                       { 
                                           MoveToNextScreen();
                                       }
                               )
                                                      );
        }

        /// <summary>
        /// Hides the overlay first and shows the alert once it is hidden. NetworkError and Unknown
        /// share the connection message.
        /// </summary>
        void ShowMakePaymentReason(RidePaidInCashStatus reason)
        {
            this.HideLoadingOverlay(() => 
            {
                switch (reason)
                {
                    case RidePaidInCashStatus.NetworkError:
                    case RidePaidInCashStatus.Unknown:
                        ShowAlert("Couldn't Complete trip payment", "Could not reach our servers. Check your internet connection. (LoA431)", null);
                        break;
                    case RidePaidInCashStatus.Success:
                    case RidePaidInCashStatus.CommunicationError:
                        ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (LoA436)", null);
                        break;
                    default:
                        ShowAlert("Internal Error", "Make Trip Payment returned an unexpected value (" + reason.ToString() + "). (LoA440)", null);
                        break;
                }
            });
        }



        /// <summary>
        /// Ignores the event while the picture is still loading and for verified drivers. Otherwise
        /// it re-enters CannotGoToNext, finishing a check that earlier stopped on the Loading
        /// state.
        /// </summary>
        void TalderoNotificationCenter_OnImageLoaded()
        {
            if (TalderoDataStore.profilePictureState == Taldero.Common.LoadState.Loading)
            {
                return;
            }
            if (!TalderoDataStore.isVerified)
            {
                CannotGoToNext();
            }}

		/// <summary>
		/// A paid-ride event goes through the same verification gate as the dashboard's success
		/// path.
		/// </summary>
		void TalderoNotificationCenter_OnRidePaid()
		{
			MoveToNextScreen();
		}


		/// <summary>
		/// Detaches both handlers so events stop reaching this screen once it is no longer visible.
		/// </summary>
		void IActivityTalderoExtended.PrepareForDisappear()
		{
			TalderoNotificationCenter.OnRidePaid -= TalderoNotificationCenter_OnRidePaid;
			TalderoNotificationCenter.OnImageLoaded -= TalderoNotificationCenter_OnImageLoaded;
		}

		/// <summary>
		/// Removing before adding keeps each handler subscribed only once, even if this runs twice
		/// without PrepareForDisappear in between.
		/// </summary>
		void IActivityTalderoExtended.PrepareForAppear()
		{
			TalderoNotificationCenter.OnRidePaid -= TalderoNotificationCenter_OnRidePaid;
			TalderoNotificationCenter.OnImageLoaded -= TalderoNotificationCenter_OnImageLoaded;
			TalderoNotificationCenter.OnRidePaid += TalderoNotificationCenter_OnRidePaid;
			TalderoNotificationCenter.OnImageLoaded += TalderoNotificationCenter_OnImageLoaded;
		}

		/// <summary>
		/// Forwards each fix from the provider chosen in setupLocationManager to the shared
		/// location publisher, the same way the last known fix was sent at start.
		/// </summary>
		public void OnLocationChanged(Android.Locations.Location location)
		{
			TalderoLocationManager.PublishLocationUpdate(this, location);
		}

        /// <summary>
        /// This and the next two listener methods only log provider changes; they do not restart or
        /// change the location request.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            Diagnostic.Info("Provider " + provider + " was disabled");
        }

        public void OnProviderEnabled(string provider)
        {
            Diagnostic.Info("Provider " + provider + " was enabled");
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            Diagnostic.Info(string.Format("Provider {0} changed availability status to {1}",provider,status.ToString()));
        }
    }


}
