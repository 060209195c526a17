/*
 * Shows the off-duty map screen with a navigation drawer, a profile header and buttons for
 * traffic, recentering and going online. OnCreate binds the views, menu and buttons, then
 * recenters the map when location updates report a change. OnResume refreshes the name and picture
 * from TalderoDataStore. PrepareForAppear and PrepareForDisappear attach and detach notification
 * handlers in pairs, and appearing stops the voice client. Going online needs valid driver licence
 * data before it opens the medallion confirmation screen, while an on-job notification hides the
 * overlay, may restart the voice client and switches to OnlineActivity.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using DE.Hdodenhof.CircleImageView;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Navigation;
using Model;
using Newtonsoft.Json;
using Pushwoosh.InApp;
using Utilities;
using Taldero.Common;
using Xamarin.Essentials;
using driver.v2.Droid;
using driver.v2.Droid.Services;
using System.Text;
using OnOffJobStatus = Model.User.OnOffJobStatus;

namespace driver.v2.Droid.Activities
{
    [Activity(Label = "OfflineActivity", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class OfflineActivity : MapActivity, IActivityTalderoExtended
    {
        // Profile
        CircleImageView profilePictureMenuImageView;
		TextView goOnlineBtn;
		TextView driverNameField;
		TextView signOutBtn;
		TextView driverNameMenuField;
		ImageView menuBtn;
		ImageView profilePictureImageView;
        FloatingActionButton trafficBtn;
        FloatingActionButton locationBtn;
        DrawerLayout drawerLayout;
		NavigationView navigationView;
		/// <summary>
		/// Assigned only by the sign-out handler, which uses them to wipe the default shared
		/// preferences.
		/// </summary>
		ISharedPreferences prefs;
		ISharedPreferencesEditor editor;
		bool loadingOverlayShown = false;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// The layout must be set before SetupOutlets and SetupMenu, because their FindViewById
			// lookups search this content view.
			SetContentView(Resource.Layout.activity_offline);
			base.OnCreate(savedInstanceState);
			// SetupOutlets must run first, since SetupMenu and SetupButtons dereference
			// navigationView, signOutBtn, menuBtn and the other fields it fills.
			SetupOutlets();
			SetupMenu();
			SetupButtons();
			DisableBack();

			PushwooshInApp.Instance.UserId = TalderoDataStore.userId;
			showSelf = true;

			// The map recenters only when LocationHasChanged reports a change, which avoids
			// recentering on every repeated fix.
			LocationUpdated += (object sender, LocationUpdatedEventArgs e) =>
			    {
			    	if (LocationHasChanged(e.Location))
			    	{
			    		UpdateDriverLocation(e.Location);
			    	}
			    };
		}

		protected override void OnResume()
		{
			// Calling the handler directly refreshes the name and picture on every resume, even if
			// the login notification fired while no handler was attached.
			TalderoNotificationCenter_OnUserLoggedIn();

			base.OnResume();
		}

		void RefreshLocation()
		{
			CenterMap(MyLocation);
		}

		/// <summary>
		/// The passed location is not read. Centering goes through RefreshLocation, which uses
		/// MyLocation.
		/// </summary>
		void UpdateDriverLocation(Android.Locations.Location newLocation)
		{
			RefreshLocation();
		}

		void IActivityTalderoExtended.PrepareForAppear()
		{
			// Each subscription here has a matching removal in PrepareForDisappear. A new handler
			// added here must also be removed there, or it stays attached to the shared
			// notification center while the activity is hidden.
			Utilities.TalderoNotificationCenter.OnUserLoggedIn += TalderoNotificationCenter_OnUserLoggedIn;
			Utilities.TalderoNotificationCenter.OnDriverOnJob += TalderoNotificationCenter_OnDriverOnJob;
			Utilities.TalderoNotificationCenter.OnImageLoaded += TalderoNotificationCenter_OnImageLoaded;

			// The voice client is stopped while off duty. It is started again only in
			// TalderoNotificationCenter_OnDriverOnJob.
			var iface = GetSinchServiceInterface();
			// StopClient is called only when the interface exists and its client is running.
			if (iface != null && iface.IsStarted())
			{
				iface.StopClient();
			}
		}

		void IActivityTalderoExtended.PrepareForDisappear()
		{
			Utilities.TalderoNotificationCenter.OnUserLoggedIn -= TalderoNotificationCenter_OnUserLoggedIn;
			Utilities.TalderoNotificationCenter.OnDriverOnJob -= TalderoNotificationCenter_OnDriverOnJob;
			Utilities.TalderoNotificationCenter.OnImageLoaded -= TalderoNotificationCenter_OnImageLoaded;
		}

		#region Navigation And Actions
		void SetupOutlets()
		{
			menuBtn = FindViewById<ImageView>(Resource.Id.menuImageView);
			drawerLayout = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
			navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
			driverNameField = FindViewById<TextView>(Resource.Id.driverNameTextView);
			profilePictureImageView = FindViewById<CircleImageView>(Resource.Id.profilePictureImageView);
			trafficBtn = FindViewById<FloatingActionButton>(Resource.Id.trafficBtn);
            locationBtn = FindViewById<FloatingActionButton>(Resource.Id.locationBtn);
			goOnlineBtn = FindViewById<TextView>(Resource.Id.goOnlineBtn);
			signOutBtn = FindViewById<TextView>(Resource.Id.signOutBtn);
		}

		void SetupMenu()
		{
			// Header index 0 is the drawer's profile header, which holds the menu picture and
			// name.
			View headerView = navigationView.GetHeaderView(0);
			profilePictureMenuImageView = headerView.FindViewById<CircleImageView>(Resource.Id.profilePictureMenuImageView);
			driverNameMenuField = headerView.FindViewById<TextView>(Resource.Id.driverNameMenuTextView);

			headerView.Click += (sender, e) =>
			{
				RestartActivity(typeof(Menu.EditProfile.EditProfileActivity));
				drawerLayout.CloseDrawers();
			};

			signOutBtn.Click += (sender, e) =>
	        {
		   		drawerLayout.CloseDrawers();
		   		// All default shared preferences are cleared before logout. Apply writes them to
		   		// disk asynchronously.
		   		prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
		   		editor = prefs.Edit();
		        editor.Clear();
				editor.Apply();

		   		Singleton.driver.userManager.doLogout(() => {
					// The logout callback is posted to the UI thread before the activity is
					// switched.
					RunOnUiThread(() => {
				   		RestartActivity(typeof(InitialAuthenticationActivity));
					});
				});
			};

            navigationView.NavigationItemSelected += (sender, e) =>
			{
				// The drawer closes for any selection. An id with no case below closes the drawer
				// and does nothing else.
				drawerLayout.CloseDrawers();

				switch (e.MenuItem.ItemId)
				{
					case Resource.Id.trip_history:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.TripHistory.TripHistoryActivity));
						break;
					case Resource.Id.balance:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.Balance.BalanceActivity));
						break;
					case Resource.Id.daily:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.Earnings.DailyEarningsActivity));
						break;
					case Resource.Id.weekly:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.Earnings.WeeklyEarningsActivity));
						break;
					case Resource.Id.ratings:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.Ratings.RatingActivity));
						break;
					case Resource.Id.help:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.Help.HelpActivity));
						break;
					case Resource.Id.invite:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.InvitePassenger.InvitePassengerActivity));
						break;
					case Resource.Id.about_usFooter:
						RestartActivity(typeof(driver.v2.Droid.Activities.Menu.AboutUsActivity));
						break;
				}
			};
		}

		void autoLogin()
		{
			// Today's date is formatted with the current culture's short date pattern. The stored
			// value in the "autoLogin" preferences must use the same format to match.
			var ptime = DateTime.Today.Date;
			var date = ptime.ToShortDateString();
			var currentdate = GetSharedPreferences("autoLogin", FileCreationMode.Private).GetString("date", "");
			if (date.Equals(currentdate))
			{
				// A match skips the Go Online button and opens the medallion confirmation
				// directly. This runs only after a profile picture has loaded.
				RestartActivity(typeof(driver.v2.Droid.Activities.MainInterface.ConfirmMedallionActivity));
			}
		}

		void SetupButtons()
		{
			menuBtn.Click += (sender, e) =>
			{
		        drawerLayout.OpenDrawer(navigationView);
			};

			trafficBtn.Click += (sender, e) =>
			{
				ToggleTraffic();
			};

            locationBtn.Click += (sender, e) =>
            {
                CenterOnSelf();
            };

			goOnlineBtn.Click += (sender, e) =>
			{
				GoOnline();
            };
		}

		#region Taldero notifcations

		void TalderoNotificationCenter_OnUserLoggedIn()
		{
			if (TalderoDataStore.isLogged)
			{
				// Only the menu header gets the full name. The main name field is blanked.
				driverNameField.Text = "";
				driverNameMenuField.Text = $"{TalderoDataStore.firstName} {TalderoDataStore.lastName}";

				LoadDriverProfilePicture();
			}
		}

		void TalderoNotificationCenter_OnDriverOnJob()
		{
			// The voice client is restarted only after the loading overlay is hidden, and only
			// when the interface exists, is not already started and IsVoIPOnly holds. The screen
			// then switches to OnlineActivity.
			HideLoadingOverlay(() =>
			{
				if (GetSinchServiceInterface() != null && !GetSinchServiceInterface().IsStarted() && IsVoIPOnly)
				{
					GetSinchServiceInterface().StartClient(TalderoDataStore.userId);
				}

				RestartActivity(typeof(OnlineActivity));
			});
		}

		void TalderoNotificationCenter_OnImageLoaded()
		{
			LoadDriverProfilePicture();
		}
		#endregion

		/// <summary>
		/// Reached from the login handler and from the image-loaded notification, so a picture that
		/// arrives after login still appears.
		/// </summary>
		void LoadDriverProfilePicture()
		{
			// A picture is decoded only in the Loaded state. The same bitmap is shared by the main
			// view and the menu view.
			if (TalderoDataStore.profilePictureState == LoadState.Loaded)
			{
				// Decoding and both view updates are posted to the UI thread, where Android views
				// must be changed.
				RunOnUiThread(() =>
				{
                    var bitmapBytes = TalderoDataStore.profilePicture;
                    // The whole byte array is decoded, from offset 0 for its full length.
                    var bitmap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length);

					profilePictureImageView.SetImageBitmap(bitmap);
					profilePictureMenuImageView.SetImageBitmap(bitmap);

					// Placed after the picture is shown, so the date-based jump to the medallion
					// screen happens only once a picture has loaded.
					autoLogin();
				});
			}
		}

		void GoOnline()
		{
			// Only the driver licence is checked before going online.
			if (!DriverInfoWasLoaded())
			{
				return;
			}

			RestartActivity(typeof(driver.v2.Droid.Activities.MainInterface.ConfirmMedallionActivity));
		}

		/// <summary>
		/// Returns true only when the licence is present and the state is Loaded and the licence
		/// is not yet expired. Loading returns false without an alert. An unknown state throws into
		/// the catch, and any other exception (for example missing driverInfo) also returns false
		/// silently.
		/// </summary>
		bool DriverInfoWasLoaded()
		{
			try
			{
				if (TalderoDataStore.extraDriverLicense == null)
				{
					ShowAlert("License not provided", "License was not provided. Please check your driver and vehicle license at your profile.", null);
					return false;
				}

				switch (NewDriverDataStore.driverInfoState)
				{
					case LoadState.Loaded:
						// The expiry is compared with local time. For example, an expiration date
						// of yesterday raises the alert and returns false, while one later today
						// still returns true.
						if (NewDriverDataStore.driverInfo.expirationDate < DateTime.Now)
						{
							ShowAlert("Driver License Expired", "The Driver's license is expired. Please renew it or change license number at driver's profile.", null);
							return false;
						}
						return true;

					case LoadState.NotFound:
						ShowAlert("Driver License Not Found", "The Driver's license was not found. Please change license number at driver's profile.", null);
						return false;

					case LoadState.NotProvided:
						ShowAlert("License not provided", "License was not provided. Please check your driver and vehicle license at your profile.", null);
						return false;
					case LoadState.Loading:
						return false;
					default:
						// This exception is caught just below and logged, so the caller simply
						// gets false with no alert.
						throw new NotSupportedException("Unexpected load state: " + NewDriverDataStore.driverInfoState.ToString());
				}
			}
			catch (Exception e)
			{
				Taldero.Diagnostic.Debug("Going online stopped: " + e);
				return false;
			}
		}

		/// <summary>
		/// Mirrors DriverInfoWasLoaded with different states. Loaded returns true without an expiry
		/// check, while Found checks the expiry. The Loading state has no case, so it throws, and
		/// the catch logs the exception and returns false.
		/// </summary>
		bool VehicleInfoWasLoaded()
		{
			try
			{
				if (TalderoDataStore.extraVehicleLicense == null)
				{
					ShowAlert("License not provided", "License was not provided. Please check your driver and vehicle license at your profile.", null);
					return false;
				}

				switch (NewDriverDataStore.vehicleInfoState)
				{
					case LoadState.Loaded:
						return true;

					case LoadState.Found:
						// If the vehicle licence expired yesterday, the user sees the alert and
						// the method returns false.
						if (NewDriverDataStore.vehicleInfo.expirationDate < DateTime.Now)
						{
							ShowAlert("Vehicle License Expired", "The Vehicle's license is expired. Please renew it or change license number at vehicle's profile.", null);
							return false;
						}
						return true;

					case LoadState.NotFound:
						ShowAlert("Vehicle License Not Found", "The Vehicle's license was not found. Please change license number at vehicle's profile.", null);
						return false;

					case LoadState.NotProvided:
						ShowAlert("License not provided", "License was not provided. Please check your driver and vehicle license at your profile.", null);
						return false;

					default:
						throw new NotSupportedException("Unexpected load state: " + NewDriverDataStore.vehicleInfoState.ToString());
				}
			}
			catch (Exception e)
			{
				Taldero.Diagnostic.Debug("Going online stopped: " + e);
				return false;
			}
		}

		/// <summary>
		/// Turns a failed on-job status into an alert. Two pairs of statuses share one message
		/// each, and any other status shows its name inside the message text. The bracketed codes
		/// tell the alerts apart.
		/// </summary>
		void ShowAvailabilityReason(OnOffJobStatus reason)
		{
			switch (reason)
			{
				case OnOffJobStatus.Offline:
				case OnOffJobStatus.CannotConectToInternet:
					ShowAlert("Couldn't Move to On Job", "Could not reach our servers. Check your internet connection. (OfA087)");
					break;
				case OnOffJobStatus.CommunicationError:
				case OnOffJobStatus.ServerError:
					ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (OfA092)");
					break;
				default:
					ShowAlert("Internal Error", $"OnJob returned an unexpected value ({reason}). (OfA096)");
					break;
			}
		}
		#endregion
	}
}
