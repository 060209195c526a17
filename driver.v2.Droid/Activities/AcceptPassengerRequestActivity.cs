/*
 * Shows an incoming ride request with a countdown bar, a looping bell and the route to the pickup,
 * and then either accepts the ride or returns to OnlineActivity. OnCreate binds the views.
 * OnResume reads the request from the Intent extras, fills the screen, asks for a route from the
 * current location and starts the countdown. Each route result rewrites the pickup estimates and
 * runs SetupUI again. The bell and the event subscriptions start in PrepareForAppear, which
 * TalderoActivityHandler calls when this activity resumes after a different one paused. Accept,
 * cancel, timeout and destroy each stop the timer and the bell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Activities.Authentication;
using driver.v2.Droid.Activities.Base;
using driver.v2.Droid.Activities.MainInterface;
using driver.v2.Droid.Utils;
using Model;
using Ride = Model.Ride;
using Utilities;
using Taldero.Common;
using static Taldero.Diagnostic;
using Math = Java.Lang.Math;
using System.Timers;
using Android.Media;

namespace driver.v2.Droid.Activities
{
    [Activity(Label = "AcceptPassengerRequestActivity", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class AcceptPassengerRequestActivity : MapActivity, IActivityTalderoExtended
    {
        /// <summary>
        /// Elapsed fires on a thread-pool thread every intervalMillis. SetupTimer replaces this
        /// timer on each resume.
        /// </summary>
        System.Timers.Timer timer;
        /// <summary>
        /// SetupTimer overwrites this with (durationSeconds - 1) * 1000, which is 19000 for the
        /// default of 20 seconds.
        /// </summary>
        public int duration = 20000;//from 0 to 20000 => 20 seconds
        /// <summary>
        /// Tick length in milliseconds. Each tick adds intervalMillis / duration to counter.
        /// </summary>
        public int intervalMillis = 100;

        TextView cancelButton;
        int elapsedMillis;
        /// <summary>
        /// Share of the countdown already used, starting at 0. The request counts as missed once it
        /// reaches 1.
        /// </summary>
        float counter;
        protected MediaPlayer _player;
        /// <summary>
        /// While this is true, each finished playback of the bell starts it again. StopPlayer and a
        /// successful accept clear it.
        /// </summary>
        bool play;

        //Ride request fields
        string rideRequest_rideId;
        int rideRequest_durationSeconds;
        TalderoFareType rideRequest_fareType;
        string rideRequest_pickupAddress;
        string rideRequest_dropoffAddress;
        double rideRequest_pickupLatitude;
        double rideRequest_pickupLongitude;
        bool rideRequest_WheelchairAccessible;
        double rideRequest_CostEstimate;
        /// <summary>
        /// -1 means no route has been computed yet, and SetupUI then shows dashes.
        /// DriverLocationHasChanged fills both values from the route result.
        /// </summary>
        double rideRequest_PickUpMeterEstimate = -1;
        double rideRequest_PickUpSecondsEstimate = -1;
        double rideRequest_DropOffMeterEstimate;
        double rideRequest_DropOffSecondsEstimate;
        bool rideRequest_HasLapDog;
        string rideRequest_NoteToDriver;
        bool rideRequest_doorman;
        bool rideRequest_toAirport;
        double rideRequest_bonus;
        string rideRequest_referenceType;
        string rideRequest_referenceAddress;
        string rideRequest_reference1;
        string rideRequest_reference2;
        /// <summary>
        /// Null until the first route result arrives. It is passed to MapFit together with the two
        /// points.
        /// </summary>
        GoogleRoute routeToPassenger;

        //Outlets
        ViewGroup AcceptView;
        TextView addressLbl;
        TextView costEstimateLbl;
        TextView estimateLbl, costEstimateLabel;
        TextView dropoffAddressLbl;
        ProgressBar progressBar;
        View layoutPlane;
        View layoutDog;
        View doorman;
        View dropoff_arrow;

        bool firstLocationUpdate = true;

        //Audio
        AudioManager audioManager;
        /// <summary>
        /// Music-stream volume saved before the bell raises it to the maximum. StopPlayer puts it
        /// back.
        /// </summary>
        int originalVolume;


        /// <summary>
        /// Write-only. It uses Invisible rather than Gone, so the bonus views keep their space when
        /// hidden.
        /// </summary>
        public bool BonusVisible
        {
            set
            {

                View layout = FindViewById(Resource.Id.bonus_body);
                View text = FindViewById(Resource.Id.bonus_value);

                layout.Visibility = text.Visibility = value ? ViewStates.Visible : ViewStates.Invisible;
            }

        }

        int blinkCount;  // blink counter
        bool alertShown;


        /// <summary>
        /// Stops the countdown and the bell, so a pending tick cannot restart into OnlineActivity
        /// after the screen is gone, and restores the music volume.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            alertShown = false;
            timer?.Stop();
            StopPlayer();
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // The layout is set before SetupOutlets runs, because SetupOutlets looks its views up
            // in that layout.
            SetContentView(Resource.Layout.accept_passenger_request_activity);
            base.OnCreate(savedInstanceState);

            audioManager = (Android.Media.AudioManager)Application.Context.GetSystemService(Context.AudioService);

            SetupOutlets();
            BonusVisible = false;

            DisableBack();

            // Tapping this area is the on-screen way to accept. The GoToTripStarted extra in
            // OnResume is the other path.
            AcceptView.Click += (b, e) =>
            {
                DriverAcceptedRequest();
            };

            showSelf = true;
        }

        protected override void OnResume()
        {
            base.OnResume();


            // The ride id is read before the GoToTripStarted check because DriverAcceptedRequest
            // needs it. With that extra present, the screen accepts at once and reads nothing
            // else.
            rideRequest_rideId = this.Intent.GetStringExtra("RideId");
            if (this.Intent.HasExtra("GoToTripStarted"))
            {
                DriverAcceptedRequest();
                return;
            }



            // Countdown length in seconds, 20 when the extra is absent.
            rideRequest_durationSeconds = this.Intent.GetIntExtra("durationSeconds", 20);

            rideRequest_fareType = Utilities.EnumExtension.FromString<TalderoFareType>(Intent.GetStringExtra("FareType"));
            rideRequest_pickupAddress = Intent.GetStringExtra("PickupAddress");
            // Missing coordinates default to double.Epsilon rather than zero.
            rideRequest_pickupLatitude = Intent.GetDoubleExtra("PickupLatitude", double.Epsilon);
            rideRequest_pickupLongitude = Intent.GetDoubleExtra("PickupLongitude", double.Epsilon);
            rideRequest_dropoffAddress = Intent.GetStringExtra("DropoffAddress");
            rideRequest_WheelchairAccessible = Intent.GetBooleanExtra("WheelchairAccessible", false);
            rideRequest_CostEstimate = Intent.GetDoubleExtra("CostEstimate", 0);
            rideRequest_DropOffMeterEstimate = Intent.GetDoubleExtra("MeterEstimate", 0);
            rideRequest_DropOffSecondsEstimate = Intent.GetDoubleExtra("SecondsEstimate", 0);

            rideRequest_HasLapDog = Intent.GetBooleanExtra("HasLapDog", false);
            rideRequest_NoteToDriver = Intent.GetStringExtra("NoteToDriver");
            rideRequest_doorman = Intent.GetBooleanExtra("doorman", false);
            rideRequest_toAirport = Intent.GetBooleanExtra("toAirport", false);
            rideRequest_bonus = Intent.GetDoubleExtra("bonus", 0);

            Android.Util.Log.Debug("bonus", "bonus value: " + rideRequest_bonus.ToString());

            rideRequest_referenceType = Intent.GetStringExtra("ReferenceType");

            // The reference fields are read only for these two types. For any other type they are
            // left as they are, which is null on a first resume.
            if (rideRequest_referenceType == "Between" || rideRequest_referenceType == "Corner")
            {
                rideRequest_referenceAddress = Intent.GetStringExtra("ReferenceAddress");
                rideRequest_reference1 = Intent.GetStringExtra("Reference1");
                rideRequest_reference2 = Intent.GetStringExtra("Reference2");
            }

            // On a first resume no route exists yet, so this run shows dashes. The route request
            // below then fills the estimates and runs SetupUI again.
            SetupUI();
            DriverLocationHasChanged(MyLocation);
            // The countdown starts only after the screen has been filled.
            SetupTimer();
        }

        /// <summary>
        /// Reached when the countdown runs out.
        /// </summary>
        private void DriverMissedRequest()
        {
            RestartActivity(typeof(OnlineActivity));
        }

        /// <summary>
        /// The bell and timer stop first, so a late tick cannot treat the request as missed while
        /// the accept is in flight.
        /// </summary>
        private void DriverAcceptedRequest()
        {

            StopPlayer();
            if (timer != null)
            {
                timer.Stop();
            }
            


            // Without a merchant name the accept is never sent. After the alert, the driver is
            // logged out, and once logout calls back, LoginActivity is started on the UI thread.
            if (TalderoDataStore.rideMerchantName == null)
            {
                ShowAlert("Could not Accept the trip", "You must log in again! (APRA132)",
                    () =>
                    {
                        Singleton.driver.userManager.doLogout(() =>
                        {
                            RunOnUiThread(() =>
                            {
                                RestartActivity(typeof(driver.v2.Droid.Activities.Authentication.LoginActivity));
                            });
                        });

                    });
                return;
            }

            ShowLoadingOverlay("Working....", "Accepting the ride");
            try
            {
                // willAcceptRide runs before acceptRide. acceptRide reports either through the
                // failure callback with a status or through the success callback.
                Singleton.driver.rideManager.willAcceptRide(rideRequest_rideId);
                Singleton.driver.rideManager.acceptRide(TalderoDataStore.userId, MyLocation.Latitude, MyLocation.Longitude,
                    rideRequest_rideId, TalderoDataStore.rideMerchantName,
                    failure =>
                    {
                        Debug("failed accepting ride");
                        HideLoadingOverlay(() =>
                        {
                            Debug("Hfailed accepting ride");
                            try
                            {
                                // Every failure status shows an alert and then restarts into
                                // OnlineActivity. A status not listed here puts its own value into
                                // the message.
                                switch (failure)
                                {
                                    case Ride.AcceptRideRequestStatus.CouldNotAccept:
                                        ShowAlert("Could not Accept the trip", "Sorry! Another Taldero Driver took the Ride!",
                                            () =>
                                            {
                                                RestartActivity(typeof(OnlineActivity));
                                            });

                                        break;
                                    case Ride.AcceptRideRequestStatus.CouldNotReachServer:
                                    case Ride.AcceptRideRequestStatus.CouldNotSendRequest:
                                        ShowAlert("Couldn't Accept the Ride", "Could not reach our servers. Check your internet connection. (APRVC059)",
                                            () =>
                                            {
                                                RestartActivity(typeof(OnlineActivity));
                                            });

                                        break;
                                    case Ride.AcceptRideRequestStatus.CouldNotReachSimulator:
                                    case Ride.AcceptRideRequestStatus.NoResponseFromSimulator:
                                        ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (APRVC063)",
                                            () =>
                                            {
                                                RestartActivity(typeof(OnlineActivity));
                                            });
                                        break;

                                    default:
                                        ShowAlert("Internal Error", string.Format("Accept a Ride returned an unexpected value ({0}). (APRVC066)", failure),
                                            () =>
                                            {
                                                RestartActivity(typeof(OnlineActivity));
                                            });
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception while showing the alert is only logged. No
                                // navigation follows it.
                                Debug("Exception while accepting ride " + ex);
                            }
                        });

                    }, () =>
                    {
                        // Success does not navigate here; it only hides the overlay and clears
                        // play. The move to TripStartedActivity happens in
                        // TalderoNotificationCenter_OnNewRide.
                        Debug("Accepted ride");
                        HideLoadingOverlay(() =>
                        {

                            Debug("HAccepted ride");
                            play = false;
                        });
                    });
            }
            catch (Exception ex)
            {
                // Only exceptions thrown synchronously by the two rideManager calls land here; they
                // are logged and the overlay is hidden.
                Debug("Error while confirming passenger request " + ex);
                HideLoadingOverlay();
            }

        }

        /// <summary>
        /// With the default 20 seconds, duration is 19000 ms. Each 100 ms tick adds 100/19000 ≈
        /// 0.0053 to counter, so counter reaches 1 after about 190 ticks.
        /// </summary>
        private void SetupTimer()
        {
            //set the progress bar to 0
            duration = (rideRequest_durationSeconds - 1) * 1000;//I set a litle less than duration just to go back even if the php is slow
            Android.Util.Log.Debug("DURATION", duration.ToString() + "ms");
            progressBar.Progress = 0;
            // A resume sets the countdown up again; the earlier timer stops so one keeps counting.
            timer?.Stop();
            timer = new System.Timers.Timer(intervalMillis);
            timer.Enabled = true;
            timer.Elapsed += delegate (System.Object sender, System.Timers.ElapsedEventArgs e)
            {
                // Elapsed runs off the UI thread, so the counter update and the progress bar
                // change go through RunOnUiThread.
                RunOnUiThread(() =>
                {
                    elapsedMillis += intervalMillis;
                    counter += (float)intervalMillis / duration;
                    Android.Util.Log.Debug("DURATION", counter.ToString() + " counter");

                    // Maps counter from the range 0–1 onto 0–100, so a counter of 0.5 gives
                    // Progress 50.
                    progressBar.Progress = (int)(counter * 100);
                    if (counter >= 1f)
                    {
                        // The timer stops before navigating, so later ticks do not run this branch
                        // again.
                        timer.Stop();
                        DriverMissedRequest();
                        StopPlayer();
                    }
                });
            };
            timer.Start();
        }

        /// <summary>
        /// Runs on every resume and again after each route result. It rebuilds the labels from the
        /// current field values each time.
        /// </summary>
        private void SetupUI()
        {
            AddressService aServ = new AddressService();

            // The pickup line combines the pickup address with the reference address and reference
            // type read in OnResume.
            addressLbl.Text = aServ.UseNyc(aServ.RepresentAddressForDriver(rideRequest_pickupAddress, rideRequest_referenceAddress, rideRequest_referenceType));
            // A non-empty short name replaces the full dropoff address and also makes layoutPlane
            // visible. An empty one falls back to the full address passed through UseNyc.
            string dropoffName = aServ.AddressToShortName(rideRequest_dropoffAddress);
            if (dropoffName == String.Empty)
                dropoffName = aServ.UseNyc(rideRequest_dropoffAddress);
            dropoffAddressLbl.Text = dropoffName ?? "";

            bool hasShortName = ((aServ.AddressToShortName(rideRequest_dropoffAddress)) != string.Empty);
            if (hasShortName)
            {
                layoutPlane.Visibility = ViewStates.Visible;
            }

            // For example, 420 s and 3218.68 m give "7 min" and "2.0 mi". Minutes are truncated,
            // so 419 s shows 6.
            int minutes = (int)(rideRequest_PickUpSecondsEstimate / 60);
            double miles = rideRequest_PickUpMeterEstimate / 1609.34;

            // F2 gives two decimals, so 12.5 becomes $12.50.
            costEstimateLbl.Text = "$" + rideRequest_CostEstimate.ToString("F2");

            // If either estimate is still -1, no route result has arrived yet.
            if (rideRequest_PickUpMeterEstimate == -1 || rideRequest_PickUpSecondsEstimate == -1)
            {
                estimateLbl.Text = $"-- min ᛫ -- mi";
            }
            else
            {
                string minutesText = minutes.ToString();
                string milesText = miles.ToString("N1");
                string minutesSuffix = " min ᛫ ";
                string milesSuffix = " mi";

                StringBuilder builder = new StringBuilder();
                builder.Append(minutesText);
                builder.Append(minutesSuffix);
                builder.Append(milesText);
                builder.Append(milesSuffix);
                string timePickUp = builder.ToString();
                SpannableString spannableString = new SpannableString(timePickUp);

                // In "7 min ᛫ 2.0 mi", " min ᛫ " is 7 characters, so spanStart is 8. The two spans
                // enlarge "7" (0–1) and "2.0" (8–11) to 24 dp. Span lengths come from minutesText and milesText, so
                // they still match if the culture changes the number format.
                int spanStart = minutesText.Length + minutesSuffix.Length;

                spannableString.SetSpan(new AbsoluteSizeSpan(ScreenUtilities.DpToPx(this, 24)), 0, minutesText.Length, SpanTypes.ExclusiveExclusive);
                spannableString.SetSpan(new AbsoluteSizeSpan(ScreenUtilities.DpToPx(this, 24)), spanStart, spanStart + milesText.Length, SpanTypes.ExclusiveExclusive);

                estimateLbl.TextFormatted = spannableString;
            }


            var pickUpLocation = new LatLng(rideRequest_pickupLatitude, rideRequest_pickupLongitude);
            var driverLocation = new LatLng(MyLocation.Latitude, MyLocation.Longitude);

            List<LatLng> markers = new List<LatLng>
                {
                    pickUpLocation,
                    driverLocation
                };
            // The map is fitted to the pickup point, the driver point and the route, which is null
            // before the first result.
            MapFit(markers, routeToPassenger);

            AddPassengerMarkerNew("accept_trip_passanger", pickUpLocation);

            if (rideRequest_doorman)
            {
                doorman.Visibility = ViewStates.Visible;

                if (!alertShown)
                {
                    alertShown = true;
                }
            }
            else
            {
                // Gone collapses the doorman view entirely when the request has no doorman.
                doorman.Visibility = ViewStates.Gone;
            }

            // The bonus shows only when it is above zero.
            if (rideRequest_bonus > 0)
            {
                var tv = FindViewById<TextView>(Resource.Id.bonus_value);
                tv.Text = "$" + rideRequest_bonus.ToString("F2").ToUpper();
                BonusVisible = true;
            }

            // For Boston or Cambridge, the dropoff, arrow, bonus and cost are hidden whatever was
            // set above. Elsewhere they are shown, with the bonus only when above zero. city must
            // be non-null here because ToLower is called on it.
            if (Model.NewDriverDataStore.city.ToLower().Equals("boston") || Model.NewDriverDataStore.city.ToLower().Equals("cambridge"))
            {
                dropoffAddressLbl.Visibility = ViewStates.Invisible;
                dropoff_arrow.Visibility = ViewStates.Invisible;
                BonusVisible = false;
                costEstimateLbl.Visibility = ViewStates.Invisible;
                costEstimateLabel.Visibility = ViewStates.Invisible;
            }
            else
            {
                dropoffAddressLbl.Visibility = ViewStates.Visible;
                dropoff_arrow.Visibility = ViewStates.Visible;

                if (rideRequest_bonus > 0)
                {
                    var tv = FindViewById<TextView>(Resource.Id.bonus_value);
                    tv.Text = "$" + rideRequest_bonus.ToString("F2").ToUpper();
                    BonusVisible = true;
                }
                costEstimateLbl.Visibility = ViewStates.Visible;
                costEstimateLabel.Visibility = ViewStates.Visible;



            }

            // Clean-up runs last, on the text already placed in both labels.
            addressLbl.Text = AddressService.CleanUpAddress(addressLbl.Text, true);
            dropoffAddressLbl.Text = AddressService.CleanUpAddress(dropoffAddressLbl.Text, true);

        }

        /// <summary>
        /// Shows the fare-collection layout in a dialog. Its OK button has an empty handler, so
        /// tapping it only closes the dialog.
        /// </summary>
        private void alertColectFare()
        {
            Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
            Android.Views.View alertCollectFare = Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.PassAlert_Fare, null as ViewGroup);
            dialog.SetView(alertCollectFare);

            dialog.SetPositiveButton("OK", (senderAlert, args) =>
            {
            });
            var d = dialog.Create();
            d.Show();

        }

        /// <summary>
        /// Subscribed in PrepareForAppear. Only a location that LocationHasChanged accepts triggers
        /// a new route request.
        /// </summary>
        void AcceptPassengerRequest_LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            if (LocationHasChanged(e.Location))
            {
                DriverLocationHasChanged(e.Location);
            }
        }

        /// <summary>
        /// Requests a route from the driver's position and heading to the pickup. The callback
        /// stores the time, distance and route in fields before switching to the UI thread, where
        /// SetupUI reads them. The returned task is not awaited, so this method returns before the
        /// route exists.
        /// </summary>
        private void DriverLocationHasChanged(Android.Locations.Location location)
        {
            drawPolyFromTo(location.Latitude, location.Longitude, (int)location.Bearing
                            , rideRequest_pickupLatitude, rideRequest_pickupLongitude
                            , (route) =>
                            {
                                rideRequest_PickUpSecondsEstimate = route.totalTimeSeconds;
                                rideRequest_PickUpMeterEstimate = route.totalDistanceMeters;
                                routeToPassenger = route;
                                RunOnUiThread(() =>
                                {

                                    SetupUI();

                                });

                            })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Binds the views from the layout set in OnCreate, so it must run after SetContentView.
        /// </summary>
        private void SetupOutlets()
        {
            AcceptView = FindViewById<ViewGroup>(Resource.Id.acceptButton);
            addressLbl = FindViewById<TextView>(Resource.Id.addressLbl);
            dropoffAddressLbl = FindViewById<TextView>(Resource.Id.dropoffAddressLbl);
            estimateLbl = FindViewById<TextView>(Resource.Id.estimateView);
            costEstimateLbl = FindViewById<TextView>(Resource.Id.tv_cost_estimate);
            costEstimateLabel = FindViewById<TextView>(Resource.Id.cost_estimate);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            cancelButton = FindViewById<TextView>(Resource.Id.cancel_button);
            layoutPlane = FindViewById<View>(Resource.Id.layoutPlane);
            layoutDog = FindViewById<View>(Resource.Id.layoutDog);
            doorman = FindViewById<View>(Resource.Id.accept_trip_doorman_view);
            dropoff_arrow = FindViewById<View>(Resource.Id.accept_trip_next);

            // Cancel does the same cleanup as a timeout and then returns to OnlineActivity.
            cancelButton.Click += delegate
            {
                StopPlayer();
                timer?.Stop();
                RestartActivity(typeof(OnlineActivity));
            };



        }

        /// <summary>
        /// Creates the player only once and raises the music volume to the maximum at that point.
        /// Its Completion handler starts it again while play is true, which loops the bell.
        /// PrepareForAppear sets play right after this call, which is still before the first
        /// playback finishes.
        /// </summary>
        public void StartPlayer()
        {
            if (_player == null)
            {
                _player = MediaPlayer.Create(this, Resource.Raw.wa_bell);
                System.Console.WriteLine("player created");
                SetVolumeMaximum();

                _player.Completion += (sender, e) =>
                {
                    if (play)
                    {
                        StartPlayer();
                    }
                };
            }
            _player.Start();
        }

        /// <summary>
        /// Releases the player and restores the volume only when a player exists. It then clears
        /// _player and play, so a second call only clears play.
        /// </summary>
        public void StopPlayer()
        {
            if (_player != null)
            {
                _player.Stop();
                _player.Release();
                SetVolumeOriginal();
            }
            _player = null;
            play = false;
        }

        /// <summary>
        /// Called only when a player is created, so originalVolume holds the volume from just
        /// before that ring.
        /// </summary>
        void SetVolumeMaximum()
        {
            // Guardar Valor Actual, para retornar al original:
            originalVolume = audioManager.GetStreamVolume(Stream.Music);
            // Ajustar Valor
            audioManager.SetStreamVolume(Stream.Music, audioManager.GetStreamMaxVolume(Stream.Music), 0);


        }

        /// <summary>
        /// Flag 0 changes the volume without showing the system volume UI.
        /// </summary>
        void SetVolumeOriginal()
        {

            audioManager.SetStreamVolume(Stream.Music, originalVolume, 0);
        }

        /// <summary>
        /// Hands the request's note to rideManager before starting TripStartedActivity.
        /// </summary>
        void TalderoNotificationCenter_OnNewRide()
        {
            Singleton.driver.rideManager.notesToDriver = rideRequest_NoteToDriver;
            RestartActivity(typeof(TripStartedActivity));
        }

        /// <summary>
        /// Ignores any message that is not a TalderoRideCanceled or whose rideId differs from
        /// rideManager.rideId. A match is passed to gotRideCanceledByPassenger.
        /// </summary>
        void TalderoNotificationCenter_OnRideCanceled(object obj)
        {
            var cancelMessage = obj as Communication.PubSub.TalderoRideCanceled;
            if (cancelMessage != null && cancelMessage.rideId == Singleton.driver.rideManager.rideId)
            {
                Singleton.driver.rideManager.gotRideCanceledByPassenger(cancelMessage.rideId);
            }

        }

        /// <summary>
        /// TalderoActivityHandler calls this when a different activity resumes after this one
        /// paused. It removes the three handlers but leaves the bell alone.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            LocationUpdated -= AcceptPassengerRequest_LocationUpdated;
            TalderoNotificationCenter.OnNewRide -= TalderoNotificationCenter_OnNewRide;
            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription even if this runs
        /// twice. Removing a handler that is not attached does nothing.
        /// </summary>
        void IActivityTalderoExtended.PrepareForAppear()
        {
            LocationUpdated -= AcceptPassengerRequest_LocationUpdated;
            TalderoNotificationCenter.OnNewRide -= TalderoNotificationCenter_OnNewRide;
            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;

            LocationUpdated += AcceptPassengerRequest_LocationUpdated;
            TalderoNotificationCenter.OnNewRide += TalderoNotificationCenter_OnNewRide;
            TalderoNotificationCenter.OnRideCanceled += TalderoNotificationCenter_OnRideCanceled;

            // The looping bell starts whenever the activity becomes the shown one.
            StartPlayer();
            play = true;
        }
    }
}
