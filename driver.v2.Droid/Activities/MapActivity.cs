/*
 * Hosts a Google map that shows one route polyline and a set of named markers, and passes location
 * and camera-center changes to listeners through two static events. OnCreate subscribes to
 * TalderoLocationManager.LocationUpdated and requests the map. OnMapReady stores the map, wires
 * the camera and my-location handlers, republishes the last known location so the marker and
 * centering logic run against the ready map, and then calls the virtual MapIsReady hook. Route
 * drawing awaits a HereAPI route, then decodes and draws its flexible polyline on the UI thread,
 * and a failure callback schedules a fresh attempt. PrepareToAppear and PrepareToDisappear attach
 * and detach the network and on-job handlers.
 */
using System;

using Android.App;
using Android.OS;
using Android.Locations;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Collections.Generic;
using driver.v2.Droid.Utils;
using Android.Util;
using Android.Graphics;
using Taldero;
using Utilities;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using com.here.flexpolyline;
using Android.Content;
using Calligraphy.Xamarin;
using Communication.APIReturn.OldVersion;

namespace driver.v2.Droid.Activities
{
    [Activity(Label = "MapActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MapActivity : BaseActivity, IOnMapReadyCallback
    {
        private readonly string googleApiKey = "YOUR_GOOGLE_API_KEY";
        /// <summary>
        /// Passed to every HereAPI route request made by drawPoly and drawPolyStops.
        /// </summary>
        private readonly string hereApiKey = "YOUR_HERE_API_KEY";

        /// <summary>
        /// Zoom used by every CenterMap and CenterOnSelf overload that takes no explicit zoom, and
        /// by the my-location-change handler.
        /// </summary>
        private const float defaultZoomLevel = 17;

        /// <summary>
        /// True until the map has been centered once. The first location update centers the map and
        /// clears it, and so does any CenterMap call, even one made while the map is still null.
        /// </summary>
        bool firstMyLocation = true;
        /// <summary>
        /// When true, each location update turns off the map's built-in location layer and draws
        /// the "taxi_location" marker instead.
        /// </summary>
        public bool showSelf = false;
        GoogleMap _map = null;
        /// <summary>
        /// Set while GetMapAsync is pending. It stops setupMap from requesting a second map, and it
        /// lets FitBoundsToPolyline tell "not ready yet" apart from "never requested".
        /// </summary>
        bool loadingMap = false;
        /// <summary>
        /// Markers keyed by caller-chosen name, so AddMarker can move and re-icon an existing
        /// marker instead of stacking a duplicate. Keys starting with "report_" are removed as a
        /// group by removeReportMarkers.
        /// </summary>
        Dictionary<string, Marker> markers = new Dictionary<string, Marker>();
        /// <summary>
        /// At most one route line is kept. Each draw removes the previous one first, and Clear
        /// drops it.
        /// </summary>
        Polyline currentPolyline = null;

        /// <summary>
        /// Both static events start with an empty handler, so they can be raised without a null
        /// check even when nobody has subscribed.
        /// </summary>
        public static event EventHandler<LocationUpdatedEventArgs> CenterUpdated = (b, e) => { };
        public static event EventHandler<LocationUpdatedEventArgs> LocationUpdated = (b, e) => { };
        /// <summary>
        /// Set by CenterOnSelf so the camera moves caused by its own animation do not bring the
        /// center button back. CameraIdle resets it.
        /// </summary>
        bool centerPressed = false;
        /// <summary>
        /// Camera target recorded on each CameraIdle. It is null until the camera first settles.
        /// </summary>
        public Location CenterLocation { get; private set; }
        public Location MyLocation {
            get {
                // May be null until TalderoLocationManager has published a location.
                return TalderoLocationManager.LastPublishedLocation;
            }
        }

        /// <summary>
        /// Time window in milliseconds (120000) that isBetterLocation compares against
        /// Location.Time differences.
        /// </summary>
        private static int TWO_MINUTES = 1000 * 60 * 2;
        private Location _previousLocation;
        /// <summary>
        /// True between PrepareToAppear and PrepareToDisappear. The dashboard callback checks it
        /// before republishing the network event.
        /// </summary>
        bool appear = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Sets the default font before any views are inflated through the context that
            // AttachBaseContext wraps.
            CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder()
                            .SetDefaultFontPath("Avenir-Medium.ttf")
                            .SetFontAttrId(Resource.Attribute.fontPath)
                            .Build());
            // Subscribes to the static location event. OnDestroy must remove this handler, or the
            // static event keeps this activity reachable and keeps calling into it.
            TalderoLocationManager.LocationUpdated += TalderoLocationManager_LocationUpdated;
            // A MapFragment with id map has to be found here, because the cast result is used
            // straight away to request the map.
            setupMap();
        }

        protected override void AttachBaseContext(Context @base)
        {
            // Wraps the base context so that Calligraphy applies the configured font to inflated
            // views.
            base.AttachBaseContext(CalligraphyContextWrapper.Wrap(@base));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TalderoLocationManager.LocationUpdated -= TalderoLocationManager_LocationUpdated;
        }

        public void TalderoLocationManager_LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            // Only the first update centers the map automatically, so later fixes leave the camera
            // where the user put it.
            if (firstMyLocation)
            {
                CenterMap(e.Location);
                firstMyLocation = false;
            }
            if (showSelf && _map != null)
            {
                // The map's own location dot is turned off so that only the taxi marker shows the
                // driver. The marker is placed at MyLocation, the last published location, rather
                // than e.Location.
                _map.MyLocationEnabled = false;
                AddTaxiMarker("taxi_location", new LatLng(MyLocation.Latitude, MyLocation.Longitude));
            }
            // Forwards every update to the static LocationUpdated event, whether or not the map
            // exists yet.
            LocationUpdated(this, e);
        }

