/*
 * Runs the driver's in-trip screen: a map routed to the drop-off or through the remaining stops,
 * address cards, ETA and distance estimates, and a slide button that starts or ends stops or ends
 * the trip. Ride state lives in the shared Singleton.driver.rideManager, whose stops array and
 * stop_index decide which address, marker and button label are shown. Location updates either
 * rescale the remaining distance and ETA along the last route polyline or request a new route
 * through UpdatePolyNew, and each accepted update is reported to the server. Notification handlers
 * are attached in PrepareForAppear and detached in PrepareForDisappear; they react to
 * cancellation, trip end, pairing and incoming calls, mostly by alerting and restarting into
 * OnlineActivity. Server requests answer through failure and success callbacks, which hide the
 * loading overlay before any alert.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using driver.v2.Droid.CustomViews;
using driver.v2.Droid.Services;
using driver.v2.Droid.Utils;
using Newtonsoft.Json;
using Utilities;
using DisplayMetrics = Android.Util.DisplayMetrics;
using Exception = System.Exception;

namespace driver.v2.Droid.Activities.MainInterface
{
    /// <summary>
    /// Portrait-only map screen. Map drawing, markers, camera moves, loading overlays, alerts,
    /// MyLocation and the LocationUpdated event are used here without being defined, so they come
    /// from the MapActivity base.
    /// </summary>
    [Activity(Label = "OnTripActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OnTripActivity : MapActivity, IActivityTalderoExtended
    {
        /// <summary>
        /// True while the trip-completed receipt alert is up. It is set after that alert is
        /// requested and cleared when it is dismissed, and while it is true OnTripEnded does not
        /// restart into OnlineActivity, so the alert's own dismissal does the restart.
        /// </summary>
        bool receiptAlertShownNow;

        /// <summary>
        /// These map control buttons are looked up in SetupOutlets and get their click handlers in
        /// SetupUI, so SetupOutlets must run first.
        /// </summary>
        View trafficBtn = null;
        View directionBtn = null;
        View tollBtn = null;

        TextView addressField = null;

        /// <summary>
        /// Shows the passenger nickname from rideManager.userNickName; it is set once, in SetupUI.
        /// </summary>
        TextView dropOffName = null;

        /// <summary>
        /// Address of the stop after the current one. Its container nextAddress is visible only
        /// when setupViews finds a next stop.
        /// </summary>
        TextView addressField2 = null;

        /// <summary>
        /// Sliding to the end always calls EndTrip, which decides from ride state whether this
        /// starts a stop, ends a stop or ends the trip; the label set here and in setupButton tells
        /// the driver which.
        /// </summary>
        SlideButton endTripBtn = null;
        View estimatesView = null;


        private CardView tripCard;
        private View locationBtn;
        private View nextAddress;
        private View nextStopArrow;
        private TextView stopIndex;
        private TextView nextStopIndex;
        private DateTime lastLocationTime;
        private GestureDetector _gestureDetector;
        /// <summary>
        /// Paired subscribes and unsubscribes EndTrip on this listener's RightEvent; in that method
        /// a paired trip loses the handler and an unpaired one gets exactly one subscription back.
        /// </summary>
        private ListViewSwipeItem.GestureListener _gestureListener = new ListViewSwipeItem.GestureListener();
        private EstimatesViewHandler estimatesViewHandler;
        /// <summary>
        /// Holds the toll being added so AddTollOnSuccess can show its name and value after the
        /// asynchronous request returns; each new request overwrites it.
        /// </summary>
        private Toll currentToll;
        /// <summary>
        /// Running remaining distance, lowered as the driver moves along the stored route. It
        /// starts at int.MaxValue and is replaced by each route result.
        /// </summary>
        private int lastDistanceMeters = int.MaxValue;
        /// <summary>
        /// Snapshots of the last route result's time and distance. Location updates scale the ETA
        /// against these, so they are reset only when a new route arrives, never by location
        /// updates.
        /// </summary>
        private int originalLastETAEstimate = int.MaxValue;
        private int originalLastDistanceMeters = int.MaxValue;

        /// <summary>
        /// Remaining seconds, shown in the estimates view and sent with every driver location
        /// report; until the first route result it is still int.MaxValue.
        /// </summary>
        private int lastETAEstimate = int.MaxValue;
        /// <summary>
        /// Encoded polyline of the last route. Empty means no route has arrived yet, and the
        /// location handler then requests one instead of measuring progress along it.
        /// </summary>
        private string lastRoute = "";
        /// <summary>
        /// The first route result fits the camera to all route points; once cleared, later results
        /// re-center on the taxi instead.
        /// </summary>
        private bool firstStart = true;

        /// <summary>
        /// The layout is set before base.OnCreate, and SetupOutlets runs before the estimates
        /// handler and SetupUI because both read the views it fetches. DisableBack and showSelf
        /// come from the base class.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.ontripscreen);
            base.OnCreate(savedInstanceState);

            SetupOutlets();

            estimatesViewHandler = new EstimatesViewHandler(estimatesView);

            SetupUI();

            DisableBack();

            showSelf = true;
        }

        /// <summary>
        /// Rebuilds the address cards and button from rideManager on every resume, since the stop
        /// index or stop timestamps may have changed while the screen was hidden, then re-centers
        /// the map.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            setupViews();
            CenterOnSelf();
        }

        /// <summary>
        /// Adds top padding of half the screen height left after a 116 dp bottom band. For example,
        /// if 116 dp converts to 348 px on a 1920 px screen, the top padding is (1920 - 348) / 2 =
        /// 786 px.
        /// </summary>
        public override void MapIsReady()
        {
            base.MapIsReady();

            int bottomPaddingDp = 116;
            int bottomPaddingPx = ScreenUtilities.DpToPx(this, bottomPaddingDp);

            SetPadding(0, (ScreenUtilities.ScreenHeightPx() - bottomPaddingPx) / 2, 0, 0);
        }

        /// <summary>
        /// Called once, from OnCreate, so the event handlers attached here are never duplicated
        /// across resumes. It fills the first address card and button label, wires the buttons, and
        /// asks for a first route; UpdatePolyNew returns early if no location is known yet.
        /// </summary>
        private void SetupUI()
        {
        	var addressService = new Taldero.Common.AddressService();
            // A multi-stop ride whose stop_index is still inside the array shows the current
            // stop's address; otherwise, including when all stops are done, the ride's drop
            // address is shown.
            if (hasStops() && getStop() != null)
            {
	            addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(getStop().location, getStop().reference.address,
		            getStop().reference.referenceType.ToString()));

	            // The representation built by UseNyc is passed once more through CleanUpAddress;
	            // setupViews repeats this same two-step pattern for every address it shows.
	            addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);

                // The label counts stops from one: stop_index 0 gives "END 1".
                endTripBtn.SetText("END " + (Singleton.driver.rideManager.stop_index + 1));
            }
            else
            {
	            addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(Singleton.driver.rideManager.dropLocation, Singleton.driver.rideManager.dropReferenceAddress,
		            Singleton.driver.rideManager.dropReferenceType.ToString()));

				addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);

				endTripBtn.SetText("END TRIP");
            }
            endTripBtn.OnSlideEnded += delegate { EndTrip(); };

            trafficBtn.Click += (b, e) => ToggleTraffic();
            // A tap tries the preferred navigation app and falls back to the directions menu; a
            // long press goes straight to the menu.
            directionBtn.Click += (b, e) => StartPreferredNaviationApp();
            directionBtn.LongClick += (b, e) => LoadDirections();
            tollBtn.Click += (b, e) => ShowTollsDialog();
            // Recentering hides the locate button; the base class toggles it back through the
            // showCenterButton override below.
            locationBtn.Click += (b, e) =>
            {
                CenterOnSelf();
                hideCenterButton();
            };

            dropOffName.Text = Singleton.driver.rideManager.userNickName;

            UpdatePolyNew(0);
        }

        /// <summary>
        /// Looks up every view this screen uses, so all other methods assume it has already run.
        /// </summary>
        private void SetupOutlets()
        {
            trafficBtn = FindViewById<View>(Resource.Id.trafficBtn);
            directionBtn = FindViewById<View>(Resource.Id.directionButton);
            tollBtn = FindViewById<View>(Resource.Id.tollBtn);
            locationBtn = FindViewById<View>(Resource.Id.locationBtn);

            addressField = FindViewById<TextView>(Resource.Id.addressField);
            addressField2 = FindViewById<TextView>(Resource.Id.addressField2);
            nextAddress = FindViewById<View>(Resource.Id.nextAddress);

            endTripBtn = FindViewById<SlideButton>(Resource.Id.endTripBtn);

            dropOffName = FindViewById<TextView>(Resource.Id.dropOffName);

            estimatesView = FindViewById<View>(Resource.Id.estimatesView);

            nextStopArrow = FindViewById<View>(Resource.Id.next_stop_arrow);

            stopIndex = FindViewById<TextView>(Resource.Id.stop_index);
            nextStopIndex = FindViewById<TextView>(Resource.Id.next_stop_index);

	        // The toll button is shown only when the stored city, lowercased, equals "new york";
	        // any other city hides it and removes it from layout.
	        if (Model.NewDriverDataStore.city.ToLower().Equals("new york"))
	        {
		        tollBtn.Visibility = ViewStates.Visible;
	        }
	        else
	        {
                tollBtn.Visibility = ViewStates.Gone;
	        }
        }

        /// <summary>
        /// Overrides of the base class hooks, letting the base show or hide this screen's locate
        /// button.
        /// </summary>
        public override void hideCenterButton()
        {
            locationBtn.Visibility = ViewStates.Gone;
        }

        public override void showCenterButton()
        {
            locationBtn.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Offers two ways to add a toll. A preset toll is sent by its Code; a manual amount is
        /// first confirmed in a yes/no alert and then sent by Value, and "No" reopens this dialog.
        /// Both record currentToll before sending and use the ride's drop coordinates as the toll
        /// location.
        /// </summary>
        private void ShowTollsDialog()
        {
            var dialog = new ChooseTollLocationDialog(this);

            dialog.SetPositiveButtonAction(toll =>
            {
                ShowLoadingOverlay("Processing", "Adding Toll...");
                currentToll = toll;

                Singleton.driver.rideManager.addToll(toll.Code,
                	Singleton.driver.rideManager.dropLat, Singleton.driver.rideManager.dropLon,
                     AddTollOnFailure, AddTollOnSuccess);
            });

            dialog.SetManualButtonAction(toll =>
            {
                // The amount shows with two decimals: a Value of 12.5 is shown as "$12.50".
                ShowYesNoAlert(string.Format("${0:0.00}", toll.Value), "OK?", () =>
                {
                    ShowLoadingOverlay("Processing", "Adding Toll...");
                    currentToll = toll;

                    Singleton.driver.rideManager.addToll(toll.Value,
	                    Singleton.driver.rideManager.dropLat, Singleton.driver.rideManager.dropLon,
	                    AddTollOnFailure, AddTollOnSuccess);
                }, ShowTollsDialog, "Yes", "No");
            });

            dialog.Show();
        }

        /// <summary>
        /// Request callbacks may arrive off the UI thread, so the overlay and alert are driven
        /// through RunOnUiThread; the alert appears only after the overlay has finished hiding.
        /// </summary>
        private void AddTollOnSuccess()
        {
            RunOnUiThread(() =>
            {
                HideLoadingOverlay(() =>
                {
                    ShowAlert("Toll added to trip", string.Format("{0} ${1:0.00}", currentToll.Name, currentToll.Value));
                });
            });
        }

        /// <summary>
        /// Maps each failure status to a message. The two connection statuses share one message, as
        /// do genericError and notParsable; a status with no case hides the overlay and shows
        /// nothing.
        /// </summary>
        private void AddTollOnFailure(Model.Ride.RideManager.AddTollStatus reason)
        {
            RunOnUiThread(() =>
            {
                HideLoadingOverlay(() =>
                {
                    switch (reason)
                    {
                        case Model.Ride.RideManager.AddTollStatus.missingDriverId:
                            ShowAlert("Couldn't complete request", "Please provide a valid driver id.");
                            break;
                        case Model.Ride.RideManager.AddTollStatus.missingTollId:
                            ShowAlert("Couldn't complete request", "Please provide a valid toll id.");
                            break;
                        case Model.Ride.RideManager.AddTollStatus.missingRideData:
                            ShowAlert("Couldn't complete request", "Please provide a valid ride data.");
                            break;
                        case Model.Ride.RideManager.AddTollStatus.invalidRideState:
                            ShowAlert("Couldn't complete request", "The ride is in invalid state.");
                            break;
                        case Model.Ride.RideManager.AddTollStatus.cantConnectToServerDNS:
                        case Model.Ride.RideManager.AddTollStatus.cantConnectToServerTimeOut:
                            ShowAlert("Couldn't complete request", "Could not reach our servers. Check your internet connection.");
                            break;
                        case Model.Ride.RideManager.AddTollStatus.genericError:
                        case Model.Ride.RideManager.AddTollStatus.notParsable:
                            ShowAlert("Communication Error", "Could not talk to our servers. Please Try again.");
                            break;
                    }
                });
            });
        }


        
        /// <summary>
        /// Requests a route from the current location and applies it when the callback fires. No
        /// stops, or no unfinished stops, routes straight to the drop point; otherwise the route
        /// runs through the unfinished stops. The task is neither awaited nor stored, so this
        /// method returns before the map or estimates change. The bearing argument only steers the
        /// camera on later results; the route request itself uses MyLocation.Bearing.
        /// </summary>
        public void UpdatePolyNew(float bearing)
        {
            // Nothing can be routed without a fix; callers retry on the next location update.
            if (MyLocation == null)
            {
                TalderoLogger.Info("Route", "OnTripActivity:Not Updating Poly because MyLocation is null");
                return;
            }


            double to_lat = 0.0;
            double to_long = 0.0;

        	// hasStops is false for a stops array of length 0 or 1, so such rides are treated as a
        	// plain drop-off.
        	if (!hasStops())
	        {
		        to_lat = Singleton.driver.rideManager.dropLat;
		        to_long = Singleton.driver.rideManager.dropLon;

		        // The callback gets a route carrying totalTimeSeconds, totalDistanceMeters and an
		        // encoded polyline, which are all read below.
		        drawPolyFromTo(MyLocation.Latitude, MyLocation.Longitude, (int)MyLocation.Bearing, to_lat, to_long, (routeToDropoff) =>
		        {
			        TalderoLogger.Info("Route", "OnTripActivity: drawPolyFromTo callback!");
			        var total_time = routeToDropoff.totalTimeSeconds / 60;

			        var dropoff_location = new Android.Gms.Maps.Model.LatLng(to_lat, to_long);
			        var taxi_location = new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude);

			        var mapPoints = new System.Collections.Generic.List<Android.Gms.Maps.Model.LatLng> { dropoff_location, taxi_location };

			        // The first result fits the camera to taxi and drop point; later ones center
			        // at zoom 16, rotated only when the bearing passed in is non-zero.
			        if (firstStart)
			        {
				        MapFit(mapPoints, routeToDropoff);
				        firstStart = false;
			        }
			        else
			        {
				        if (bearing != 0)
				        {
					        CenterMap(taxi_location.Latitude, taxi_location.Longitude, bearing, 16);
				        }
				        else
				        {
					        CenterMap(taxi_location, 16);
				        }
			        }

			        AddTaxiMarker("taxi_location", new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude));

			        // In the no-stop case the drop point gets the marker kind meant for a ride
			        // without stops.
			        AddPassengerEndNoStops("dropoff_location", dropoff_location);

			        // Storing the result in both the running and the original fields restarts the
			        // location handler's progress scaling from this new route.
			        estimatesViewHandler.UpdateValues(routeToDropoff.totalTimeSeconds, routeToDropoff.totalDistanceMeters);
			        lastETAEstimate = routeToDropoff.totalTimeSeconds;
					lastDistanceMeters = routeToDropoff.totalDistanceMeters;
					originalLastETAEstimate = routeToDropoff.totalTimeSeconds;
					originalLastDistanceMeters = routeToDropoff.totalDistanceMeters;
					lastRoute = routeToDropoff.polyline;
		        }).ContinueWith(r =>
		        {
			        TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo is done!");
		        }).ConfigureAwait(false);

				TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo returning!");

				return;
	        }

        	// Only stops without ended_at are kept, in array order.
        	var stops = createListOfStops();

        	// Every stop has ended, so the route goes straight to the drop point, and its end
        	// marker carries the current stop_index as its number.
        	if (stops.Count() == 0)
        	{
				to_lat = Singleton.driver.rideManager.dropLat;
		        to_long = Singleton.driver.rideManager.dropLon;

		        drawPolyFromTo(MyLocation.Latitude, MyLocation.Longitude, (int)MyLocation.Bearing, to_lat, to_long, (routeToDropoff) =>
		        {
			        TalderoLogger.Info("Route", "OnTripActivity: drawPolyFromTo callback!");
			        var total_time = routeToDropoff.totalTimeSeconds / 60;

			        var dropoff_location = new Android.Gms.Maps.Model.LatLng(to_lat, to_long);
			        var taxi_location = new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude);

			        var mapPoints = new System.Collections.Generic.List<Android.Gms.Maps.Model.LatLng> { dropoff_location, taxi_location };

			        if (firstStart)
			        {
				        MapFit(mapPoints, routeToDropoff);
				        firstStart = false;
			        }
			        else
			        {
				        if (bearing != 0)
				        {
					        CenterMap(taxi_location.Latitude, taxi_location.Longitude, bearing, 16);
				        }
				        else
				        {
					        CenterMap(taxi_location, 16);
				        }
			        }

			        AddTaxiMarker("taxi_location", new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude));

			        AddPassengerEnd("dropoff_location", Singleton.driver.rideManager.stop_index, dropoff_location);

			        estimatesViewHandler.UpdateValues(routeToDropoff.totalTimeSeconds, routeToDropoff.totalDistanceMeters);
			        lastETAEstimate = routeToDropoff.totalTimeSeconds;
			        lastETAEstimate = routeToDropoff.totalTimeSeconds;
					lastDistanceMeters = routeToDropoff.totalDistanceMeters;
					originalLastETAEstimate = routeToDropoff.totalTimeSeconds;
					originalLastDistanceMeters = routeToDropoff.totalDistanceMeters;
					lastRoute = routeToDropoff.polyline;
		        }).ContinueWith(r =>
		        {
			        TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo is done!");
		        }).ConfigureAwait(false);

				TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo returning!");

				return;
	        }

	        to_lat = Singleton.driver.rideManager.dropLat;
	        to_long = Singleton.driver.rideManager.dropLon;

	        // The route passes through every unfinished stop before the drop coordinates.
	        drawPolyFromToWithStops(MyLocation.Latitude, MyLocation.Longitude, (int)MyLocation.Bearing, to_lat, to_long, stops, (routeToDropoff) =>
	        {
		        TalderoLogger.Info("Route", "OnTripActivity: drawPolyFromTo callback!");
		        var total_time = routeToDropoff.totalTimeSeconds / 60;

		        var dropoff_location = new Android.Gms.Maps.Model.LatLng(to_lat, to_long);
		        var taxi_location = new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude);

		        var mapPoints = new System.Collections.Generic.List<Android.Gms.Maps.Model.LatLng> { dropoff_location, taxi_location };
                // The first camera fit also includes every remaining stop, not just taxi and drop
                // point.
                foreach (var stop in stops)
                {
                    mapPoints.Add(new Android.Gms.Maps.Model.LatLng(stop.lat, stop.lon));
                }

		        if (firstStart)
		        {
			        MapFit(mapPoints, routeToDropoff);
			        firstStart = false;
		        }
		        else
		        {
			        if (bearing != 0)
			        {
				        CenterMap(taxi_location.Latitude, taxi_location.Longitude, bearing, 16);
			        }
			        else
			        {
				        CenterMap(taxi_location, 16);
			        }
		        }

		        AddTaxiMarker("taxi_location", new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude));

		        // Markers are read from stops starting at stop_index rather than from the filtered
		        // list, so this assumes the unfinished stops are the array's tail from stop_index
		        // onward. With 4 stops, stop 0 ended and stop_index 1, three remain: stops 1 and 2
		        // get stop markers numbered 1 and 2, and the end marker numbered 3 goes at the
		        // drop coordinates.
		        for (int i = 0; i < stops.Count() - 1; i++)
		        {
					var stopData = Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index + i];
					var stop = new Android.Gms.Maps.Model.LatLng(stopData.lat, stopData.lon);
					AddPassengerStop("dropoff_location_" + i, Singleton.driver.rideManager.stop_index + i, stop);
		        }
		        AddPassengerEnd("dropoff_location", Singleton.driver.rideManager.stop_index + stops.Count() - 1, dropoff_location);

		        estimatesViewHandler.UpdateValues(routeToDropoff.totalTimeSeconds, routeToDropoff.totalDistanceMeters);
		        lastETAEstimate = routeToDropoff.totalTimeSeconds;
				lastDistanceMeters = routeToDropoff.totalDistanceMeters;
				originalLastETAEstimate = routeToDropoff.totalTimeSeconds;
				originalLastDistanceMeters = routeToDropoff.totalDistanceMeters;
				lastRoute = routeToDropoff.polyline;
	        }).ContinueWith(r =>
	        {
		        TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo is done!");
	        }).ConfigureAwait(false);

            TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo returning!");
        }

        /// <summary>
        /// Returns the stops whose ended_at is still null, in their original order. EndTrip sets
        /// ended_at locally when a stop ends, so such a stop drops out of the next route even
        /// before any server refresh.
        /// </summary>
        public System.Collections.Generic.List<Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop> createListOfStops()
        {
            var retval = new System.Collections.Generic.List<Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop>();
            foreach (var stop in Singleton.driver.rideManager.stops)
            {
                if (stop.ended_at == null)
                {
                    retval.Add(stop);
                }
            }
            return retval;
        }

        /// <summary>
        /// Routes to a single point, the current stop when one exists, otherwise the drop point.
        /// Unlike UpdatePolyNew it never fits the camera to the route and always centers on the
        /// taxi at zoom 16.
        /// </summary>
        public void UpdatePoly(float bearing)
        {


            if (MyLocation == null)
            {
                TalderoLogger.Info("Route", "OnTripActivity:Not Updating Poly because MyLocation is null");
                return;
            }

            double to_lat = 0.0;
            double to_long = 0.0;

            if (hasStops() && getStop() != null)
            {
                to_lat = getStop().lat;
                to_long = getStop().lon;
            }
            else
            {
                to_lat = Singleton.driver.rideManager.dropLat;
                to_long = Singleton.driver.rideManager.dropLon;
            }

            drawPolyFromTo(MyLocation.Latitude, MyLocation.Longitude, (int)MyLocation.Bearing, to_lat, to_long, (routeToDropoff) =>
            {
                TalderoLogger.Info("Route", "OnTripActivity: drawPolyFromTo callback!");
                var total_time = routeToDropoff.totalTimeSeconds / 60;

                var dropoff_location = new Android.Gms.Maps.Model.LatLng(to_lat, to_long);
                var taxi_location = new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude);

                var mapPoints = new System.Collections.Generic.List<Android.Gms.Maps.Model.LatLng> { dropoff_location, taxi_location };

                if (bearing != 0)
                {
                    CenterMap(taxi_location.Latitude, taxi_location.Longitude, bearing, 16);
                }
                else
                {
                    CenterMap(taxi_location, 16);
                }

                AddTaxiMarker("taxi_location", new Android.Gms.Maps.Model.LatLng(MyLocation.Latitude, MyLocation.Longitude));

                // Marker choice: no stops gives the no-stop drop marker; a current stop followed
                // by another gives a stop marker; a current stop that is the last gives the end
                // marker. When stops exist but getStop is null, no destination marker is drawn.
                if (!hasStops())
                {
                    AddPassengerEndNoStops("dropoff_location", dropoff_location);
                }
                else if (getStop() != null && getNextStop() != null)
                {
                    AddPassengerStop("dropoff_location", Singleton.driver.rideManager.stop_index, dropoff_location);
                }
                else if (getStop() != null && getNextStop() == null)
                {
                    AddPassengerEnd("dropoff_location", Singleton.driver.rideManager.stop_index, dropoff_location);
                }

                estimatesViewHandler.UpdateValues(routeToDropoff.totalTimeSeconds, routeToDropoff.totalDistanceMeters);
                lastETAEstimate = routeToDropoff.totalTimeSeconds;
				lastDistanceMeters = routeToDropoff.totalDistanceMeters;
				originalLastETAEstimate = routeToDropoff.totalTimeSeconds;
				originalLastDistanceMeters = routeToDropoff.totalDistanceMeters;
				lastRoute = routeToDropoff.polyline;
            }).ContinueWith(r =>
            {
                TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo is done!");
            }).ConfigureAwait(false);

            TalderoLogger.Info("Route", "OnTripActivity: UpdatePoly.drawPolyFromTo returning!");
        }

        /// <summary>
        /// Asks the server how to reach the passenger and then acts on the answer. invalidData
        /// shows the busy-lines warning and any other failure a connection error. A Phone
        /// connection places a call to the returned number through an ActionCall intent; a VoIP
        /// connection places the call through the voice service and opens the call screen with its
        /// call id; any other type shows an internal error. IsVoIPOnly is only logged here.
        /// </summary>
        private void CallPassenger()
        {
            Taldero.Diagnostic.Debug(string.Format("Can device make phone call? {0}", !IsVoIPOnly));

            ShowLoadingOverlay("Working...", "Getting number to call Passenger.");
            Singleton.driver.rideManager.getRiderNumber(Model.TalderoDataStore.userId, Singleton.driver.rideManager.passengerId, (reason) =>
            {
                RunOnUiThread(() =>
                {
                    if (reason == Model.Ride.RideManager.GetRiderNumberStatus.invalidData)
                    {
                        ShowAlert("Warning", "All lines are busy. Please try again later.",
                            () => { HideLoadingOverlay(); });
                    }
                    else
                    {
                        ShowAlert("Error",
                            "There was a problem talking to our servers. Please check your internet connection and try again.",
                            () => { HideLoadingOverlay(); });
                    }
                });
            }, connection =>
            {
                RunOnUiThread(() =>
                {
                    if (connection.ConnectionType == Communication.APIReturn.TalderoConnectionType.Phone)
                    {
                        HideLoadingOverlay(() =>
                        {
                            // The number is passed as a tel: URI, which ActionCall dials straight
                            // away rather than opening the dialer.
                            Intent intent =
                                new Intent(Intent.ActionCall, Android.Net.Uri.Parse(String.Format("tel:{0}",
                                    connection.CallId)));

                            RestartActivity(intent);
                            return;
                        });
                    }
                    else if (connection.ConnectionType == Communication.APIReturn.TalderoConnectionType.VoIP)
                    {
                        HideLoadingOverlay(() =>
                        {   
                            var call = GetSinchServiceInterface().CallUser(connection.CallId, Singleton.driver.rideManager.userNickName);
                            // A null call means the voice service could not start it; the driver
                            // stays on this screen with an error.
                            if (call == null)
                            {
                                ShowAlert("Error", "Could not make the call. Please try again later.");
                                return;
                            }

                            string callId = call.CallId;

                            Intent intent = new Intent(this, typeof(Activities.VoiceCall.CallScreenActivity));
                            intent.PutExtra(SinchService.CALL_ID, callId);
                            RestartActivity(intent);
                        });
                    }
                    else
                    {
                        ShowAlert("Internal Error",
                            "Could not get a proper way to talk to Passenger. Do you have the latet version?",
                            () => { HideLoadingOverlay(); });
                    }
                });
            });
        }

        /// <summary>
        /// Always targets the ride's drop address and coordinates, even in a multi-stop ride. When
        /// the helper reports it could not open the preferred app, the directions menu is shown
        /// instead.
        /// </summary>
        private void StartPreferredNaviationApp()
        {
            var directionsHelper = new DirectionsHelper(this,
                new Utilities.Address(
	                Singleton.driver.rideManager.dropLocation,
	                Singleton.driver.rideManager.dropLat,
	                Singleton.driver.rideManager.dropLon));
            if (!directionsHelper.StartPreferredNaviationApp())
            {
                LoadDirections();
            }
        }

        private void LoadDirections()
        {
            var directionsHelper = new DirectionsHelper(this,
                new Utilities.Address(
	                Singleton.driver.rideManager.dropLocation,
                    Singleton.driver.rideManager.dropLat, 
                    Singleton.driver.rideManager.dropLon));
            var menu = directionsHelper.GetDirectionsMenu();
            menu.Show();
        }

        /// <summary>
        /// Paired locks the slide button under a "TRIP IS PAIRED" label and detaches EndTrip from
        /// the gesture listener. Unpaired restores the label SetupUI would pick and removes EndTrip
        /// before adding it back, so the listener holds it only once.
        /// </summary>
        private void Paired(bool paired)
        {
            if (paired)
            {
                endTripBtn.SetText("TRIP IS PAIRED");
                endTripBtn.Enabled = false;
                _gestureListener.RightEvent -= EndTrip;
            }
            else
            {
                if (hasStops() && getStop() != null)
                {
                    endTripBtn.SetText("END " + (Singleton.driver.rideManager.stop_index + 1));
                }
                else
                {
                    endTripBtn.SetText("END TRIP");
                }
                endTripBtn.Enabled = true;
                _gestureListener.RightEvent -= EndTrip;
                _gestureListener.RightEvent += EndTrip;
            }
        }

        /// <summary>
        /// Centers the map using the location's bearing when it is non-zero, then reports position,
        /// bearing and accuracy (0 when the fix has none), plus lastETAEstimate and lastRoute, to
        /// the server. Both outcomes are only logged.
        /// </summary>
        private void UpdateDriverLocation(Location newLocation)
        {

            if (newLocation.Bearing != 0)
            {
                CenterMap(newLocation.Latitude, newLocation.Longitude, newLocation.Bearing, 16);
            }
            else
            {
                CenterMap(newLocation, 16);
            }

            Singleton.driver.userManager.updateDriverLocation(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId,
                newLocation.Latitude, newLocation.Longitude, newLocation.HasBearing ? newLocation.Bearing : 0,
                newLocation.HasAccuracy ? newLocation.Accuracy : 0, lastETAEstimate, lastRoute, (reason) => { Taldero.Diagnostic.Debug(reason.ToString()); }, () => { Taldero.Diagnostic.Debug("Good"); });
        }

        /// <summary>
        /// Decides what a completed slide means. A single-destination ride ends the trip unless it
        /// is paired. A multi-stop ride asks getNextAction: "end" first reports the last stop as
        /// stopped and then ends the trip, while "start" or "stop" report that action and then
        /// update the local stop state.
        /// </summary>
        private void EndTrip()
        {
            if (!hasStops())
            {
                if (Singleton.driver.rideManager.paired)
                    return;

                ShowLoadingOverlay("Working...", "Letting Passenger know trip ended");
                // The location string is "longitude;latitude;hour:minute:second:year:month:day" in
                // invariant culture and local device time, with no zero padding, so 14:05:09
                // becomes "14:5:9". On success only the overlay is hidden; this method never
                // leaves the screen itself.
                Singleton.driver.rideManager.tripEnded(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId,
                	String.Format(CultureInfo.InvariantCulture, "{0};{1};{2}:{3}:{4}:{5}:{6}:{7}",
                        MyLocation.Longitude, MyLocation.Latitude,
                        DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day),
                    MyLocation.Latitude, MyLocation.Longitude, ShowTripEndReason, () =>
                {
                    HideLoadingOverlay();
                });
                return;
            }
            else
            {
                var stopAction = getNextAction(getStop());
                if (stopAction.Equals("end"))
                {
                    ShowLoadingOverlay("Working...", "Letting Passenger know trip ended");
                    // The first callback only hides the overlay. The second sends tripEnded, so
                    // the trip is ended only after the last stop was reported as stopped.
                    Singleton.driver.rideManager.incrementStopIndex(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId, "stop",
                        Singleton.driver.rideManager.stop_index.ToString(),
                        () =>
                        {
                            HideLoadingOverlay();
                        }, () =>
                        {
                            Singleton.driver.rideManager.tripEnded(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId,
				                String.Format(CultureInfo.InvariantCulture, "{0};{1};{2}:{3}:{4}:{5}:{6}:{7}",
						                MyLocation.Longitude, MyLocation.Latitude, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day),
						        MyLocation.Latitude, MyLocation.Longitude, ShowTripEndReason, () =>
                        {
                            HideLoadingOverlay();
                        });
                        });
                }
                else
                {
                    ShowLoadingOverlay("Working...", "Please wait");
                    // stopAction is sent as given, with the current stop_index as a string, so the
                    // server gets the index from before any local change.
                    Singleton.driver.rideManager.incrementStopIndex(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId, stopAction,
                        Singleton.driver.rideManager.stop_index.ToString(),
                        () =>
                        {
                            HideLoadingOverlay();
                        }, () =>
                        {
                            HideLoadingOverlay();

                            // The literal "now" only serves as a non-null marker: ended_at
                            // excludes the stop from createListOfStops, and started_at flips
                            // getNextAction from "start" to "stop". A "stop" also advances
                            // stop_index. With 3 stops starting at index 0 the slides run start,
                            // stop, start, stop, then start and end on the last one.
                            if (stopAction.Equals("stop"))
                            {
                                Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index].ended_at = "now";
                                Singleton.driver.rideManager.stop_index = Singleton.driver.rideManager.stop_index + 1;
                            } else if (stopAction.Equals("start"))
                            {
                                Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index].started_at = "now";
                            }
                            // Views and route are rebuilt from the updated index and timestamps,
                            // so the next address, button label and route follow at once.
                            setupViews();
                            UpdatePolyNew(0);
                        });
                }
            }
        }

        /// <summary>
        /// Reports the fare as paid in cash, sending rideFare formatted as "$ " plus its default
        /// text. On success the overlay is hidden and the screen returns to OnlineActivity;
        /// failures go to ShowMakePaymentReason.
        /// </summary>
        private void MakePayment(Communication.APIReturn.TalderoEndTripInfo tripInfo)
        {
            Singleton.driver.rideManager.ridePaidInCash(Model.TalderoDataStore.userId, Singleton.driver.rideManager.rideId,
                string.Format("$ {0}", tripInfo.rideFare),
                ShowMakePaymentReason, () => { HideLoadingOverlay(() => { RestartActivity(typeof(OnlineActivity)); }); });
        }

        /// <summary>
        /// Hides the overlay first, then maps the status to an alert. Any status with no case falls
        /// to default, which shows the status name in the message.
        /// </summary>
        private void ShowTripEndReason(Model.Ride.TripEndedRequestStatus reason)
        {
            HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    case Model.Ride.TripEndedRequestStatus.connectionErrorDNS:
                    case Model.Ride.TripEndedRequestStatus.connectionErrorTimeout:
                        ShowAlert("Couldn't End the trip",
                            "Could not reach our servers. Check your internet connection. (OTA114)");
                        break;
                    case Model.Ride.TripEndedRequestStatus.generalError:
                    case Model.Ride.TripEndedRequestStatus.notParsable:
                        ShowAlert("Communication Error",
                            "Could not talk to our servers. Please Try again. (OTA119)");
                        break;
                    default:
                        ShowAlert("Internal Error",
                            string.Format("End Trip returned an unexpected value ({0}). (OTA123)", reason));
                        break;
                }
            });
        }

        /// <summary>
        /// Same pattern as ShowTripEndReason for the cash payment request, with its own message
        /// codes.
        /// </summary>
        private void ShowMakePaymentReason(Model.Ride.RidePaidInCashStatus reason)
        {
            HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    case Model.Ride.RidePaidInCashStatus.connectionErrorDNS:
                    case Model.Ride.RidePaidInCashStatus.connectionErrorTimeout:
                        ShowAlert("Couldn't Make trip payment",
                            "Could not reach our servers. Check your internet connection. (OTA134)");
                        break;
                    case Model.Ride.RidePaidInCashStatus.generalError:
                    case Model.Ride.RidePaidInCashStatus.notParsable:
                        ShowAlert("Communication Error",
                            "Could not talk to our servers. Please Try again. (OTA139)");
                        break;
                    default:
                        ShowAlert("Internal Error",
                            string.Format("Make Trip Payment returned an unexpected value ({0}). (OTA143)", reason));
                        break;
                }
            });
        }

        /// <summary>
        /// Detaches every notification handler and the location handler that PrepareForAppear
        /// attaches, so a hidden screen neither reacts to ride events nor reports locations.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            PrepareToDisappear();
            TalderoLogger.Info("Flow", "Prepare to Disappear OnTrip ");

            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnTripEnded -= TalderoNotificationCenter_OnTripEnded;
            TalderoNotificationCenter.OnTripEndedExternally -= TalderoNotificationCenter_OnTripEndedExternally;
            TalderoNotificationCenter.OnTripPairedExternally -= TalderoNotificationCenter_OnTripPairedExternally;
            TalderoNotificationCenter.OnIncomingCall -= TalderoNotificationCenter_OnIncomingCall;

            LocationUpdated -= OnTripActivity_LocationUpdate;
        }
        
        /// <summary>
        /// Removes each handler before adding it, so however often this is called each stays
        /// subscribed once. It then checks whether rideManager already records this ride as
        /// cancelled, since a cancellation that arrived while the screen was hidden had no handler,
        /// and if so returns to OnlineActivity after an alert.
        /// </summary>
        void IActivityTalderoExtended.PrepareForAppear()
        {
            TalderoLogger.Info("Flow", "Prepare to Appear OnTrip ");
            PrepareToAppear();

            TalderoNotificationCenter.OnRideCanceled -= TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnTripEnded -= TalderoNotificationCenter_OnTripEnded;
            TalderoNotificationCenter.OnTripEndedExternally -= TalderoNotificationCenter_OnTripEndedExternally;
            TalderoNotificationCenter.OnTripPairedExternally -= TalderoNotificationCenter_OnTripPairedExternally;
            TalderoNotificationCenter.OnIncomingCall -= TalderoNotificationCenter_OnIncomingCall;

            LocationUpdated -= OnTripActivity_LocationUpdate;


            TalderoNotificationCenter.OnRideCanceled += TalderoNotificationCenter_OnRideCanceled;
            TalderoNotificationCenter.OnTripEnded += TalderoNotificationCenter_OnTripEnded;
            TalderoNotificationCenter.OnTripEndedExternally += TalderoNotificationCenter_OnTripEndedExternally;
            TalderoNotificationCenter.OnTripPairedExternally += TalderoNotificationCenter_OnTripPairedExternally;
            TalderoNotificationCenter.OnIncomingCall += TalderoNotificationCenter_OnIncomingCall;

            LocationUpdated += OnTripActivity_LocationUpdate;

            if (Singleton.driver.rideManager.isLastCancelledRide(Singleton.driver.rideManager.rideId))
            {
                var alertMsg = "Your Taldero Trip has being canceled by Passenger.";

                ShowAlert("Ride Canceled by Passenger",
                    alertMsg, () =>
                    {
                        RestartActivity(typeof(OnlineActivity));
                    });
            }
        }

        /// <summary>
        /// Runs only for locations the base class counts as changed. The location is reported
        /// first; then, with a stored route, the fix is measured against the decoded polyline, and
        /// without one a fresh route is requested.
        /// </summary>
        private void OnTripActivity_LocationUpdate(object sender, LocationUpdatedEventArgs e)
        {
            if (LocationHasChanged(e.Location))
            {
                UpdateDriverLocation(e.Location);

                if (lastRoute != "")
                {
                    // The route is kept encoded, so every accepted location decodes it again into
                    // coordinates for the edge check.
                    var points = com.here.flexpolyline.HerePolylineDecoder.decode(lastRoute);
                    var lst = new System.Collections.Generic.List<Utilities.CoordinateEntity>();
	                foreach (var p in points)
	                {
		                lst.Add(new Utilities.CoordinateEntity(p.lat, p.lng));
	                }

	                var distance = GooglePoints.distanceIsLocationOnEdge(lst, new Utilities.CoordinateEntity
	                {
		                Latitude = e.Location.Latitude,
		                Longitude = e.Location.Longitude
	                }, 2);

	                // A non-null result is subtracted from the original route distance, and the
	                // ETA is scaled in proportion. With an original 5000 m and 600 s, a result of
	                // 1000 gives 4000 m and 4000 * 600 / 5000 = 480 s. A null result requests a
	                // fresh route through UpdatePolyNew.
	                if (distance != null)
	                {
		                var now = DateTime.Now;
		                var span = now - lastLocationTime;

		                lastDistanceMeters = originalLastDistanceMeters - distance.Value;
		                lastETAEstimate = lastDistanceMeters * originalLastETAEstimate / originalLastDistanceMeters;

		                lastLocationTime = now;

		                estimatesViewHandler.UpdateValues(lastETAEstimate, lastDistanceMeters);
	                }
	                else
	                {
		                UpdatePolyNew(0);
	                }
                }
                else
                {
	                // With no route yet, the raw bearing goes through the shared bearing filter
	                // before it steers the camera; a fix without bearing passes 0, which keeps the
	                // camera unrotated.
	                if (e.Location.HasBearing)
	                {
		                UpdatePolyNew(Singleton.driver.bearingFilter.NewRawBearing(e.Location.Bearing));
	                }
	                else
	                {
		                UpdatePolyNew(0);
	                }
                }
            }
        }

        /// <summary>
        /// Ignores cancellations for other rides. For this ride it records the cancellation in
        /// rideManager, then alerts on the UI thread and returns to OnlineActivity when the alert
        /// is dismissed. A non-zero fee is added with two decimals, so 5 shows as "$5.00".
        /// </summary>
        private void TalderoNotificationCenter_OnRideCanceled(object obj)
        {
            var rideCanceled = obj as Communication.PubSub.TalderoRideCanceled;

            if (rideCanceled != null && rideCanceled.rideId == Singleton.driver.rideManager.rideId)
            {
                Singleton.driver.rideManager.gotRideCanceledByPassenger(rideCanceled.rideId);

                RunOnUiThread(() =>
                {
                    var alertMsg = "Your Taldero Trip has been canceled by Passenger.";
                    if (rideCanceled.cancellationFee != 0)
                    {
                        alertMsg = "Your Taldero Trip has been canceled by Passenger.\n\nA credit of $" +
                                       rideCanceled.cancellationFee.ToString("F2") + " will be added to your payout.";
                    }

                    ShowAlert("Ride Canceled by Passenger",
                        alertMsg, () =>
                        {
                            RestartActivity(typeof(OnlineActivity));
                        });
                });
            }
        }

        /// <summary>
        /// The meter-fare early return applies only when the info's rideId matches the current
        /// ride; info for any other ride carries on to the payment or restart step below.
        /// </summary>
        private void TalderoNotificationCenter_OnTripEnded(object obj)
        {
            var tripInfo = obj as Communication.APIReturn.TalderoEndTripInfo;

            if (tripInfo != null)
            {
                if (string.Equals(tripInfo.rideId, Singleton.driver.rideManager.rideId))
                {
                    if (Singleton.driver.rideManager.fareType == Taldero.Common.TalderoFareType.Meter)
                    {
                        return;
                    }
                }

                RunOnUiThread(() =>
                {
                    // If payment is needed, the cash payment flow runs. Otherwise, unless the
                    // receipt alert is already up, the externally-ended handler is detached before
                    // restarting, so a later externally-ended notification does not raise the
                    // receipt alert on this screen.
                    if (tripInfo.needPayment)
                    {
                        MakePayment(tripInfo);
                    }
                    else
                    {
                        if (!receiptAlertShownNow)
                        {
                            TalderoNotificationCenter.OnTripEndedExternally -=
                                TalderoNotificationCenter_OnTripEndedExternally;
                            RestartActivity(typeof(OnlineActivity));
                        }
                    }
                });

            }
        }

        /// <summary>
        /// Picks the receipt text. Without fare info the default message stays; with fare info, a
        /// non-doorman ride shows toDriver with two decimals (18.2 gives "Payment of $18.20
        /// received.") and a doorman ride asks the driver to collect the metered fare.
        /// </summary>
        private void TalderoNotificationCenter_OnTripEndedExternally(object obj)
        {
            var rideEnded = obj as Communication.PubSub.TalderoRideEnded;
            string msg = "Payment has being received.";

            if (rideEnded != null && rideEnded.fareInfo != null && !rideEnded.doorman)
            {
                msg = "Payment of $" + rideEnded.fareInfo.toDriver.ToString("F2") + " received.";
            }

            if (rideEnded != null && rideEnded.fareInfo != null && rideEnded.doorman)
            {
                msg = "Please collect the metered fare from passenger.";
            }

            RunOnUiThread(() =>
            {
                ShowAlert("Trip Completed", msg, () =>
                {
                    receiptAlertShownNow = false;
                    RestartActivity(typeof(OnlineActivity));
                });

                // The flag is set right after the alert is requested and cleared only by its
                // dismissal, which also performs the restart.
                receiptAlertShownNow = true;
            });
        }

        /// <summary>
        /// The payload is ignored; any paired notification locks the slide button through
        /// Paired(true) on the UI thread.
        /// </summary>
        private void TalderoNotificationCenter_OnTripPairedExternally(object obj)
        {
            RunOnUiThread(() =>
            {
                Paired(true);
            });
        }

        /// <summary>
        /// Opens the incoming call screen as a new task through RestartActivity.
        /// </summary>
        private void HasIncomingCall()
        {
            var newIntent = new Intent(this, typeof(Activities.VoiceCall.IncomingCallScreenActivity));
            newIntent.AddFlags(ActivityFlags.NewTask);

            RestartActivity(newIntent);
        }

        private void TalderoNotificationCenter_OnIncomingCall()
        {
            HasIncomingCall();
        }



        /// <summary>
        /// A ride counts as multi-stop only with at least two stops; a one-stop array is handled
        /// exactly like a plain drop-off ride.
        /// </summary>
        private bool hasStops()
        {
            return Singleton.driver.rideManager.stops.Length > 1;
        }

        /// <summary>
        /// Returns null both for rides without stops and once stop_index has moved past the last
        /// stop. With 3 stops, index 2 returns stops[2] and index 3 returns null.
        /// </summary>
        private Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop getStop()
        {
            if (hasStops())
            {
	            if (Singleton.driver.rideManager.stop_index >= Singleton.driver.rideManager.stops.Length)
	            {
		            return null;
	            }
                return Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index];
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns the stop after the current one, or null when there is none. With 3 stops, index
        /// 1 returns stops[2] and index 2 returns null.
        /// </summary>
        private Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop getNextStop()
        {
            int next_index = Singleton.driver.rideManager.stop_index + 1;
            if (hasStops())
            {
                if (next_index >= Singleton.driver.rideManager.stops.Length)
                {
                    return null;
                }
                else
                {
                    return Singleton.driver.rideManager.stops[next_index];
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the address cards, stop badges and button on the UI thread. There are three
        /// layouts: no stops (drop address only, END TRIP), a current stop with a next one (both
        /// addresses and both badges), and the last stop or past it (one address, one badge).
        /// </summary>
        private void setupViews()
        {
            RunOnUiThread(() =>
            {
            	var addressService = new Taldero.Common.AddressService();
                if (!hasStops())
                {
	                addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(Singleton.driver.rideManager.dropLocation,
		                Singleton.driver.rideManager.dropReferenceAddress, Singleton.driver.rideManager.dropReferenceType.ToString()));
                    addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);
                    nextAddress.Visibility = ViewStates.Gone;
                    nextStopArrow.Visibility = ViewStates.Visible;
                    stopIndex.Visibility = ViewStates.Gone;
                    nextStopIndex.Visibility = ViewStates.Gone;
                    endTripBtn.SetText("END TRIP");
                    return;
                }

                Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop stop = getStop();
                Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop nextStop = getNextStop();

                if (nextStop != null)
                {
                    addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(stop.location,
	                    stop.reference.address, stop.reference.referenceType.ToString()));
                    addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);
                    addressField2.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(nextStop.location,
                        nextStop.reference.address, nextStop.reference.referenceType.ToString()));
                    addressField2.Text = Taldero.Common.AddressService.CleanUpAddress(addressField2.Text, true);
                    nextAddress.Visibility = ViewStates.Visible;
                    nextStopArrow.Visibility = ViewStates.Gone;
                    stopIndex.Visibility = ViewStates.Visible;
                    nextStopIndex.Visibility = ViewStates.Visible;
                    setupButton(stop);
                    stopIndex.Text = (Singleton.driver.rideManager.stop_index + 1) + "";
                    stopIndex.SetBackgroundResource(Resource.Drawable.round_ball);
                    nextStopIndex.Text = (Singleton.driver.rideManager.stop_index + 2) + "";
                    // The next badge gets the _green drawable when that next stop is the final
                    // one. With 3 stops and index 1, the next badge reads 3 and 1 + 2 >= 3 selects
                    // _green.
                    if (Singleton.driver.rideManager.stop_index + 2 >= Singleton.driver.rideManager.stops.Length)
                    {
                        nextStopIndex.SetBackgroundResource(Resource.Drawable.round_ball_green);
                    } else
                    {
                        nextStopIndex.SetBackgroundResource(Resource.Drawable.round_ball);
                    }
                }
                else
                {
                    nextAddress.Visibility = ViewStates.Gone;
                    nextStopIndex.Visibility = ViewStates.Gone;
                    stopIndex.Text = (Singleton.driver.rideManager.stop_index + 1) + "";

                    // The current badge gets the _green drawable when the current stop is the
                    // final one, or when the index has already run past the end.
                    if (Singleton.driver.rideManager.stop_index + 1 >= Singleton.driver.rideManager.stops.Length)
                    {
                        stopIndex.SetBackgroundResource(Resource.Drawable.round_ball_green);
                    }
                    else
                    {
                        stopIndex.SetBackgroundResource(Resource.Drawable.round_ball);
                    }
                    if (stop != null)
                    {
                        addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(stop.location,
	                        stop.reference.address, stop.reference.referenceType.ToString()));
                        addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);
                        setupButton(stop);
                    }
                    else
                    {
                        // Once stop_index has run past the end, the last stop's address and button
                        // state are shown instead of leaving the card unchanged.
                        stop = Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stops.Length - 1];
                        addressField.Text = addressService.UseNyc(addressService.RepresentAddressForDriver(stop.location,
	                        stop.reference.address,
	                        stop.reference.referenceType.ToString()));
                        addressField.Text = Taldero.Common.AddressService.CleanUpAddress(addressField.Text, true);
                        setupButton(stop);

                    }
                }
            });
        }

        /// <summary>
        /// On the last stop, or when no stop is given, the answer comes from
        /// stops[stop_index].started_at: "start" until it is set, then "end". On any earlier stop
        /// it is "start" until started_at is set, then "stop".
        /// </summary>
        private string getNextAction(Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop stop)
        {
            if (Singleton.driver.rideManager.stop_index == Singleton.driver.rideManager.stops.Length - 1 || stop == null)
            {
                if (Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index].started_at == null)
                {
                    return "start";
                } else
                {
                    return "end";
                }
            } else
            {
                if (stop.started_at != null)
                {
                    return "stop";
                }
                else
                {
                    return "start";
                }
            }
        }

        /// <summary>
        /// Mirrors getNextAction on the button. On the last stop it reads END TRIP once started,
        /// otherwise START with the one-based number; on earlier stops it reads END or START with
        /// that number, so index 0 shows "START 1". The END and START branches each use their own
        /// fixed background color.
        /// </summary>
        private void setupButton(Communication.APIReturn.OldVersion.TalderoAcceptRideResponse.Stop stop)
        {
            RunOnUiThread(() =>
            {
                if (Singleton.driver.rideManager.stop_index == Singleton.driver.rideManager.stops.Length - 1)
                {
                    if (Singleton.driver.rideManager.stops[Singleton.driver.rideManager.stop_index].started_at != null)
                    {
                        endTripBtn.SetText("END TRIP");
                        endTripBtn.SetBackgroundColor(Color.ParseColor("#D51300"));
                    }
                    else 
                    {
                        endTripBtn.SetText("START " + (Singleton.driver.rideManager.stop_index + 1));
                        endTripBtn.SetBackgroundColor(Color.ParseColor("#197837"));
                    }
                }
                else
                {
                    if (stop.started_at != null)
                    {
                        endTripBtn.SetText("END " + (Singleton.driver.rideManager.stop_index + 1));
                        endTripBtn.SetBackgroundColor(Color.ParseColor("#D51300"));
                    }
                    else
                    {
                        endTripBtn.SetText("START " + (Singleton.driver.rideManager.stop_index + 1));
                        endTripBtn.SetBackgroundColor(Color.ParseColor("#197837"));
                    }
                }
            });
        }
    }
}
