/*
 * Runs the driver's screen from heading to a pickup through waiting there until the trip starts.
 * The ride manager's rideStatus decides the captions and what the slide button does: while heading
 * it reports arrival, and success redraws the route and starts a three-minute wait timer; while
 * inProgress it reports the trip start. Each route drawn by UpdatePoly sets a baseline distance
 * and ETA, which later location updates scale along the stored polyline, or redraw when the driver
 * is off it. Notification-center events and LocationUpdated are attached in PrepareForAppear and
 * detached in PrepareForDisappear, and screen changes go through RestartActivity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Gms.Maps.Model;
using Com.Sothree.Slidinguppanel;
using Android.Widget;
using Android.Graphics;
using Android.Locations;
using Calratix.BottomSheetActions;
using Android.Views;
using driver.v2.Droid.Services;
using driver.v2.Droid.Activities.VoiceCall;
using Android.Net;
using driver.v2.Droid.Utils;
using Utilities;
using Model.Ride;
using Model.User;
using Model;
using Communication.PubSub;
using driver.v2.Droid.CustomViews;
using com.here.flexpolyline;
using driver.v2.Droid.Activities.Trip;
using Communication.OpenData;
using Taldero.Common;
using Communication.APIReturn;

namespace driver.v2.Droid.Activities.MainInterface
{
    /// <summary>
    /// SensorPortrait keeps the screen in portrait but still lets the sensor pick either portrait
    /// direction.
    /// </summary>
    [Activity(Label = "TripStartedActivity",
              ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait)]
    public class TripStartedActivity : MapActivity, IActivityTalderoExtended, View.IOnLayoutChangeListener
    {
        TextView titleField;
        TextView addressField;
        View cancelBtn;
        TextView pickUpDropOffPrefix;
        View trafficBtn;
        View directionsBtn;
        View callBtn;
        View estimatesView;
        View locationBtn;
        TextView txtWaitTime;
        View viewTimeOver;
        View viewWaitTime;
        View nextAddress;
        TextView addressField2;
        SlideButton arrivedButton;
        View notesWrapper;
        TextView notes;

        SlidingUpPanelLayout panelLayout;

        /// <summary>
        /// Distance and ETA start at int.MaxValue and hold it until the first UpdatePoly callback
        /// fills them in. The original pair is the baseline from the latest full route;
        /// lastDistanceMeters and lastETAEstimate are scaled from that baseline as the driver
        /// moves.
        /// </summary>
        int lastDistanceMeters = int.MaxValue;
        int originalLastETAEstimate = int.MaxValue;
        int originalLastDistanceMeters = int.MaxValue;
        int lastETAEstimate = int.MaxValue;

        /// <summary>
        /// Encoded polyline of the latest route, in the format HerePolylineDecoder reads; empty
        /// means no route has arrived yet, which makes the location handler request one.
        /// </summary>
        string lastRoute = "";

        GestureDetector _gestureDetector;
        ListViewSwipeItem.GestureListener _gestureListener;

        EstimatesViewHandler estimatesViewHandler;
        /// <summary>
        /// Written on each on-route location update.
        /// </summary>
        DateTime lastLocationTime;

        /// <summary>
        /// Wait-timer instance; null until the driver's arrival has been confirmed once.
        /// </summary>
        TalderoTimer waitTimeStopwatch;

        /// <summary>
        /// Makes the collect-fare dialog appear at most once per activity instance, even though
        /// UpdateCaptions runs on every resume and every driver-arrived event.
        /// </summary>
        bool alertShown;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout is set before the base OnCreate runs, so it is already in place when the
            // base starts.
            SetContentView(Resource.Layout.TripStartedLayout);
            base.OnCreate(savedInstanceState);

            // Outlets must be looked up first: the estimates handler and every event hookup in
            // SetupUI read the view fields filled here.
            SetupOutlets();

            estimatesViewHandler = new EstimatesViewHandler(estimatesView);

            SetupUI();

            DisableBack();

            // Sets the base class's showSelf flag to true.
            showSelf = true;
        }

        float referenceLblFontsize = 24;

        protected override void OnResume()
        {
            base.OnResume();
            // Captions are rebuilt on each resume because the ride status may have changed while
            // the activity was in the background.
            UpdateCaptions();
            CenterOnSelf();
            // The map has just been centered on the driver, so the re-center button is hidden
            // until the map is moved again.
            hideCenterButton();
        }

        public override void MapIsReady()
        {
            base.MapIsReady();
            // Pushes the map's visible center down by half of the screen left above the bottom
            // area. For example, if DpToPx turns 159 dp into 477 px on a 1920 px tall screen, the
            // top padding is (1920 - 477) / 2 = 721 px.
            int bottomHidden = ScreenUtilities.DpToPx(this, 159);

            SetPadding(0, (ScreenUtilities.ScreenHeightPx() - bottomHidden) / 2, 0, 0);
        }

        private void SetupUI()
        {
            panelLayout.PanelStateChanged += (sender, e) =>
            {
            };

            // Touch is turned off, so the driver cannot drag the sliding panel open or closed by
            // hand.
            panelLayout.TouchEnabled = false;

            // The slide button is the screen's main action; what it does depends on the ride
            // status at the moment the slide ends.
            arrivedButton.OnSlideEnded += () =>
            {
                arrivedStartBtnClicked();
            };

            callBtn.Click += (b, e) =>
                {
                    CallPassenger();
                };

            trafficBtn.Click += (b, e) =>
            {
                ToggleTraffic();
            };

            // A tap tries the preferred navigation app, and a long press always opens the full
            // directions menu.
            directionsBtn.Click += (b, e) =>
            {
                StartPreferredNaviationApp();
            };

            directionsBtn.LongClick += (b, e) =>
            {
                LoadDirections();
            };

            cancelBtn.Click += (b, e) =>
            {
                CancelTrip();
            };

            locationBtn.Click += (b, e) =>
            {
                CenterOnSelf();
                hideCenterButton();
            };

            // Once the wait time is over, tapping the time-over view opens the same cancel
            // confirmation as the cancel button, which stays hidden from the moment waiting
            // starts.
            viewTimeOver.Click += (b, e) =>
            {
                CancelTrip();
            };

            UpdatePoly();
            UpdateCaptions();
        }

        private void SetupOutlets()
        {
            panelLayout = FindViewById<SlidingUpPanelLayout>(Resource.Id.sliding_layout);
            pickUpDropOffPrefix = FindViewById<TextView>(Resource.Id.pickup_dropoff_prefix);
            titleField = FindViewById<TextView>(Resource.Id.title_field);
            addressField = FindViewById<TextView>(Resource.Id.address_field);
            cancelBtn = FindViewById<View>(Resource.Id.cancel_btn);
            callBtn = FindViewById<View>(Resource.Id.call_btn);
            trafficBtn = FindViewById<View>(Resource.Id.traffic_map_btn);
            directionsBtn = FindViewById<View>(Resource.Id.directions_btn);
            estimatesView = FindViewById<View>(Resource.Id.estimates_view);
            locationBtn = FindViewById<View>(Resource.Id.locate_map_btn);
            txtWaitTime = FindViewById<TextView>(Resource.Id.txtWaitTime);
            viewTimeOver = FindViewById<View>(Resource.Id.viewTimeOver);
            viewWaitTime = FindViewById<View>(Resource.Id.viewWaitTime);

            arrivedButton = FindViewById<SlideButton>(Resource.Id.arrived_start_btn);

            nextAddress = FindViewById<View>(Resource.Id.next_address);
            addressField2 = FindViewById<TextView>(Resource.Id.address_field_2);
            notesWrapper = FindViewById<View>(Resource.Id.notesWrapper);
            notes = FindViewById<TextView>(Resource.Id.notesField);
        }

        /// <summary>
        /// Rebuilds the captions from the ride manager's current rideStatus. For statuses other
        /// than heading and inProgress, only the next-address row is hidden and the rest is left as
        /// it was.
        /// </summary>
        private void UpdateCaptions()
        {
            var addressService = new AddressService();

            nextAddress.Visibility = ViewStates.Gone;

            // heading means driving to the pickup, so the button reports arrival. inProgress shows
            // the trip-start label, "START 1" when there is more than one stop.
            switch (Singleton.driver.rideManager.rideStatus)
            {
                case RideStatus.heading:
                    arrivedButton.SetText("ARRIVED");
                    arrivedButton.SetTextColor(Color.Black);
                    arrivedButton.SetBackgroundColor(Color.ParseColor("#FFFC00"));
                    arrivedButton.SetDarkArrow(true);

                    pickUpDropOffPrefix.Text = "Pickup: ";
                    titleField.Text = Singleton.driver.rideManager.userNickName.ToUpper();

                    FillAddressFields(
                        addressService.UseNyc(Singleton.driver.rideManager.pickupLocation),
                        addressService.UseNyc(Singleton.driver.rideManager.pickupReferenceAddress),
                        Singleton.driver.rideManager.pickupReference1,
                        Singleton.driver.rideManager.pickupReference2,
                        Singleton.driver.rideManager.pickupReferenceType.ToString()
                    );
                    // Only rides flagged doorman show the collect-fare dialog, and only once per
                    // activity instance.
                    showCollectFareAlert(Singleton.driver.rideManager.doorman);

                    break;
                case RideStatus.inProgress:
                    arrivedButton.SetText(hasStops() ? "START 1" : "START TRIP");

                    titleField.Text = Singleton.driver.rideManager.userNickName.ToUpper();

                    // Notes are shown only in the inProgress branch, and only when the text is not
                    // empty; a null or empty note hides the whole wrapper.
                    if (Singleton.driver.rideManager.notesToDriver != null && Singleton.driver.rideManager.notesToDriver.Length > 0)
                    {
                        notesWrapper.Visibility = ViewStates.Visible;
                        notes.Text = Singleton.driver.rideManager.notesToDriver;
                    }
                    else
                    {
                        notesWrapper.Visibility = ViewStates.Gone;
                    }

                    arrivedButton.SetTextColor(Color.White);
                    arrivedButton.SetDarkArrow(false);
                    arrivedButton.SetBackgroundColor(Color.ParseColor("#197837"));
                    pickUpDropOffPrefix.Text = "Pickup: ";

                    FillAddressFields(
                        addressService.UseNyc(Singleton.driver.rideManager.pickupLocation),
                        addressService.UseNyc(Singleton.driver.rideManager.pickupReferenceAddress),
                        Singleton.driver.rideManager.pickupReference1,
                        Singleton.driver.rideManager.pickupReference2,
                        Singleton.driver.rideManager.pickupReferenceType.ToString()
                    );

                    break;
            }
        }

        /// <summary>
        /// Formats the address in three steps: RepresentAddressForDriver combines the address with
        /// its reference address and type, UseNyc is applied to the result, and CleanUpAddress
        /// tidies the final text. The inputs have already been passed through UseNyc by the caller.
        /// </summary>
        void FillAddressFields(string address, string referenceAddress, string reference1, string reference2, string referenceType)
        {
            var addressService = new AddressService();

            addressField.Text = addressService.UseNyc(
                addressService.RepresentAddressForDriver(address, referenceAddress, referenceType)
            );

            addressField.Text = AddressService.CleanUpAddress(addressField.Text, true);
        }

        /// <summary>
        /// Runs the same formatting steps as FillAddressFields, but writes into the second address
        /// field.
        /// </summary>
        void FillAddressFields2(string address, string referenceAddress, string reference1, string reference2, string referenceType)
        {
            var addressService = new AddressService();

            addressField2.Text = addressService.UseNyc(
                addressService.RepresentAddressForDriver(address, referenceAddress, referenceType)
            );

            addressField2.Text = AddressService.CleanUpAddress(addressField2.Text, true);
        }

        /// <summary>
        /// Elapsed time is measured from a fixed start timestamp taken from the clock, not by
        /// counting ticks, so late or missed ticks do not throw the display off. The limit is three
        /// minutes.
        /// </summary>
        void StartWaitingTimer()
        {
            DateTime waitStartedTimestamp = DateTime.Now;
            var waitTimeLimit = new TimeSpan(0, 3, 0);

            // While waiting, the wait-time view takes the place of the estimates and the cancel
            // button.
            viewWaitTime.Visibility = ViewStates.Visible;
            estimatesView.Visibility = ViewStates.Gone;
            cancelBtn.Visibility = ViewStates.Gone;

            // The timer callback posts all view work through RunOnUiThread, because the callback
            // may run off the UI thread.
            var onTick = new Action(() =>
            {
                var currentTime = DateTime.Now;
                var waitTime = currentTime - waitStartedTimestamp;
                var waitTimeLimitExceeded = waitTime >= waitTimeLimit;

                if (waitTimeLimitExceeded)
                {
                    RunOnUiThread(() =>
                    {
                        OnWaitingTimerElapsed();
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        // The elapsed TimeSpan is turned into a DateTime only to format it; for
                        // example, 95 seconds shows as "01:35".
                        txtWaitTime.Text = new DateTime(waitTime.Ticks).ToString("mm:ss");
                    });
                }
            });

            // TalderoTimer is created with 1000 as its interval and the tick action above.
            waitTimeStopwatch = new TalderoTimer(1000, onTick);
            waitTimeStopwatch.Start();
        }
        /// <summary>
        /// Pauses the timer, if one exists, and restores the normal layout of estimates and cancel
        /// button. Called when the trip starts, when the trip is cancelled and when the passenger
        /// cancels, so the timer does not keep ticking after the screen is left.
        /// </summary>
        void CancelWaitingTimer()
        {
            waitTimeStopwatch?.Pause();

            viewTimeOver.Visibility = ViewStates.Gone;
            viewWaitTime.Visibility = ViewStates.Gone;
            estimatesView.Visibility = ViewStates.Visible;
            cancelBtn.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Runs once the wait time reaches three minutes; it pauses the timer, which stops further
        /// ticks, and leaves only the tappable time-over view.
        /// </summary>
        void OnWaitingTimerElapsed()
        {
            waitTimeStopwatch.Pause();

            viewTimeOver.Visibility = ViewStates.Visible;
            viewWaitTime.Visibility = ViewStates.Gone;
            estimatesView.Visibility = ViewStates.Gone;
        }

        public override void hideCenterButton()
        {
            locationBtn.Visibility = ViewStates.Gone;
        }

        public override void showCenterButton()
        {
            locationBtn.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Asks the base map for a route from the driver's current position and bearing to the
        /// pickup. The call is started but not awaited, so this method returns, and logs that it is
        /// returning, before the callback has drawn the route.
        /// </summary>
        public void UpdatePoly()
        {
            // Without a known position no route can be asked for; later location updates call this
            // again.
            if (MyLocation == null)
            {
                Utilities.TalderoLogger.Info("Route", "TripStartedActivity:Not Updating Poly because MyLocation is null");
                return;
            }

            drawPolyFromTo(MyLocation.Latitude, MyLocation.Longitude, (int)MyLocation.Bearing, Singleton.driver.rideManager.pickupLat, Singleton.driver.rideManager.pickupLon, (routeToPassenger) =>
            {
                Utilities.TalderoLogger.Info("Route", $"TripStartedActivity: drawPolyFromTo callback!");
                var eta = routeToPassenger.totalTimeSeconds / 60;
                LatLng destinationPoint = new LatLng(Singleton.driver.rideManager.pickupLat, Singleton.driver.rideManager.pickupLon);
                LatLng driverPosition = new LatLng(MyLocation.Latitude, MyLocation.Longitude);

                var waitingPointsInclude = new List<LatLng>
                {
                    destinationPoint,
                    driverPosition,
                };

                // During inProgress the map is fitted to both the driver and the pickup plus the
                // route. While heading, the map instead follows the driver at zoom 16.
                if (Singleton.driver.rideManager.rideStatus == RideStatus.inProgress)
                {
                    MapFit(
                        waitingPointsInclude,
                        routeToPassenger
                    );
                }
                else
                {
                    // Only a real bearing is fed to the filter; otherwise the filter's last
                    // smoothed bearing is used as it is.
                    if (MyLocation.HasBearing)
                    {
                        Singleton.driver.bearingFilter.NewRawBearing(MyLocation.Bearing);
                    }
                    CenterMap(MyLocation.Latitude, MyLocation.Longitude, Singleton.driver.bearingFilter.Bearing, 16);
                }

                AddTaxiMarker("taxi_location", driverPosition);
                AddPassengerStartTrip("passenger_location", destinationPoint);

                estimatesViewHandler.UpdateValues(routeToPassenger.totalTimeSeconds, routeToPassenger.totalDistanceMeters);

                // These values become the new baseline that the location handler scales from.
                // Saving lastRoute is what lets later updates check whether the driver is still on
                // this route, without asking for a new one.
                originalLastDistanceMeters = routeToPassenger.totalDistanceMeters;
                originalLastETAEstimate = routeToPassenger.totalTimeSeconds;

                lastETAEstimate = routeToPassenger.totalTimeSeconds;
                lastRoute = routeToPassenger.polyline;
            }).ContinueWith((r) =>
            {
                Utilities.TalderoLogger.Info("Route", $"TripStartedActivity: UpdatePoly.drawPolyFromTo is done!");
            }).ConfigureAwait(false);

            Utilities.TalderoLogger.Info("Route", $"TripStartedActivity: UpdatePoly.drawPolyFromTo is returning");
        }

        /// <summary>
        /// The positive button is labelled "Cancel" and confirms the cancellation; "Back" only
        /// closes the dialog. On confirm, the wait timer is stopped before moving to the cancel
        /// screen.
        /// </summary>
        void CancelTrip()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Confirm Trip Cancellation");
            alert.SetMessage("Are you sure you want to cancel the trip?");

            alert.SetPositiveButton("Cancel", (senderAlert, args) =>
            {
                CancelWaitingTimer();
                RestartActivity(typeof(TripCancelActivity));
            });

            alert.SetNegativeButton("Back", (senderAlert, args) =>
            {
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Asks the ride manager for a way to reach the passenger. The first callback handles
        /// failure and the second success; both post their work to the UI thread.
        /// </summary>
        void CallPassenger()
        {
            ShowLoadingOverlay("Working...", "Getting number to call Passenger.");

            Singleton.driver.rideManager.getRiderNumber(TalderoDataStore.userId, Singleton.driver.rideManager.passengerId, reason =>
            {
                RunOnUiThread(() =>
                {
                    // A busy-lines result gets its own warning; any other failure reason is shown
                    // as a connection problem. Either way the overlay is hidden only after the
                    // alert is dismissed.
                    if (reason == Model.Ride.RideManager.GetRiderNumberStatus.noLinesAvailable)
                    {
                        ShowAlert("Warning", "All lines are busy. Please try again later.", () =>
                        {
                            HideLoadingOverlay();
                        });
                    }
                    else
                    {
                        ShowAlert("Error", "There was a problem talking to our servers. Please check your internet connection and try again.", () =>
                        {
                            HideLoadingOverlay();
                        });
                    }
                });

            }, connection =>
            {
                RunOnUiThread(() =>
                {
                    var callId = connection.CallId;

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage("CALL PASSENGER?\n\n" + callId);

                    alert.SetPositiveButton("YES", (senderAlert, args) =>
                    {
                        // A callable number opens the phone dialer directly with ActionCall and a
                        // tel: URI, which needs the Android call-phone permission. A VoiceCall
                        // connection starts an in-app Sinch call instead.
                        if (connection.ConnectionType == TalderoConnectionType.CallableNumber)
                        {
                            HideLoadingOverlay(() =>
                            {
                                var callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse(string.Format("tel:{0}", connection.CallId)));
                                RestartActivity(callIntent);
                            });
                        }
                        else if (connection.ConnectionType == TalderoConnectionType.VoiceCall)
                        {
                            HideLoadingOverlay(() =>
                            {
                                var talderoVoIP = GetSinchServiceInterface().CallUser(connection.CallId, Singleton.driver.rideManager.userNickName);
                                // A null result means the call could not be set up; the overlay is
                                // already hidden, so only the error is shown.
                                if (talderoVoIP == null)
                                {
                                    ShowAlert("Error", "Could not make the call. Please try again later.", null);
                                }
                                else
                                {
                                    var voipCallId = talderoVoIP.CallId;
                                    var intent = new Intent(this, typeof(CallScreenActivity));
                                    intent.PutExtra(SinchService.CALL_ID, voipCallId);
                                    RestartActivity(intent);
                                }
                            });
                        }
                        else
                        {

                            ShowAlert("Internal Error", "Could not get a proper way to talk to Passenger. Do you have the latet version?", () =>
                            {
                                HideLoadingOverlay();
                            });
                        }
                    });

                    alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                    {
                        HideLoadingOverlay();
                    });

                    Dialog dialog = alert.Create();

                    // The dialog cannot be dismissed by back or by touching outside it, so one of
                    // its buttons always runs and hides the loading overlay.
                    dialog.SetCancelable(false);
                    dialog.SetCanceledOnTouchOutside(false);

                    dialog.Show();
                });
            });
        }

        /// <summary>
        /// Builds the directions menu for the pickup address and coordinates, and shows it as a
        /// bottom sheet.
        /// </summary>
        void LoadDirections()
        {
            var directions = new DirectionsHelper(this, new Utilities.Address(Singleton.driver.rideManager.pickupLocation, Singleton.driver.rideManager.pickupLat, Singleton.driver.rideManager.pickupLon));

            BottomSheet menu = directions.GetDirectionsMenu();
            menu.Show();
        }

        void StartPreferredNaviationApp()
        {
            var directions = new DirectionsHelper(this, new Utilities.Address(Singleton.driver.rideManager.pickupLocation, Singleton.driver.rideManager.pickupLat, Singleton.driver.rideManager.pickupLon));

            // When no preferred navigation app can be started, the code falls back to the menu so
            // the driver can pick one.
            if (!directions.StartPreferredNaviationApp())
            {
                LoadDirections();
            }
        }

        /// <summary>
        /// Tells the server the driver is at the pickup. The first callback maps each failure
        /// status to an alert, with its own code; the second redraws the route and starts the
        /// three-minute wait.
        /// </summary>
        void DriverHasArrived()
        {
            ShowLoadingOverlay("Working...", "Letting passenger know you arrived");
            Singleton.driver.rideManager.driverArrived(TalderoDataStore.userId, Singleton.driver.rideManager.rideId, reason =>
            {
                HideLoadingOverlay(() =>
                {
                    switch (reason)
                    {
                        case DriverArrivedRequestStatus.RideCanceled:
                            ShowAlert("Ride is canceled", "Ride was canceled.", null);
                            break;
                        case DriverArrivedRequestStatus.CommunicationError:
                        case DriverArrivedRequestStatus.ServerFailure:
                            ShowAlert("Cannot Communicate Passenger", "Could not reach our servers. Check your internet connection. Please try again. (TSA133)", null);
                            break;
                        case DriverArrivedRequestStatus.ServerTimedOut:
                        case DriverArrivedRequestStatus.Unknown:
                            ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (TSA137)", null);
                            break;
                        default:
                            ShowAlert("Internal Error", $"Communcating with passenger returned an unexpected value ({reason}). Please try again. (TSA140)", null);
                            break;
                    }
                });
            }, () =>
            {
                HideLoadingOverlay(() =>
                {
                    UpdatePoly();
                    StartWaitingTimer();
                });
            });
        }

        /// <summary>
        /// Tells the server the trip has started. On success it only redraws the route; moving to
        /// the trip screen is done by the trip-started notification handler.
        /// </summary>
        void TripHasStarted()
        {
            ShowLoadingOverlay("Working...", "Letting passenger know trip started");
            Singleton.driver.rideManager.tripStarted(TalderoDataStore.userId, Singleton.driver.rideManager.pickupLat, Singleton.driver.rideManager.pickupLon, Singleton.driver.rideManager.dropLat, Singleton.driver.rideManager.dropLon, Singleton.driver.rideManager.rideId, reason =>
            {
                HideLoadingOverlay(() =>
                {

                    switch (reason)
                    {
                        // RideNotStarted means the server did not accept the start, so the driver
                        // is asked to start the trip in the meter and retry.
                        case TripStartedRequestStatus.RideNotStarted:
                            ShowAlert("Could not Start Trip", "Please make sure you started trip in the meter and try again", null);
                            break;
                        case TripStartedRequestStatus.CommunicationError:
                        case TripStartedRequestStatus.ServerFailure:
                            ShowAlert("Cannot Communicate Passenger", "Could not reach our servers. Check your internet connection. Please try again. (TSA169)", null);
                            break;
                        case TripStartedRequestStatus.ServerTimedOut:
                        case TripStartedRequestStatus.Unknown:
                            ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (TSA173)", null);
                            break;
                        default:
                            ShowAlert("Internal Error", $"Communcating with passenger returned an unexpected value ({reason}). Please try again. (TS176)", null);
                            break;
                    }
                });
            }, () =>
            {
                HideLoadingOverlay(() =>
                {
                    UpdatePoly();
                });
            });
        }

        /// <summary>
        /// Moves the map to the new position, then sends the position to the server along with the
        /// current ETA and route. A missing bearing or accuracy is sent as 0. Until the first route
        /// arrives, the ETA is int.MaxValue and the route is empty. The server's answer is only
        /// written to the debug log.
        /// </summary>
        private void UpdateDriverLocation(Android.Locations.Location newLocation)
        {
            CenterMap(newLocation.Latitude, newLocation.Longitude, Singleton.driver.bearingFilter.Bearing, 16);

            Singleton.driver.userManager.updateDriverLocation(TalderoDataStore.userId, Singleton.driver.rideManager.rideId, newLocation.Latitude, newLocation.Longitude, newLocation.HasBearing ? newLocation.Bearing : 0,
                                                    newLocation.HasAccuracy ? newLocation.Accuracy : 0, lastETAEstimate, lastRoute, reason =>
                                                    {
                                                        Taldero.Diagnostic.Debug(reason.ToString());
                                                    }, () =>
                                                    {
                                                        Taldero.Diagnostic.Debug("Good");
                                                    });
        }

        void HasIncomingCall()
        {
            RestartActivity(typeof(IncomingCallScreenActivity));
        }

        /// <summary>
        /// The same slide button does two jobs: while heading it reports arrival. While inProgress
        /// it first stops the wait timer and then reports the trip start.
        /// </summary>
        void arrivedStartBtnClicked()
        {
            switch (Singleton.driver.rideManager.rideStatus)
            {
                case RideStatus.heading:
                    DriverHasArrived();
                    break;
                case RideStatus.inProgress:
                    CancelWaitingTimer();
                    TripHasStarted();
                    break;
                default:
                    Taldero.Diagnostic.Debug($"Unexpected ride status on TripStarted ({Singleton.driver.rideManager.rideStatus})");
                    break;
            }
        }

        void IActivityTalderoExtended.PrepareForAppear()
        {
            Utilities.TalderoLogger.Info("Flow", "Prepare to Appear TripStarted ");
            // Each handler is removed before it is added. Removing a handler that is not attached
            // does nothing, so calling this more than once still leaves exactly one subscription
            // of each.
            PrepareToAppear();

            TalderoNotificationCenter.OnTripStarted -= TalderoNotificationCenter_OnTripStarted;
            TalderoNotificationCenter.OnDriverArrived -= TalderoNotificationCenter_OnDriverArrived;
            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnIncomingCall -= TalderoNotificationCenter_OnIncomingCall;
            LocationUpdated -= TripStartedActivity_LocationUpdated;

            //Attach notification delegates
            TalderoNotificationCenter.OnTripStarted += TalderoNotificationCenter_OnTripStarted;
            TalderoNotificationCenter.OnDriverArrived += TalderoNotificationCenter_OnDriverArrived;
            TalderoNotificationCenter.OnRideCanceled += TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnIncomingCall += TalderoNotificationCenter_OnIncomingCall;
            LocationUpdated += TripStartedActivity_LocationUpdated;

            // A ride already recorded as the last one cancelled gets the cancellation alert right
            // away, and dismissing it returns to the online screen.
            if (Singleton.driver.rideManager.isLastCancelledRide(Singleton.driver.rideManager.rideId))
            {
                var alertMessage = $"Your Taldero Trip has being canceled by Passenger.";

                ShowAlert("Ride Canceled by Passenger", alertMessage, new Action(() =>
                {
                    RestartActivity(typeof(OnlineActivity));
                }));
            }
        }

        /// <summary>
        /// Detaches the same five handlers that PrepareForAppear attaches, so events no longer
        /// reach this screen once it is hidden.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            Utilities.TalderoLogger.Info("Flow", "Prepare to Disappear TripStarted ");
            PrepareToDisappear();

            //Dettach notification delegates
            TalderoNotificationCenter.OnTripStarted -= TalderoNotificationCenter_OnTripStarted;
            TalderoNotificationCenter.OnDriverArrived -= TalderoNotificationCenter_OnDriverArrived;
            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnIncomingCall -= TalderoNotificationCenter_OnIncomingCall;
            LocationUpdated -= TripStartedActivity_LocationUpdated;
        }

        /// <summary>
        /// A single stop counts as no stops: for example, a stops array of length 1 gives false and
        /// the label "START TRIP", while length 2 gives "START 1".
        /// </summary>
        bool hasStops()
        {
            return Singleton.driver.rideManager.stops.Length > 1;
        }

        /// <summary>
        /// With several stops, the code first tells the server the first stop has started. Only if
        /// that works does it mark stops[0] as started and open the trip screen; otherwise it just
        /// hides the overlay and stays here. Without stops it moves on at once.
        /// </summary>
        void TalderoNotificationCenter_OnTripStarted()
        {
            if (hasStops())
            {
                Singleton.driver.rideManager.incrementStopIndex(TalderoDataStore.userId, Singleton.driver.rideManager.rideId, "start", "0", () =>
                {
                    HideLoadingOverlay();
                }, () =>
                {
                    HideLoadingOverlay();
                    Singleton.driver.rideManager.stops[0].started_at = "now";
                    RestartActivity(typeof(OnTripActivity));
                });
            }
            else
            {
                RestartActivity(typeof(OnTripActivity));
            }
        }

        /// <summary>
        /// Only rebuilds the captions on the UI thread, so the button label and color follow
        /// whatever rideStatus the ride manager holds now.
        /// </summary>
        void TalderoNotificationCenter_OnDriverArrived()
        {
            RunOnUiThread(() =>
            {
                UpdateCaptions();
            });
        }

        /// <summary>
        /// Payloads that are not TalderoRideCanceled, or that belong to another ride, are ignored.
        /// For a match, the cancellation is recorded with the ride manager before the alert is
        /// shown.
        /// </summary>
        void TalderoNotificationCenter_OnRideCanceled(object obj)
        {
            var data = obj as TalderoRideCanceled;
            if (data != null)
            {
                if (data.rideId == Singleton.driver.rideManager.rideId)
                {
                    Singleton.driver.rideManager.gotRideCanceledByPassenger(data.rideId);

                    var alertMessage = $"Your Taldero Trip has been canceled by Passenger.";

                    // A non-zero fee is added to the message with two decimals; for example, 5
                    // shows as "$5.00".
                    if(data.cancellationFee != 0d)
                    {
                        alertMessage = $"Your Taldero Trip has been canceled by Passenger.\n\nA credit of ${data.cancellationFee.ToString("F2")} will be added to your payout.";
                    }

                    RunOnUiThread(() =>
                    {
                        ShowAlert("Ride Canceled by Passenger", alertMessage, new Action(() =>
                        {
                            CancelWaitingTimer();
                            RestartActivity(typeof(OnlineActivity));
                        }));
                    });
                }
            }
        }

        /// <summary>
        /// Does nothing unless LocationHasChanged accepts the new fix. With a stored route, the fix
        /// is checked against the decoded polyline, with 2 as the tolerance argument. A match
        /// scales the estimates from the baseline without a new request; no match, or no route yet,
        /// redraws the route.
        /// </summary>
        private void TripStartedActivity_LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            if (LocationHasChanged(e.Location))
            {
                UpdateDriverLocation(e.Location);

                if (lastRoute != "")
                {
                    var encodedDriverCoord = new List<CoordinateEntity>();

                    foreach (var coord in HerePolylineDecoder.decode(lastRoute))
                    {
                        encodedDriverCoord.Add(new CoordinateEntity(coord.lat, coord.lng));
                    }

                    var driverCoordinates = new CoordinateEntity()
                    {
                        Latitude = e.Location.Latitude,
                        Longitude = e.Location.Longitude
                    };

                    var result = GooglePoints.distanceIsLocationOnEdge(encodedDriverCoord, driverCoordinates, 2);
                    if (result != null)
                    {
                        var lastLocationCpy = lastLocationTime;
                        var elapsedTime = DateTime.Now - lastLocationCpy;

                        // The value returned for the fix is taken off the baseline distance, and
                        // the ETA is scaled by the share of distance that is left. For example, a
                        // baseline of 2000 m and 600 s with a result of 500 gives 1500 m and 1500
                        // * 600 / 2000 = 450 s. Multiplying before dividing keeps the integer math
                        // from truncating to zero.
                        lastDistanceMeters = originalLastDistanceMeters - (int)result;
                        lastETAEstimate = lastDistanceMeters * originalLastETAEstimate / originalLastDistanceMeters;
                        lastLocationTime = DateTime.Now;

                        estimatesViewHandler.UpdateValues(lastETAEstimate, lastDistanceMeters);
                    }
                    else
                    {
                        UpdatePoly();
                    }
                }
                else
                {
                    UpdatePoly();
                }
            }
        }

        /// <summary>
        /// The collect-fare layout is shown in a plain dialog whose OK button only closes it.
        /// </summary>
        private void showCollectFareAlert(bool isDoorman)
        {
            if (isDoorman && !alertShown)
            {
                alertShown = true;
                var view = LayoutInflater.From(this).Inflate(Resource.Layout.collect_fare_layout, null);
                var alert = new AlertDialog.Builder(this);
                alert.SetView(view);
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }

        /// <summary>
        /// An incoming call replaces this screen with the incoming-call screen.
        /// </summary>
        void TalderoNotificationCenter_OnIncomingCall()
        {
            HasIncomingCall();
        }

        public void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
        {

        }
    }
}