        private void setupMap()
        {
            // Only one GetMapAsync request can be in flight, and none once the map is stored.
            // OnMapReady clears loadingMap.
            if (_map == null && !loadingMap)
            {
                loadingMap = true;
                var mapFrag = (MapFragment)FragmentManager.FindFragmentById(Resource.Id.map);
                mapFrag.GetMapAsync(this);
            }
        }

        public void Clear()
        {
            // Removes the route line and every marker, then empties the name table so later Add*
            // calls create new markers instead of touching removed ones.
            if (currentPolyline != null)
            {
                currentPolyline.Remove();
                currentPolyline = null;
            }
            _map.Clear();
            markers.Clear();
        }
        public void removeReportMarkers()
        {
            // Keys are collected first and deleted in a second loop, because removing entries from
            // a Dictionary while enumerating its Keys throws.
            List<string> removedMarkers = new List<string>();
            foreach (var marker in markers.Keys)
            {
                // Matches the "report_" prefix that AddReportMarker adds to every report marker
                // name.
                if (marker.StartsWith("report_"))
                {
                    Log.Debug("REMOVE MARKER", marker);
                    removedMarkers.Add(marker);
                    var removemarker = markers[marker];
                    removemarker.Remove();

                }
            }
            foreach (var marker in removedMarkers)
            {
                Log.Debug("REMOVE MARKER", "remove marker from list:" + marker);
                markers.Remove(marker);

            }
        }
        public void CenterMap(Location at, float withZoom)
        {
            if (at == null)
                return;
            // A location without a bearing passes 0, and the four-argument overload takes 0 to
            // mean "do not set a bearing".
            if (at.HasBearing)
                CenterMap(at.Latitude, at.Longitude, at.Bearing, withZoom);
            else
                CenterMap(at.Latitude, at.Longitude, 0, withZoom);
        }

        public void CenterMap(double latitude, double longitude, float bearing)
        {
            CenterMap(latitude, longitude, bearing, defaultZoomLevel);
        }

