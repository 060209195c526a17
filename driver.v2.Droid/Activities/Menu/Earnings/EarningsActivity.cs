/*
 * Shows what the driver earned from PeriodStart until now: a summary total, then one row per ride.
 * Subclasses supply only PeriodStart. The daily screen starts at today's midnight and the weekly
 * screen at the most recent Monday's midnight.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;

namespace driver.v2.Droid.Activities.Menu.Earnings
{
    /// <summary>
    /// Earnings over a period (getDriverEarnings): the total, then one row per trip. The daily and
    /// weekly screens differ only in the period.
    /// </summary>
    public abstract class EarningsActivity : BaseActivity
    {
        /// <summary>
        /// Evaluated on every read: once for the request and again when the reply fills the
        /// summary, each time from the current DateTime.Today.
        /// </summary>
        protected abstract DateTime PeriodStart { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.menu_list);

            ShowLoadingOverlay("Loading...", "Getting your earnings");
            // The period ends at the moment of the request, not at the end of the day.
            Singleton.driver.userManager.getDriverEarnings(PeriodStart, DateTime.Now,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get earnings", $"Getting the earnings returned {reason}.")),
                earnings => HideLoadingOverlay(() =>
                {
                    FindViewById<TextView>(Resource.Id.summaryText).Text = $"Since {PeriodStart:d}: ${earnings.Summary.ToDriver:0.00}";
                    // Each row gives the ride's end time in general format, its id and the
                    // driver's share with two decimals.
                    FindViewById<ListView>(Resource.Id.itemsList).Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item,
                        earnings.EarningPerRide.Select(r => $"{r.RideEndTime:g} ride {r.RideId}: ${r.Earnings.ToDriver:0.00}").ToArray());
                }));
        }
    }

    [Activity(Label = "DailyEarningsActivity")]
    public class DailyEarningsActivity : EarningsActivity
    {
        /// <summary>
        /// Midnight at the start of the current local day.
        /// </summary>
        protected override DateTime PeriodStart => DateTime.Today;
    }

    /// <summary>
    /// Counts back to Monday. Sunday (0) gives (0+6)%7 = 6 days, Monday (1) gives 0, and Wednesday
    /// (3) gives 2.
    /// </summary>
    [Activity(Label = "WeeklyEarningsActivity")]
    public class WeeklyEarningsActivity : EarningsActivity
    {
        /// <summary>
        /// The week starts on Monday.
        /// </summary>
        protected override DateTime PeriodStart => DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
    }
}
