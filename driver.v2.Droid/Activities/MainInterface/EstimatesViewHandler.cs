/*
 * Formats a route estimate into three text views: the arrival clock time, whole minutes, and miles
 * to one decimal.
 */
using System;
using Android.Views;
using Android.Widget;

namespace driver.v2.Droid.Activities.MainInterface
{
    public class EstimatesViewHandler
    {
        View view;
        TextView txtArrivalTime, txtMinutes, txtMiles;
        int metersInMile = 1608;

        public EstimatesViewHandler(View estimatesView)
        {
            this.view = estimatesView;
            txtArrivalTime = view.FindViewById<TextView>(Resource.Id.txtArrivalTime);
            txtMinutes = view.FindViewById<TextView>(Resource.Id.txtMinutes);
            txtMiles = view.FindViewById<TextView>(Resource.Id.txtMiles);
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 150 s gives 2 minutes. Miles divide by
        /// metersInMile, so 3216 m shows "2.0". Arrival uses "h:mm", a 12-hour clock without AM/PM.
        /// </summary>
        public void UpdateValues(int totalTimeSeconds, int totalDistanceMeters)
        {
            txtArrivalTime.Text = DateTime.Now.AddSeconds(totalTimeSeconds).ToString("h:mm");
            txtMinutes.Text = Math.Round((totalTimeSeconds / (double)60)).ToString();
            txtMiles.Text = string.Format("{0:0.0}",((double)totalDistanceMeters / (double)metersInMile));
        }
    }
}