        public void CenterMap(double latitude, double longitude, float bearing, float withZoom)
        {
            if (_map != null)
            {
                var builder = CameraPosition.InvokeBuilder();
                var ll = new LatLng(latitude, longitude);
                builder.Target(ll);
                builder.Zoom(withZoom);
                // A bearing of exactly 0 is never sent to the builder, so the camera keeps the
                // builder's default orientation.
                if (bearing != 0)
                    builder.Bearing(bearing);
                // Animates rather than jumps. The resulting CameraMove and CameraIdle events run
                // the center-button and CenterUpdated logic.
                _map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(builder.Build()));
            }
            // Cleared even when the map is null, so an explicit centering request suppresses the
            // automatic first-fix centering.
            firstMyLocation = false;
        }

        public void CenterMap(LatLng at, float withZoom)
        {
            if (_map != null)
            {
                _map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(at, withZoom));
            }
            firstMyLocation = false;
        }

        public void CenterMap(Location at)
        {
            CenterMap(at, defaultZoomLevel);
        }

        public void CenterMap(LatLng at)
        {
            CenterMap(at, defaultZoomLevel);
        }
        public void CenterOnSelf()
        {
            // Sets centerPressed before the animation's CameraMove events arrive, so the button
            // stays hidden until the next CameraIdle.
            CenterOnSelf(defaultZoomLevel);
            centerPressed = true;
            hideCenterButton();
        }
        public void CenterOnSelf(float withZoom)
        {
            // Does nothing visible if no location has been published, because CenterMap(Location,
            // float) returns on null.
            CenterMap(TalderoLocationManager.LastPublishedLocation, withZoom);
            centerPressed = true;
            hideCenterButton();
        }
        public void ToggleTraffic()
        {
            if (_map == null)
                return;
            _map.TrafficEnabled = !_map.TrafficEnabled;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            _map.SetPadding(left, top, right, bottom);
        }
        /// <summary>
        /// The map is stored and loadingMap cleared only here. Until then CenterMap and
        /// CenterMap-based calls do nothing, and AddMarker drops new markers.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            if (googleMap == null)
                Diagnostic.Debug("OnMapReady got null map for " + this);
            else
                Diagnostic.Debug(this + ": Has a good map");

            // style map
            var mapStyleSetResult = googleMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(this, Resource.Raw.map_style));
            if (mapStyleSetResult == false) Diagnostic.Debug(this + ": Failed loading map style");

            loadingMap = false;
            _map = googleMap;
            _map.MyLocationEnabled = true;
            _map.UiSettings.MyLocationButtonEnabled = false;

            // Runs when the camera settles. It copies the target into CenterLocation, raises
            // CenterUpdated for listeners and re-arms the center button for the next user drag.
            _map.CameraIdle += (sender, e) =>
            {
                Location center = new Location("");
                center.Latitude = _map.CameraPosition.Target.Latitude;
                center.Longitude = _map.CameraPosition.Target.Longitude;
                CenterLocation = center;
                CenterUpdated(this, new LocationUpdatedEventArgs(center));
                centerPressed = false;
            };

            // A user drag shows the center button. Moves started by CenterOnSelf are ignored while
            // centerPressed is true.
            _map.CameraMove += (sender, e) =>
            {
                if (!centerPressed)
                    showCenterButton();
            };

            // Recenters at the default zoom on every location change the map reports, keeping any
            // bearing the fix carries.
            _map.MyLocationChange += (sender, e) =>
            {
                CenterMap(e.Location, defaultZoomLevel);
            };

            // Republishing the last location after the map is stored makes the LocationUpdated
            // handler run again with a live map, so the taxi marker and first centering take
            // effect.
            if (MyLocation != null)
            {
                TalderoLocationManager.PublishLocationUpdate(null, MyLocation);
            }
            // Called last, after the map field and all handlers are set, so overrides can use the
            // map directly.
            MapIsReady();
        }
        public virtual void showCenterButton() { }
        public virtual void hideCenterButton() { }
        public virtual void MapIsReady()
        {
        }

        private bool isSameProvider(String provider1, String provider2)
        {
            // Null-tolerant equality: two null providers count as the same, and a null against a
            // non-null provider does not.
            if (provider1 == null)
            {
                return provider2 == null;
            }
            return provider1.Equals(provider2);
        }
        protected bool isBetterLocation(Location location, Location currentBestLocation)
        {
            // Returns true on the first call from LocationHasChanged, when no previous location is
            // stored.
            if (currentBestLocation == null)
            {
                // A new location is always better than no location
                return true;
            }

            // Check whether the new location fix is newer or older
            var timeDelta = location.Time - currentBestLocation.Time;
            // Location.Time is in milliseconds. For example, a fix 200000 ms after the current one
            // returns true, one 130000 ms before it returns false, and anything within 120000 ms
            // either way is decided by accuracy and provider.
            var isSignificantlyNewer = timeDelta > TWO_MINUTES;
            var isSignificantlyOlder = timeDelta < -TWO_MINUTES;
            var isNewer = timeDelta > 0;
            // If it's been more than two minutes since the current location, use the new location
            // because the user has likely moved
            if (isSignificantlyNewer)
            {
                return true;
                // If the new location is more than two minutes older, it must be worse
            }
            else if (isSignificantlyOlder)
            {
                return false;
            }

            // Check whether the new location fix is more or less accurate
            var accuracyDelta = (int)(location.Accuracy - currentBestLocation.Accuracy);
            var isMoreAccurate = accuracyDelta > 0;
            var isLessAccurate = accuracyDelta < 0;
            var isSignificantlyLessAccurate = accuracyDelta > 200;

            // Check if the old and new location are from the same provider
            var isFromSameProvider = isSameProvider(location.Provider, currentBestLocation.Provider);
            if (isLessAccurate)
            {
                return true;
            }
            else if (isNewer && !isMoreAccurate)
            {
                return true;
            }
            else if (isNewer && !isSignificantlyLessAccurate && isFromSameProvider)
            {
                return true;
            }
            return false;
        }

        public bool LocationHasChanged(Location newLocation)
        {
            // The stored baseline only advances when the new fix wins, so a run of rejected fixes
            // is always compared against the last accepted one.
            if (isBetterLocation(newLocation, _previousLocation))
            {

                _previousLocation = newLocation;
                return true;
            }
            return false;
        }
        public async Task drawPolyFromTo(double originLat, double originLng, int heading, double destinationLat, double destinationLng, Action<GoogleRoute> done)
        {
            // The done callback runs inside drawPoly's UI-thread block, so callers get the route
            // on the UI thread. Because the drawing is posted rather than awaited, the "returning"
            // log can appear before the callback log.
            await drawPoly(originLat, originLng, heading, destinationLat, destinationLng, (route) =>
            {
                TalderoLogger.Info("Route", "MapActivity: drawPolyFromTo.drawPoly callback!");
                done(route);
            }).ConfigureAwait(false);
            TalderoLogger.Info("Route", "MapActivity: drawPolyFromTo.drawPoly returning!");
        }

        public async Task drawPolyFromToWithStops(double originLat, double originLng, int heading,
                double destinationLat, double destinationLng, List<TalderoAcceptRideResponse.Stop> stops, Action<GoogleRoute> done)
        {
            // Stops keep their list order as (lat, lon) pairs, which is the waypoint order handed
            // to the route request.
            List<Tuple<double, double>> stopsList = new List<Tuple<double, double>>();
            foreach (var stop in stops)
            {
                stopsList.Add(new Tuple<double, double>(stop.lat, stop.lon));
            }
            await drawPolyStops(originLat, originLng, heading, destinationLat, destinationLng, stopsList, (route) =>
            {
                TalderoLogger.Info("Route", "MapActivity: drawPolyFromTo.drawPoly callback!");
                done(route);
            }).ConfigureAwait(false);
            TalderoLogger.Info("Route", "MapActivity: drawPolyFromTo.drawPoly returning!");

        }

        /// <summary>
        /// Awaits a HERE route off the UI thread. If it comes back null, it logs and returns
        /// without calling callback; otherwise it swaps the route line on the UI thread and then
        /// calls callback with the route.
        /// </summary>
        public async Task drawPoly(double originLat, double originLng, int heading, double destinationLat, double destinationLng, Action<GoogleRoute> callback)
        {
            var route = await HereAPI.GetRoute(originLat, originLng, heading, destinationLat, destinationLng, hereApiKey,
                (reason) =>
                {
                    TalderoLogger.Error("Route", "MapActivity: drawPoly: Could not get google route. Reason: " + reason.ToString());

                    Taldero.Diagnostic.Debug("drawPoly: Could not get google route. Reason: " + reason.ToString());



                    //retry on a timeout
                    //retry after 1 second on other failures
                    Task.Delay(reason == Utilities.FailureReason.Timeout ? 1 : 1000)
                        .ContinueWith((r1) =>
                        {
                            drawPoly(originLat, originLng, heading, destinationLat, destinationLng, callback).ContinueWith((r2) =>
                            {

                            }).ConfigureAwait(false);
                        }).ConfigureAwait(false);
                }).ConfigureAwait(false);

            if (route == null)
            {
                TalderoLogger.Info("Route", "MapActivity: drawPoly route is null!");
                return;
            }
            TalderoLogger.Info("Route", "MapActivity: drawPoly will continue in UI Thread.");
            RunOnUiThread(() =>
            {
                try
                {

                    // Removing the old line first keeps only the newest route on the map.
                    if (currentPolyline != null)
                    {
                        currentPolyline.Remove();
                        currentPolyline = null;
                    }

                    // A single-leg route carries one flexible-polyline string, and it is decoded
                    // into latitude/longitude points.
                    var flexline = route.polyline;
                    List<HerePolylineDecoder.LatLngZ> points =
                            HerePolylineDecoder.decode(flexline);

                    // The line is 7 dp wide, converted to pixels so its thickness looks the same
                    // on every screen density.
                    var width = ScreenUtilities.DpToPx(this, 7);
                    Color color = Color.ParseColor("#2976FA");

                    var polylineOptions = new PolylineOptions()
                        .InvokeColor((int)color)
                        .InvokeWidth(width);
                    foreach (var pt in points)
                    {
                        polylineOptions.Add(new LatLng(pt.lat, pt.lng));
                    }
                    currentPolyline = _map.AddPolyline(polylineOptions);

                    // Called only after the line is added. An exception in this block is logged,
                    // and callback is skipped.
                    callback(route);
                    TalderoLogger.Info("Route", "MapActivity: drawPoly UI Thread is done.");
                }
                catch (Exception ex)
                {
                    TalderoLogger.Error("Route", "MapActivity: drawPoly got an error " + ex);
                }
            });
        }

        /// <summary>
        /// Same flow as drawPoly, including the failure retry, but for a route through intermediate
        /// stops, which comes back as several polyline segments.
        /// </summary>
        public async Task drawPolyStops(double originLat, double originLng, int heading, double destinationLat, double destinationLng, List<Tuple<double, double>> stops, Action<GoogleRoute> callback)
        {
            var route = await HereAPI.GetRouteMultiplePoints(originLat, originLng, heading, destinationLat, destinationLng, stops, hereApiKey,
                (reason) =>
                {
                    TalderoLogger.Error("Route", "MapActivity: drawPoly: Could not get google route. Reason: " + reason.ToString());

                    Taldero.Diagnostic.Debug("drawPoly: Could not get google route. Reason: " + reason.ToString());



                    //retry on a timeout
                    //retry after 1 second on other failures
                    Task.Delay(reason == Utilities.FailureReason.Timeout ? 1 : 1000)
                        .ContinueWith((r1) =>
                        {
                            drawPolyStops(originLat, originLng, heading, destinationLat, destinationLng, stops, callback).ContinueWith((r2) =>
                            {

                            }).ConfigureAwait(false);
                        }).ConfigureAwait(false);
                }).ConfigureAwait(false);

            if (route == null)
            {
                TalderoLogger.Info("Route", "MapActivity: drawPoly route is null!");
                return;
            }
            TalderoLogger.Info("Route", "MapActivity: drawPoly will continue in UI Thread.");
            RunOnUiThread(() =>
            {
                try
                {

                    if (currentPolyline != null)
                    {
                        currentPolyline.Remove();
                        currentPolyline = null;
                    }

                    List<HerePolylineDecoder.LatLngZ> points = new List<HerePolylineDecoder.LatLngZ>();

                    // The segments are decoded in order and joined into one point list, so the
                    // whole multi-leg route is drawn as a single polyline.
                    foreach (var flexline in route.polylines)
                    {
                        points.AddRange(HerePolylineDecoder.decode(flexline));
                    }


                    var width = ScreenUtilities.DpToPx(this, 7);
                    Color color = Color.ParseColor("#2976FA");

                    var polylineOptions = new PolylineOptions()
                        .InvokeColor((int)color)
                        .InvokeWidth(width);
                    foreach (var pt in points)
                    {
                        polylineOptions.Add(new LatLng(pt.lat, pt.lng));
                    }
                    currentPolyline = _map.AddPolyline(polylineOptions);

                    callback(route);
                    TalderoLogger.Info("Route", "MapActivity: drawPoly UI Thread is done.");
                }
                catch (Exception ex)
                {
                    TalderoLogger.Error("Route", "MapActivity: drawPoly got an error " + ex);
                }
            });
        }

        public void MapFit(List<LatLng> points, GoogleRoute route)
        {
            // At least one source is required. Either argument may be null as long as the other is
            // not.
            if (points == null && route == null)
            {
                throw new ArgumentNullException();
            }
            List<LatLng> allPoints = new List<LatLng>();
            if (points != null)
            {
                allPoints = allPoints.Concat(points).ToList();
            }
            if (route != null)
            {
                List<HerePolylineDecoder.LatLngZ> hereRoute = new List<HerePolylineDecoder.LatLngZ>();

                // Uses the multi-segment polylines list, so only routes carrying segments add
                // points. Each segment is decoded and appended after the explicit points.
                foreach (var flexline in route.polylines)
                {
                    hereRoute.AddRange(HerePolylineDecoder.decode(flexline));
                }
                List<Android.Gms.Maps.Model.LatLng> allRoutePoints = new List<Android.Gms.Maps.Model.LatLng>();
                foreach (var pt in hereRoute)
                {
                    allRoutePoints.Add(new Android.Gms.Maps.Model.LatLng(pt.lat, pt.lng));
                }

                allPoints = allPoints.Concat(allRoutePoints).ToList();
            }

            // An empty combined list reaches LatLngBounds.Builder.Build with no points, which the
            // Maps library rejects with an exception.
            FitBoundsToPolyline(allPoints);

        }
        private void FitBoundsToPolyline(List<LatLng> lines)
        {
            var builder = new LatLngBounds.Builder();
            foreach (var point in lines)
            {
                builder.Include(point);
            }
            var bounds = builder.Build();
            // Padding of 75 pixels keeps the fitted points away from the map edges.
            var padding = 75;
            var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, padding);
            // While the map is still loading, the fit is only logged with a stack trace and is not
            // queued, so nothing is animated later. If no map was ever requested, it throws.
            if (_map == null)
            {
                if (!loadingMap)
                {
                    throw new Exception("Map is null and it is not loading ");
                }
                Taldero.Diagnostic.Debug("FitBoundsToPolyline: Map is not ready yet, stack trace is " + new StackTrace().ToString());
            }
            else
            {
                _map.AnimateCamera(cameraUpdate);
            }
        }
        void AddMarker(string named, Bitmap image, LatLng at)
        {
            // An existing name is updated in place, with a new icon and position, so callers can
            // call the Add* methods repeatedly to move a marker.
            if (markers.ContainsKey(named))
            {
                Marker marker = markers[named];
                marker.SetIcon(BitmapDescriptorFactory.FromBitmap(image));
                marker.Position = (at);
                if (named.Equals("taxi_location"))
                {
                    // The z-index of 9999 keeps the taxi marker drawn above markers with lower
                    // z-index.
                    marker.ZIndex = 9999f;
                }
            }
            else
            {
                MarkerOptions markerBuilder = new MarkerOptions();

                markerBuilder.SetPosition(at);
                markerBuilder.SetIcon(BitmapDescriptorFactory.FromBitmap(image));
                // With no map, nothing is added or recorded, so a later call with the same name
                // goes down this creation path again.
                if (_map != null)
                {
                    var marker = _map.AddMarker(markerBuilder);
                    if (named.Equals("taxi_location"))
                    {
                        marker.ZIndex = 9999f;
                    }
                    markers.Add(named, marker);
                }

            }
        }
        public void AddTaxiMarker(string named, LatLng at)
        {
            // The scaled bitmap is disposed after AddMarker has turned it into a BitmapDescriptor.
            // Every marker helper follows this using pattern.
            using (var bmp = GetBitmap("taxi_arrow", ScreenUtilities.DpToPx(this, 36), ScreenUtilities.DpToPx(this, 36)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPickupStatus0(string named, LatLng at)
        {
            // Markers named "LGAP5", "LGAP7", "JFK" or "JFKSHO" are skipped by all three status
            // helpers.
            if (named.Equals("LGAP5") || named.Equals("LGAP7") || named.Equals("JFK") || named.Equals("JFKSHO"))
                return;
            Log.Debug("MAP_PINS", "Added 0 status for: " + named);
            using (var bmp = GetBitmap("icon_status_0", ScreenUtilities.DpToPx(this, 36), ScreenUtilities.DpToPx(this, 36)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPickupStatus50(string named, LatLng at)
        {
            if (named.Equals("LGAP5") || named.Equals("LGAP7") || named.Equals("JFK") || named.Equals("JFKSHO"))
                return;
            Log.Debug("MAP_PINS", "Added 50 status for: " + named);
            using (var bmp = GetBitmap("icon_status_50", ScreenUtilities.DpToPx(this, 36), ScreenUtilities.DpToPx(this, 36)))
            {
                AddMarker(named, bmp, at);
            }
        }

        public void AddPickupStatus100(string named, LatLng at)
        {
            if (named.Equals("LGAP5") || named.Equals("LGAP7") || named.Equals("JFK") || named.Equals("JFKSHO"))
                return;
            Log.Debug("MAP_PINS", "Added 100 status for: " + named);
            // This status icon is scaled to 40x43 dp, unlike the 36x36 dp used by the other two
            // status icons.
            using (var bmp = GetBitmap("icon_status_100", ScreenUtilities.DpToPx(this, 40), ScreenUtilities.DpToPx(this, 43)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerMarker(string named, LatLng at)
        {
            using (var bmp = GetBitmap("passenger_icon", ScreenUtilities.DpToPx(this, 29), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerMarkerNew(string named, LatLng at)
        {
            using (var bmp = GetBitmap("accept_trip_passanger", ScreenUtilities.DpToPx(this, 33), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerStop(string named, int index, LatLng at)
        {
            // The index is zero-based. For example, index 0 loads the drawable "stop_1" and index
            // 2 loads "stop_3".
            var assetName = "stop_" + (index + 1).ToString();
            using (var bmp = GetBitmap(assetName, ScreenUtilities.DpToPx(this, 25), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerEnd(string named, int index, LatLng at)
        {
            // Uses the same zero-based mapping as AddPassengerStop, so index 1 loads "end_2".
            var assetName = "end_" + (index + 1).ToString();
            using (var bmp = GetBitmap(assetName, ScreenUtilities.DpToPx(this, 25), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerEndNoStops(string named, LatLng at)
        {
            using (var bmp = GetBitmap("end_pin", ScreenUtilities.DpToPx(this, 25), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddPassengerStartTrip(string named, LatLng at)
        {
            using (var bmp = GetBitmap("passanger_icon2", ScreenUtilities.DpToPx(this, 33), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }
        public void AddReportMarker(string named, LatLng at)
        {
            using (var bmp = GetBitmap("hail_icon_blue", ScreenUtilities.DpToPx(this, 23), ScreenUtilities.DpToPx(this, 36)))
            {
                Log.Debug("ADD MARKER", "add marker from list:report_" + named);
                // The "report_" prefix is what removeReportMarkers matches. For example, named
                // "42" is stored under "report_42".
                AddMarker("report_" + named, bmp, at);
            }
        }
        public void AddLollipopMarker(string named, LatLng at, string eta)
        {
            // The pin is scaled to fixed pixel sizes, not dp like the other markers, and the ETA
            // text is then painted onto it.
            using (var pin = GetBitmap("pin", 70, 100))
            {
                using (var bmp = DrawTextOnPin(pin, eta))
                {
                    AddMarker(named, bmp, at);
                }
            }
        }
        public void AddEmptyLollipopMarker(string named, LatLng at)
        {
            using (var bmp = GetBitmap("pinwithdot", ScreenUtilities.DpToPx(this, 27.56f), ScreenUtilities.DpToPx(this, 44)))
            {
                AddMarker(named, bmp, at);
            }
        }


        private Bitmap GetBitmap(string assetName, int width, int height)
        {
            // The drawable is looked up by name at run time, and the decoded source bitmap is
            // disposed once the scaled copy exists.
            using (var bm = BitmapFactory.DecodeResource(Resources,
                Resources.GetIdentifier(assetName, "drawable",
                PackageName)))
            {
                // Scaling uses no filtering because the last argument is false, and it produces
                // exactly width by height pixels.
                return Bitmap.CreateScaledBitmap(bm, width, height, false);
            }
        }

        Bitmap DrawTextOnPin(Bitmap bitmap, string text)
        {
            // Next we convert Pixels to Dp, so we fit any screen resolution
            var density = Resources.DisplayMetrics.Density;

            // Draws directly onto the passed bitmap and returns that same object, so the caller's
            // pin is changed.
            var canvas = new Canvas(bitmap);
            // new antialised Paint
            var paint = new Paint(PaintFlags.AntiAlias);
            // text color
            paint.Color = Color.White;
            // text size in pixels
            paint.TextSize = (int)(16 * density);
            // draw text to the Canvas center
            var bounds = new Rect();
            paint.GetTextBounds(text.ToCharArray(), 0, text.Length, bounds);
            // The text is centered horizontally from its measured bounds. Vertically it is
            // centered and then moved 25 pixels up.
            var x = (bitmap.Width - bounds.Width()) / 2;
            var y = (bitmap.Height + bounds.Height()) / 2 - 25;
            canvas.DrawText(text, x, y, paint);

            return bitmap;
        }

        void TalderoNotificationCenter_OnNetworkConnected()
        {
            // Does nothing when no user is logged in.
            if (!Model.TalderoDataStore.isLogged)
            {
                return;
            }
            Singleton.driver.userManager.getDriverDashboard(Model.TalderoDataStore.userId, (reason) =>
            {
                // Republishes the network event only when the dashboard call succeeds while the
                // activity is between PrepareToAppear and PrepareToDisappear.
                if (reason == Model.User.GetDashboardStatus.Success && appear)
                {
                    Utilities.TalderoNotificationCenter.PublishOnNetworkConnected();
                }
            }, () =>
            {
            },
                true);
        }
        void tryToMoveToOnJob()
        {
            RunOnUiThread(() =>
           {
               // Runs on the UI thread. An OnlineActivity instance stays where it is; any other
               // map activity is restarted as OnlineActivity.
               if (this is OnlineActivity)
               {
                   return;
               }
               RestartActivity(typeof(OnlineActivity));
           });
        }
        protected void PrepareToAppear()
        {
            appear = true;
            // Removing before adding keeps exactly one subscription of each handler when
            // PrepareToAppear is called more than once. Removing a handler that was never added
            // does nothing.
            Utilities.TalderoNotificationCenter.OnNetworkConnected -= TalderoNotificationCenter_OnNetworkConnected;
            Utilities.TalderoNotificationCenter.OnDriverOnJob -= tryToMoveToOnJob;

            Utilities.TalderoNotificationCenter.OnNetworkConnected += TalderoNotificationCenter_OnNetworkConnected;
            Utilities.TalderoNotificationCenter.OnDriverOnJob += tryToMoveToOnJob;
        }

        protected void PrepareToDisappear()
        {
            // Clearing appear also blocks a dashboard callback that is still in flight from
            // republishing after the handlers are detached.
            appear = false;
            TalderoNotificationCenter.OnNetworkConnected -= TalderoNotificationCenter_OnNetworkConnected;
            TalderoNotificationCenter.OnDriverOnJob -= tryToMoveToOnJob;
        }
    }
}
