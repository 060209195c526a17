/*
 * Opens turn-by-turn navigation to one destination in Google Maps or Waze and remembers the last
 * app used in the default shared preferences. A caller can try StartPreferredNaviationApp, which
 * launches the remembered app or returns false when none is stored or the value is not recognised.
 * Otherwise it can show the bottom sheet from GetDirectionsMenu, whose item clicks reach OnClick.
 * Each launch writes its app back as the new preference.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Calratix.BottomSheetActions;

namespace driver.v2.Droid.Activities.MainInterface
{
    public class DirectionsHelper : Java.Lang.Object, IDialogInterfaceOnClickListener
    {
        /// <summary>
        /// Key in the default shared preferences; the Google and Waze constants are the values it
        /// may hold.
        /// </summary>
        private const string Key = "TalderoDriverPreferredNavigationApp_Key";
        private const string Google = "TalderoDriverPreferredNavigationApp_Google";
        private const string Waze = "TalderoDriverPreferredNavigationApp_Waze";

        private BaseActivity activity;
        private Utilities.Address destinationAddress;

        public DirectionsHelper(BaseActivity activity, Utilities.Address destinationAddress)
        {
            this.destinationAddress = destinationAddress;
            this.activity = activity;
        }

        /// <summary>
        /// An empty string is ReadPref's default when nothing has been saved, and any unrecognised
        /// value also returns false.
        /// </summary>
        public bool StartPreferredNaviationApp()
        {
            string pref = ReadPref(Key);

            if (pref == string.Empty)
            {
                return false;
            }

            switch (pref)
            {
                case Google:
                    openGoogleMaps();
                    break;
                case Waze:
                    openWaze();
                    break;
                default:
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Inflates the navigation menu resource into a throwaway PopupMenu only to read its items.
        /// It then copies each item's id, icon and title into a bottom sheet with this object as
        /// listener, so OnClick receives the menu item id as which.
        /// </summary>
        public BottomSheet GetDirectionsMenu()
        {
            PopupMenu popupMenu = new PopupMenu(activity, null);
            IMenu menu = popupMenu.Menu;

            MenuInflater inflater = activity.MenuInflater;
            inflater.Inflate(Resource.Menu.NavigationMenu, menu);

            var builder = new BottomSheet.Builder(activity).Title("Select Navigation Item");
            for (int i = 0; i < menu.Size(); i++)
            {
                IMenuItem item = menu.GetItem(i);
                builder = builder.Sheet(item.ItemId, item.Icon, item.TitleFormatted);
            }
            builder = builder.Listener(this);
            BottomSheet sheet = builder.Build();
            return sheet;
        }

        /// <summary>
        /// Ids other than the two navigation items do nothing.
        /// </summary>
        public void OnClick(IDialogInterface dialog, int which)
        {
            switch (which)
            {
                case Resource.Id.google_maps:
                    openGoogleMaps();
                    break;
                case Resource.Id.waze:
                    openWaze();
                    break;
            }
        }

        private void openWaze()
        {
            var args = getArgs();
            // Invariant culture keeps a dot decimal separator, so latitude 40.5 and longitude -3.7
            // give ll=40.5,-3.7 whatever the device locale.
            var uriString = String.Format(System.Globalization.CultureInfo.InvariantCulture, "https://waze.com/ul?ll={0},{1}&navigate=yes", args);

            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(uriString);

            var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
            mapIntent.SetPackage("com.waze");

            if (mapIntent.ResolveActivity(activity.PackageManager) != null)
            {
                activity.RestartActivity(mapIntent);
            }
            else
            {
                Toast.MakeText(activity, "Waze not installed on device", ToastLength.Short).Show();
            }

            // Saved as the preference even when Waze is missing and only the toast appears.
            WritePref(Key, Waze);
        }

        /// <summary>
        /// Prefers the Google Maps app through its navigation scheme. When no activity resolves
        /// that intent, it opens the web directions link with no package set, so any handler for
        /// the link can take it.
        /// </summary>
        private void openGoogleMaps()
        {
            var args = getArgs();
            var uri = String.Format(
                System.Globalization.CultureInfo.InvariantCulture, 
                "google.navigation:q={0},{1}", 
                args);
            var fabUri = String.Format(
                System.Globalization.CultureInfo.InvariantCulture, 
                "https://www.google.com/maps/dir/?api=1&destination={0},{1}&travelmode=driving&dir_action=navigate", 
                args);

            Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(uri);
            var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
            mapIntent.SetPackage("com.google.android.apps.maps");

            Android.Net.Uri gmmFabUri = Android.Net.Uri.Parse(fabUri);
            var mapFabIntent = new Intent(Intent.ActionView, gmmFabUri);

            if (mapIntent.ResolveActivity(activity.PackageManager) != null)
            {
                activity.RestartActivity(mapIntent);
            }
            else
            {
                activity.RestartActivity(mapFabIntent);
            }

            WritePref(Key, Google);
        }

        /// <summary>
        /// Boxes latitude then longitude, in that order, for the {0},{1} slots of every link
        /// format.
        /// </summary>
        private object[] getArgs()
        {
            double latitude = destinationAddress.latitude;
            double longitude = destinationAddress.longitude;

            object[] args = { latitude, longitude };
            return args;
        }
        /// <summary>
        /// Reads the default shared preferences of the given activity.
        /// </summary>
        private string ReadPref(string key)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(activity);
            string pref = prefs.GetString(key, string.Empty);

            return pref;
        }

        private void WritePref(string key, string value)
        {
            var prefs = PreferenceManager.GetDefaultSharedPreferences(activity);
            var editor = prefs.Edit();
            editor.PutString(key, value);

            editor.Apply();
        }
    }
}
