/*
 * Shows the driver's balance and payout history, and lets the driver request a payout of the whole
 * balance. The initial load and the payout request both deliver a TalderoDriverPayoutHistory to
 * Show. Show redraws the summary and replaces the list adapter, so each reply wipes out what was
 * shown before.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Communication.APIReturn;

namespace driver.v2.Droid.Activities.Menu.Balance
{
    /// <summary>
    /// The current balance and past payouts (getDriverPayoutHistory); the driver can ask for the
    /// whole balance to be paid out (requestFullPayout).
    /// </summary>
    [Activity(Label = "BalanceActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class BalanceActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.balance);

            FindViewById<View>(Resource.Id.btnRequestPayout).Click += (sender, e) =>
            {
                // The payout reply already carries the updated history, so the screen redraws
                // straight from it without a second fetch.
                ShowLoadingOverlay("Working...", "Requesting payout");
                Singleton.driver.userManager.requestFullPayout(
                    reason => HideLoadingOverlay(() => ShowAlert("Couldn't request payout", $"Requesting the payout returned {reason}.")),
                    history => HideLoadingOverlay(() => Show(history)));
            };

            ShowLoadingOverlay("Loading...", "Getting your balance");
            Singleton.driver.userManager.getDriverPayoutHistory(
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't get balance", $"Getting the balance returned {reason}.")),
                history => HideLoadingOverlay(() => Show(history)));
        }

        /// <summary>
        /// A null Current shows a zero balance, and a null History shows an empty list. Amounts use
        /// two decimals, so a ToDriver of 12.5 appears as "$12.50".
        /// </summary>
        void Show(TalderoDriverPayoutHistory history)
        {
            FindViewById<TextView>(Resource.Id.summaryText).Text = history.Current == null
                ? "Balance: $0.00"
                : $"Balance: ${history.Current.ToDriver:0.00} ({history.Current.State})";
            FindViewById<ListView>(Resource.Id.itemsList).Adapter = new ArrayAdapter<string>(this, Resource.Layout.list_item,
                (history.History ?? new System.Collections.Generic.List<DriverPayoutItem>())
                    .Select(p => $"{p.StateAt:d} ${p.ToDriver:0.00} {p.State}").ToArray());
        }
    }
}
