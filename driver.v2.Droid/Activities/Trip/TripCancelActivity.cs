/*
 * Android screen where the driver picks a reason and cancels the current ride. Just before the
 * screen appears, a background thread asks the ride manager for the cancellation reasons for the
 * current user and ride. On success the list adapter is rebuilt from the returned array; on
 * failure an alert is shown. Tapping a row sends that reason's id to the ride manager's cancel
 * call, and on success the app restarts OnlineActivity. Both requests show a loading overlay first
 * and hide it before any list update, alert or navigation.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Media;
using Android.Locations;
using System.Threading;

using Model;
using Calligraphy;

using Newtonsoft.Json;
using Model.Ride;
using driver.v2.Droid;

using driver.v2.Droid.Activities.Trip;

using Utilities;
using driver.v2.Droid.Activities;
using Communication.APIReturn;

namespace driver.v2.Droid.Activities.Trip
{
    [Activity(Label = "TripCancelActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TripCancelActivity : BaseActivity, IActivityTalderoExtended
    {
        /// <summary>
        /// Starts as an empty array so the adapter built in OnCreate has something to show before
        /// the reasons arrive. It is replaced as a whole, never edited in place, and row positions
        /// index straight into it.
        /// </summary>
        public TalderoCancellationReasonItem [] reasons = new TalderoCancellationReasonItem [0];

        ListView listView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.trip_cancel);

            listView = FindViewById<ListView>(Resource.Id.cancelReasonList);
            // Shows an empty list until RequestCancelReason rebuilds the adapter with the loaded
            // reasons.
            listView.Adapter = new TripCancelListAdapter(this, reasons);

            listView.ItemClick += OnListItemClick;
        }

        void OnListItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            // e.Position can be used as an array index because the adapter is always rebuilt from
            // this same array whenever it changes.
            TalderoCancellationReasonItem reason = this.reasons [e.Position];

            this.CancelTheTrip(reason.id);
        }

        void RequestCancelReason()
        {
            this.ShowLoadingOverlay("Loading...", "Getting Cancellation reasons.");

            // The third argument is the failure handler and the last is the success handler, which
            // receives the reason array.
            Singleton.driver.rideManager.getCancellationReason(
                TalderoDataStore.userId,
                Singleton.driver.rideManager.rideId,
                this.ShowGetCancellationReason,
                (TalderoCancellationReasonItem [] r) =>
                {
                    // The array is swapped and the adapter rebuilt only inside the hide callback,
                    // after the overlay is gone.
                    this.HideLoadingOverlay(() =>
                    {
                        this.reasons = r;
                        listView.Adapter = new TripCancelListAdapter(this, reasons);
                    });
                });
        }

        void CancelTheTrip(string reasonId)
        {
            this.ShowLoadingOverlay("Canceling...", "Please wait.");

            Singleton.driver.rideManager.cancelTrip(
                TalderoDataStore.userId,
                Singleton.driver.rideManager.rideId,
                reasonId,
                this.ShowCancelReason,
                () =>
                {
                    this.HideLoadingOverlay(() =>
                    {
                        // pops back to online activity
                        this.RestartActivity(typeof(OnlineActivity));
                    });
                });
        }

        /// <summary>
        /// Network or server failures and bad-data or unauthorized results both retry when the
        /// alert is dismissed, by calling RequestCancelReason again, which shows the overlay again.
        /// Any other value shows an error with no retry, and the list stays as it was.
        /// </summary>
        void ShowGetCancellationReason(Model.Ride.GetCancellationReasonRequestStatus reason)
        {
            this.HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    default:

                        this.ShowAlert("Internal Error", $"Get Cancellation reason returned an unexpected value ({reason}). (TSA203)", null);
                        break;

                    case GetCancellationReasonRequestStatus.SERVER_ERROR:
                    case GetCancellationReasonRequestStatus.COULD_NOT_REACH_SERVER:

                        this.ShowAlert("Couldn't Get Cancellation Reason", "Could not reach our servers. Check your internet connection. (TSA194)", () =>
                        {
                            // lets retry
                            this.RequestCancelReason();
                        });
                        break;

                    case GetCancellationReasonRequestStatus.BAD_DATA_RECIEVED:
                    case GetCancellationReasonRequestStatus.UNAUTHORIZED:

                        this.ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (TSA199)", () =>
                        {
                            // lets retry
                            this.RequestCancelReason();
                        });
                        break;
                }
            });
        }

        /// <summary>
        /// Unlike loading the reasons, a failed cancel offers no retry. The driver stays on the
        /// list and can tap a reason again.
        /// </summary>
        void ShowCancelReason(Model.Ride.CancelTripRequestStatus reason)
        {
            this.HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    default:

                        this.ShowAlert("Internal Error", $"Cancel trip returned an unexpected value ({reason}). (TSVC397)", null);
                        break;

                    case CancelTripRequestStatus.SERVER_ERROR:
                    case CancelTripRequestStatus.COULD_NOT_REACH_SERVER:

                        this.ShowAlert("Couldn't Cancel Trip", "Could not reach our servers. Check your internet connection. (TSVC388)", null);
                        break;

                    case CancelTripRequestStatus.BAD_DATA_RECIEVED:
                    case CancelTripRequestStatus.UNAUTHORIZED:

                        this.ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (TSVC393)", null);
                        break;
                }
            });
        }

        /// <summary>
        /// Runs each time the screen is about to appear, so the reasons are fetched again on every
        /// appearance.
        /// </summary>
        void IActivityTalderoExtended.PrepareForAppear()
        {
            TalderoLogger.Info("Flow", "Prepare to Appear TripCancelActivity ");

            // The reason request is started on a new thread rather than on the caller's thread.
            var t = new Thread(() =>
            {
                this.RequestCancelReason();
            });

            t.Start();
        }

        /// <summary>
        /// Only logs the transition.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            TalderoLogger.Info("Flow", "Prepare to Disappear TripCancelActivity ");
        }
    }
}
