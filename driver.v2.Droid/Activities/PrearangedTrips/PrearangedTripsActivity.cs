/*
 * Each resume reloads both lists in sequence: the open rides first, then the driver's pickups.
 * Only after both calls succeed are the two arrays and their adapters replaced together, so row n
 * of each list keeps matching element n of its array. A tap confirms through a yes/no alert, runs
 * the server call behind a loading overlay and reloads through the same path on success. Any
 * failure hides the overlay and shows the returned reason, leaving the previous lists as they
 * were.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Communication.APIReturn;
using Model;

namespace driver.v2.Droid.Activities.PrearangedTrips
{
    /// <summary>
    /// Rides booked for later: the ones open to take (getRideLaterList; a tap assigns one with
    /// assignLaterRide) and the driver's own pickups (myPickups; a tap cancels one with
    /// cancelLaterRide).
    /// </summary>
    [Activity(Label = "PrearangedTripsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PrearangedTripsActivity : BaseActivity
    {
        ListView availableList, myPickupsList;
        /// <summary>
        /// Both arrays start empty rather than null, and a failed load leaves them unchanged.
        /// </summary>
        TalderoRideListItem[] available = new TalderoRideListItem[0];
        TalderoRideListItem[] myPickups = new TalderoRideListItem[0];

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.prearanged_trips);

            availableList = FindViewById<ListView>(Resource.Id.availableList);
            myPickupsList = FindViewById<ListView>(Resource.Id.myPickupsList);
            // e.Position indexes the array that was current when the adapter was built; Refresh
            // swaps array and adapter in one step, so a tap always reaches the ride it shows.
            availableList.ItemClick += (sender, e) => AssignTrip(available[e.Position]);
            myPickupsList.ItemClick += (sender, e) => CancelPickup(myPickups[e.Position]);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reloading here means the lists are fresh after OnCreate and after coming back from
            // any other screen.
            Refresh();
        }

        static string Describe(TalderoRideListItem ride)
        {
            // The g format is the current culture's short date and time, followed by pickup and
            // drop addresses joined by an arrow.
            return $"{ride.pickupDate:g} {ride.pickupAddress} -> {ride.dropAddress}";
        }

        void Refresh()
        {
            ShowLoadingOverlay("Loading...", "Getting trips booked for later");
            // The second request is made only once the first succeeds; the one overlay stays up
            // across both and is hidden by whichever callback ends the chain.
            Singleton.driver.rideManager.getRideLaterList(TalderoDataStore.userId,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get trips", $"Getting the trips returned {reason}.")),
                info => Singleton.driver.rideManager.getDriverRideLaterList(TalderoDataStore.userId,
                    reason => HideLoadingOverlay(() => ShowAlert("Couldn't get your pickups", $"Getting your pickups returned {reason}.")),
                    mine => HideLoadingOverlay(() =>
                    {
                        // A null rides array becomes empty so Select below cannot throw; the list
                        // then just shows no rows.
                        available = info.rides ?? new TalderoRideListItem[0];
                        // The pickups are read from TalderoDataStore after the second call, not
                        // from its callback argument.
                        myPickups = TalderoDataStore.myPickups;
                        availableList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, available.Select(Describe).ToArray());
                        myPickupsList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item, myPickups.Select(Describe).ToArray());
                    })));
        }

        void AssignTrip(TalderoRideListItem ride)
        {
            ShowYesNoAlert("Take this trip?", Describe(ride), () =>
            {
                ShowLoadingOverlay("Working...", "Assigning the trip to you");
                // On success the overlay is hidden first and Refresh then shows its own; on
                // failure the lists stay as they were.
                Singleton.driver.rideManager.assignLaterRide(TalderoDataStore.userId, ride.rideId,
                    reason => HideLoadingOverlay(() => ShowAlert("Couldn't take the trip", $"Assigning the trip returned {reason}.")),
                    () => HideLoadingOverlay(Refresh));
            });
        }

        void CancelPickup(TalderoRideListItem ride)
        {
            ShowYesNoAlert("Cancel this pickup?", Describe(ride), () =>
            {
                ShowLoadingOverlay("Working...", "Cancelling the pickup");
                // Same flow as assigning: success reloads both lists, failure only reports the
                // reason.
                Singleton.driver.rideManager.cancelLaterRide(TalderoDataStore.userId, ride.rideId,
                    reason => HideLoadingOverlay(() => ShowAlert("Couldn't cancel the pickup", $"Cancelling returned {reason}.")),
                    () => HideLoadingOverlay(Refresh));
            });
        }
    }
}
