/*
 * Lists the signed-in driver's trips from getRideList, and lets a tapped row load that trip
 * through getRideInfo. The ride array from the list reply serves as both the adapter's rows and
 * the lookup for taps. Each row's position therefore maps straight to a rideId in that array. Trip
 * details appear in an alert, not on a separate screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Model;

namespace driver.v2.Droid.Activities.Menu.TripHistory
{
    /// <summary>
    /// The driver's past trips (getRideList), one row each: booking date, pickup, drop-off and status; a row shows its trip.
    /// </summary>
    [Activity(Label = "TripHistoryActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TripHistoryActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.menu_list);

            ShowLoadingOverlay("Loading...", "Getting your trips");
            Singleton.driver.rideManager.getRideList(TalderoDataStore.userId,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get trips", $"Getting the trip history returned {reason}.")),
                info => HideLoadingOverlay(() =>
                {
                    // A null rides array is treated as no trips, so the count shows "0 trips".
                    var rides = info.rides ?? new Communication.APIReturn.TalderoRideListItem[0];
                    FindViewById<TextView>(Resource.Id.summaryText).Text = $"{rides.Length} trips";
                    var list = FindViewById<ListView>(Resource.Id.itemsList);
                    list.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item,
                        rides.Select(r => $"{r.bookingDate:g} {r.pickupAddress} -> {r.dropAddress} ({r.status})").ToArray());
                    // The click handler is attached only once the list reply has arrived, and it
                    // uses the captured rides array. Row order matches the adapter, so e.Position
                    // indexes the same ride.
                    list.ItemClick += (sender, e) => ShowRide(rides[e.Position].rideId);
                }));
        }

        /// <summary>
        /// One trip's details (getRideInfo): the passenger, the pickup and drop-off, the status and the fare.
        /// </summary>
        void ShowRide(string rideId)
        {
            // Each tap starts a new getRideInfo request, and the fare is shown with two decimals.
            ShowLoadingOverlay("Loading...", "Getting the trip");
            Singleton.driver.rideManager.getRideInfo(TalderoDataStore.userId, rideId,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get trip", $"Getting the trip returned {reason}.")),
                ride => HideLoadingOverlay(() => ShowAlert("Trip " + ride.rideId,
                    $"{ride.passengerFirstName}: {ride.pickupLocation} -> {ride.dropOffLocation} ({ride.rideStatus}), ${ride.fare:0.00}")));
        }
    }
}
