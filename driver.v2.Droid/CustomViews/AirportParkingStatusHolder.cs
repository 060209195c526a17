/*
 * Builds one list cell for a location entry. The constructor inflates the cell layout, binds its
 * child views, fills in the name, status and last-updated text, then colors the bottom card from a
 * speed string. Callers later pass location data with setData, change the speed with
 * setMovingSpeed and toggle the highlight with setCanUpdate. Each setter writes both the field and
 * the matching view.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using AndroidX.CardView.Widget;

namespace driver.v2.Droid.CustomViews
{
    public class  AirportParkingStatusHolder
    {
        public View AirportParkingStatusView { get; private set; }
		public TextView txtName;
		public TextView txtStatus;
		public ImageView icon;
		public TextView txtLastUpdated;
        public CardView viewMoving;
        public View background;
        public string moving_speed;
        public string id;
        public double lat;
        public double lng;
        public int radius;
        public bool canUpdate;
        public bool airport;

        /// <summary>
        /// Only airport affects the view, choosing the airport drawable when true and the pin when
        /// false; id, lat, lng and radius are only stored in fields for callers to read.
        /// </summary>
        public void setData(string id, double lat, double lng, int radius, bool airport)
        {
            this.id = id;
            this.lat = lat;
            this.lng = lng;
            this.radius = radius;
            this.airport = airport;
            if (airport)
            {
                this.icon.SetImageResource(Resource.Drawable.icn_airport);
            }
            else
            {
                this.icon.SetImageResource(Resource.Drawable.icn_location_pin);
            }
        }

		public AirportParkingStatusHolder(Activity activity, ViewGroup root, string name, int statusPercent, string lastUpdated, string moving_speed)
		{
			// The layout is inflated with attachToRoot false, so the caller must add
			// AirportParkingStatusView to a parent itself; root only supplies the layout
			// parameters.
			AirportParkingStatusView = activity.LayoutInflater.Inflate(Resource.Layout.CellAirportParking, root, false);

            icon = AirportParkingStatusView.FindViewById<ImageView>(Resource.Id.imageView_icon);
            background = AirportParkingStatusView.FindViewById(Resource.Id.view_background);
			txtName = AirportParkingStatusView.FindViewById<TextView>(Resource.Id.textView_title);
			txtName.Text = name;
			txtStatus = AirportParkingStatusView.FindViewById<TextView>(Resource.Id.textView_status);
			// statusPercent is an int, so the format "0" prints it unchanged: 42 shows as "42",
			// with no percent sign added.
			txtStatus.Text = $"{statusPercent:0}";
			txtLastUpdated = AirportParkingStatusView.FindViewById<TextView>(Resource.Id.textView_lastUpdated);
            txtLastUpdated.Text = lastUpdated;
            viewMoving = AirportParkingStatusView.FindViewById<CardView>(Resource.Id.ViewBottom);
            this.moving_speed = moving_speed;
            // viewMoving must be assigned before this call because setColor writes to it.
            setColor();
		}

        public void setMovingSpeed(string moving_speed) {
            this.moving_speed = moving_speed;
            setColor();
        }

        public void setCanUpdate(bool canUpdate)
        {
            this.canUpdate = canUpdate;
            if (canUpdate)
            {
                background.SetBackgroundColor(Color.ParseColor("#FFFC00"));
            }
            else
            {
                background.SetBackgroundColor(Color.ParseColor("#FFFFFF"));
            }
        }

        /// <summary>
        /// Only "fast", "med" and "slow" change the card color; any other string, including null,
        /// matches no case and leaves the card with the color it already had.
        /// </summary>
        private void setColor() {
            switch(moving_speed) {
                case "fast":
                    viewMoving.SetCardBackgroundColor( (int) Color.ParseColor("#81D135"));
                    break;
                case "med":
                    viewMoving.SetCardBackgroundColor( (int) Color.ParseColor("#FFFA37"));
                    break;
                case "slow":
                    viewMoving.SetCardBackgroundColor( (int) Color.ParseColor("#CE0B24"));
                    break;            
            }
        }
    }
}
