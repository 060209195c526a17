/*
 * Feeds an array of cancellation reasons to a ListView, using each row's position both as its
 * index into the array and as its item id, so a clicked position maps straight back to
 * reasons[position].
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Communication.APIReturn;

namespace driver.v2.Droid.Activities.Trip
{
    /// <summary>
    /// One row per cancellation reason, showing its description; row n is reasons[n].
    /// </summary>
    public class TripCancelListAdapter : BaseAdapter<TalderoCancellationReasonItem>
    {
        readonly Activity activity;
        readonly TalderoCancellationReasonItem[] reasons;

        public TripCancelListAdapter(Activity activity, TalderoCancellationReasonItem[] reasons)
        {
            this.activity = activity;
            this.reasons = reasons;
        }

        public override TalderoCancellationReasonItem this[int position] => reasons[position];

        public override int Count => reasons.Length;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused and only its text reset; a new row is inflated without
            // attaching it to parent, since the list attaches it itself.
            View row = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.trip_cancel_item, parent, false);
            row.FindViewById<TextView>(Resource.Id.txtReason).Text = reasons[position].description;
            return row;
        }
    }
}
