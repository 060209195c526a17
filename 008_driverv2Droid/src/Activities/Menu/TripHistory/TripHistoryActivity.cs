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
    /// The driver's past trips (getRideList), one row each: date, pickup, drop-off and status.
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
                    var rides = info.rides ?? new Communication.APIReturn.TalderoRideListItem[0];
                    FindViewById<TextView>(Resource.Id.summaryText).Text = $"{rides.Length} trips";
                    FindViewById<ListView>(Resource.Id.itemsList).Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item,
                        rides.Select(r => $"{r.pickupDate:g} {r.pickupAddress} -> {r.dropAddress} ({r.status})").ToArray());
                }));
        }
    }
}
