/*
 * Fetches the signed-in driver's reviews. The summary line shows the average, the review count,
 * the ride count and the cancellations, and the list shows one row per review topic with its
 * rating and number of ratings.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Model;

namespace driver.v2.Droid.Activities.Menu.Ratings
{
    /// <summary>
    /// The driver's reviews (getDriverReviews): average and counts, then one row per review topic.
    /// </summary>
    [Activity(Label = "RatingActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RatingActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.menu_list);

            ShowLoadingOverlay("Loading...", "Getting your ratings");
            Singleton.driver.userManager.getDriverReviews(TalderoDataStore.userId,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get ratings", $"Getting the ratings returned {reason}.")),
                info => HideLoadingOverlay(() =>
                {
                    // With no reviews the average is absent, so text stands in for it. Otherwise
                    // it is shown with one decimal, so 4.26 shows as "4.3".
                    string average = info.averageReview.HasValue ? info.averageReview.Value.ToString("0.0") : "no reviews yet";
                    FindViewById<TextView>(Resource.Id.summaryText).Text =
                        $"Rating: {average} ({info.numberOfReviews:0} reviews), {info.numberOfRides} rides, {info.canceledRides} cancelled";
                    // A null reviews array gives an empty list rather than failing in Select.
                    FindViewById<ListView>(Resource.Id.itemsList).Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item,
                        (info.reviews ?? new Communication.APIReturn.TalderoDriverReviewItemInfo[0])
                            .Select(r => $"{r.reviewTitle}: {r.rating:0.0} ({r.numberOfRatings:0})").ToArray());
                }));
        }
    }
}
