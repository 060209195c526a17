/*
 * Runs the driver's on-job map screen. It shows and updates New York airport parking status,
 * publishes the driver's location, rotates news and event texts, and counts time on job. It also
 * tracks the first scheduled pickup and hands incoming ride requests to the accept screen. Server
 * calls go through Singleton.driver.rideManager or userManager with failure and success callbacks,
 * and their UI work is posted back with RunOnUiThread. Several System.Timers timers drive the
 * polling: 30 s for airport status, 30 s for news and pickups, 5 s for text rotation, 3 s for
 * location checks and 20 min for the background reminder; the online stopwatch ticks through
 * TalderoTimer. OnResume starts the airport and news polls and OnPause closes them.
 * PrepareForAppear and PrepareForDisappear subscribe and unsubscribe the notification handlers and
 * the location loop, and the flags isGoingOffline, isOnRideRequest and isMenuItemClick decide
 * whether leaving the screen starts the stay-alive service.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using Communication.APIReturn;
using driver.v2.Droid.Activities.Menu.Balance;
using driver.v2.Droid.Activities.Menu.EditProfile;
using driver.v2.Droid.Activities.Menu.Earnings;
using driver.v2.Droid.Activities.Menu.Help;
using driver.v2.Droid.Activities.Menu.InvitePassenger;
using driver.v2.Droid.Activities.Menu.Ratings;
using driver.v2.Droid.Activities.Menu.TripHistory;
using driver.v2.Droid.Activities.PrearangedTrips;
using driver.v2.Droid.CustomViews;
using driver.v2.Droid.Services;
using driver.v2.Droid.Utils;
using DE.Hdodenhof.CircleImageView;
using Google.Android.Material.Navigation;
using Model;
using Model.Ride;
using Model.User;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Utilities;
using Taldero.Common;
using PR = Communication.PubSub.TalderoRideRequest.ReferenceType;

namespace driver.v2.Droid.Activities
{

    /// <summary>
    /// Portrait only, either way up via the sensor. Map helpers used below, such as CenterMap,
    /// AddPickupStatus0/50/100, AddReportMarker and LocationHasChanged, are not defined in this
    /// class and come from the MapActivity base.
    /// </summary>
    [Activity(Label = "OnlineActivity", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class OnlineActivity : MapActivity, IActivityTalderoExtended
    {
        /// <summary>
        /// Array order sets precedence in CheckUpdateButtonLocations, where the first holder in
        /// range wins: LGA P5, then LGA P7, then JFK, then JFK SHO.
        /// </summary>
        AirportParkingStatusHolder[] holders = new AirportParkingStatusHolder[10];

        /// <summary>
        /// updateHolder is the first holder whose radius contained the driver at the last location
        /// check. It is null before any location update and whenever no holder is in range.
        /// </summary>
        AirportParkingStatusHolder LgaP5ViewHolder, LgaP7ViewHolder, Jfk, JfkSho, updateHolder;

        /// <summary>
        /// The single Update card. Its click opens the dialog for updateHolder, so what it edits
        /// depends on where the driver last was.
        /// </summary>
        CardView buttonUpdate;

        /// <summary>
        /// Last full airport list from the server, written by setData. It stays null until the
        /// first status response arrives.
        /// </summary>
        public AirportStatus[] airports;

        /// <summary>
        /// The airport status poll timer. It is null while the screen is paused.
        /// </summary>
        System.Timers.Timer _timer;

        /// <summary>
        /// Called once from OnCreate after SetupOutlets. The holders are built and the first status
        /// fetch is started before the city check, so all four holders exist even when their panel
        /// is hidden.
        /// </summary>
        void SetupAirports() {
            SetupUI();

            SetupUpdateButtons();

            // Throws if city is null. The airport, news and hail panels are shown only for New
            // York.
            if (Model.NewDriverDataStore.city.ToLower().Equals("new york"))
            {
                FindViewById(Resource.Id.airport_status_view).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.newsLayout).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.hailLayout).Visibility = ViewStates.Visible;
            
            } else {
                FindViewById(Resource.Id.airport_status_view).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.newsLayout).Visibility = ViewStates.Gone;
                FindViewById(Resource.Id.hailLayout).Visibility = ViewStates.Gone;
            }
            

        }

        /// <summary>
        /// The timer re-creates itself on each tick instead of using AutoReset, so every period
        /// starts a fresh timer 30 s after the previous poll was launched.
        /// </summary>
        void startAirportStatusTimer()
        {
            // Closing any previous timer first means repeated OnResume calls never leave two polls
            // running at once.
            if (_timer != null)
            {
                _timer.Close();
                _timer = null;
            }
            _timer = new System.Timers.Timer();
            _timer.Interval = 30000; //in mili seconds
            // Elapsed fires on a thread-pool thread; getAirportStatus marshals its UI work through
            // RunOnUiThread inside setData.
            _timer.Elapsed += delegate (object sender, ElapsedEventArgs e) {
                getAirportStatus();

                // OnPause may already have closed this timer and set the field to null, in which
                // case this line throws and the timer is not restarted.
                _timer.Close();
                _timer = null;
                startAirportStatusTimer();

            };
            _timer.Start();

        }

        /// <summary>
        /// For each of the four parking areas, wraps its layout in a holder, seeds its id, centre,
        /// 400 m radius and an enabled update flag, and adds a tap handler. The seeded centre and
        /// radius are replaced by the server's values in setData once a status response arrives.
        /// </summary>
        void SetupUI() {
            RelativeLayout lga_p5 = FindViewById<RelativeLayout>(Resource.Id.lga_p5);

            // The name, status, time and speed are placeholders until setData overwrites them from
            // the server response.
            LgaP5ViewHolder = new AirportParkingStatusHolder(this, lga_p5, "LGA P7 SHO", 80, "10:35am", "fast");
            // The id "LGAP5" is the same string setData matches in the server response to fill
            // this holder, and the one DisplayUpldateBox sends back as holder.id.
            LgaP5ViewHolder.setData("LGAP5", 40.769514, -73.863197, 400, true);
            // The holder's view is added inside the layout it was built for, so the tap handler
            // below sits on the row's container.
            lga_p5.AddView(LgaP5ViewHolder.AirportParkingStatusView);

            // canUpdate is read at tap time, so the holder opens the dialog only if the last
            // CheckUpdateButtonLocations put the driver inside its radius. The true passed at
            // setup allows taps before the first location update.
            lga_p5.Click += delegate {
                if (LgaP5ViewHolder.canUpdate)
                {
                    DisplayUpldateBox(LgaP5ViewHolder);
                }
            };


            RelativeLayout lga_p7 = FindViewById<RelativeLayout>(Resource.Id.lga_p7);

            // Same pattern as LGA P5, with server id "LGAP7" and its own centre.
            LgaP7ViewHolder = new AirportParkingStatusHolder(this, lga_p7, "LGA P7 Main", 40, "10:37am", "fast");
            LgaP7ViewHolder.setData("LGAP7", 40.770045, -73.885663, 400, true);
            lga_p7.AddView(LgaP7ViewHolder.AirportParkingStatusView);

            lga_p7.Click += delegate {
                if (LgaP7ViewHolder.canUpdate)
                {
                    DisplayUpldateBox(LgaP7ViewHolder);
                }
            };

            RelativeLayout jfklayout = FindViewById<RelativeLayout>(Resource.Id.jfklayout);

            // Server id "JFK". It is placed before JFK SHO in holders, which decides the tie
            // described at JFK SHO.
            Jfk = new AirportParkingStatusHolder(this, jfklayout, "JFK", 100, "10:33am", "fast");
            Jfk.setData("JFK", 40.656814, -73.793614, 400, true);
            jfklayout.AddView(Jfk.AirportParkingStatusView);

            jfklayout.Click += delegate {
                if (Jfk.canUpdate)
                {
                    DisplayUpldateBox(Jfk);
                }
            };

            RelativeLayout jfkSholayout = FindViewById<RelativeLayout>(Resource.Id.jfkSholayout);

            JfkSho = new AirportParkingStatusHolder(this, jfkSholayout, "JFK SHO", 10, "10:30am", "fast");
            // Shares JFK's point and radius, so the tie rule in CheckUpdateButtonLocations always
            // prefers JFK.
            JfkSho.setData("JFKSHO", 40.656814, -73.793614, 400, true);
            jfkSholayout.AddView(JfkSho.AirportParkingStatusView);

            jfkSholayout.Click += delegate {
                if (JfkSho.canUpdate)
                {
                    DisplayUpldateBox(JfkSho);
                }
            };


            // CheckUpdateButtonLocations indexes these four slots directly, so a new parking area
            // needs its holder placed here and the loop bound there raised to match.
            holders[0] = LgaP5ViewHolder;
            holders[1] = LgaP7ViewHolder;
            holders[2] = Jfk;
            holders[3] = JfkSho;

            // First fetch at creation. The 30 s timer started in OnResume fires its own fetch only
            // after its first interval.
            getAirportStatus();

        }

        /// <summary>
        /// The Update card is found once here. Its handler reads updateHolder at click time, so it
        /// needs no re-wiring when the driver moves.
        /// </summary>
        void SetupUpdateButtons() {
            buttonUpdate = FindViewById<CardView>(Resource.Id.buttonUpdate);
            buttonUpdate.Click += BtnUpdate1_Click;
        }

        /// <summary>
        /// Sets the same visibility on the airport status panel and the buttons layout, so the two
        /// always appear or hide together.
        /// </summary>
        void ToggleAirportStatusVisibility(ViewStates visibility) {
            View airportStatusView = FindViewById(Resource.Id.airport_status_view);
            airportStatusView.Visibility = visibility;

            View buttonsLayout = FindViewById(Resource.Id.buttonsLayout);
            buttonsLayout.Visibility = visibility;
        }


        /// <summary>
        /// Does nothing until a location update has placed the driver within some holder's radius.
        /// </summary>
        void BtnUpdate1_Click(object sender, EventArgs e)
        {
            if (updateHolder != null)
            {
                DisplayUpldateBox(updateHolder);
            }
        }

        /// <summary>
        /// Opens the dialog for LGAP7 with the holder's shown status text and speed, without any
        /// location check.
        /// </summary>
        void BtnUpdate2_Click(object sender, EventArgs e)
        {
            DisplayUpdateBox("LGAP7", LgaP7ViewHolder.txtStatus.Text, LgaP7ViewHolder.moving_speed);
        }

        /// <summary>
        /// Same as BtnUpdate2_Click for JFK.
        /// </summary>
        void BtnUpdate3_Click(object sender, EventArgs e)
        {
            DisplayUpdateBox("JFK", Jfk.txtStatus.Text, Jfk.moving_speed);
        }

        /// <summary>
        /// Same as BtnUpdate2_Click for JFK SHO.
        /// </summary>
        void BtnUpdate4_Click(object sender, EventArgs e)
        {
            DisplayUpdateBox("JFKSHO", JfkSho.txtStatus.Text, JfkSho.moving_speed);
        }

        /// <summary>
        /// Passes the holder's id together with its displayed status text and current speed. The
        /// text is parsed as an integer in DisplayUpdateBox, which works because setData writes it
        /// as a plain whole number.
        /// </summary>
        void DisplayUpldateBox(AirportParkingStatusHolder holder)
        {
            DisplayUpdateBox(holder.id, holder.txtStatus.Text, holder.moving_speed);

        }

        /// <summary>
        /// Builds a dialog holding a list of percent rows and three speed cards. It preselects the
        /// current values, and the Update button sends the choice through updateAirportStatus.
        /// Closing the dialog any other way sends nothing.
        /// </summary>
        public void DisplayUpdateBox(string id, string percent, string moving_speed)
        {

            // Inflated without a parent, because the AlertDialog supplies the container through
            // SetView.
            View padView = LayoutInflater.Inflate(Resource.Layout.update_pad, null, false);

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetView(padView);

            // The list rows come from ListViewPercentsAdaptes. Row n stands for n × 10 percent,
            // which is why the current percent is divided and the chosen row is multiplied later.
            ListView listViewPercents = padView.FindViewById<ListView>(Resource.Id.listViewPercents);

            // Strips a " %" suffix when present, so "80 %" and "80" both reach the parse as "80".
            percent = percent.Replace(" %", "");

            // The list position is the percent divided by 10. For example, "80 %" becomes 80, then
            // row 8. Text that does not parse as an integer throws here.
            int percentPosition = Java.Lang.Integer.ParseInt(percent) / 10;

            // Each dialog gets a fresh adapter. ListViewPercents_ItemClick casts the list's
            // adapter back to this type to refresh it.
            listViewPercents.Adapter = new ListViewPercentsAdaptes();
            listViewPercents.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListViewPercents_ItemClick);


            // Preselects the row for the current value, so pressing Update without touching the
            // list resends the same percent.
            listViewPercents.SetItemChecked(percentPosition, true);


            // The cards show the selected speed at full colour and the other two with a B3 alpha
            // prefix in #AARRGGBB form, which is about 70% opacity. The same three colour sets are
            // repeated in the click handlers below.
            CardView fast = padView.FindViewById<CardView>(Resource.Id.btnFast);
            CardView med = padView.FindViewById<CardView>(Resource.Id.btnMed);
            CardView slow = padView.FindViewById<CardView>(Resource.Id.btnSlow);

            // A moving_speed other than "fast", "med" or "slow" matches no case, so all three
            // cards keep their layout colours until one is tapped.
            switch (moving_speed)
            {
                case "fast":
                    fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#81D135"));
                    med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3FFFA37"));
                    slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3CE0B24"));
                    break;
                case "med":
                    fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B381D135"));
                    med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#FFFA37"));
                    slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3CE0B24"));
                    break;
                case "slow":
                    fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B381D135"));
                    med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3FFFA37"));
                    slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#CE0B24"));
                    break;

            }

            fast.Click += (b, e) =>
            {
                // Assigns the captured parameter, so the Update button's closure sends the last
                // speed tapped rather than the one the dialog opened with.
                moving_speed = "fast";
                fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#81D135"));
                med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3FFFA37"));
                slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3CE0B24"));
            };

            // Same as the fast handler, selecting "med" and highlighting the middle card.
            med.Click += (b, e) =>
            {
                moving_speed = "med";
                fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B381D135"));
                med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#FFFA37"));
                slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3CE0B24"));
            };

            slow.Click += (b, e) =>
            {
                moving_speed = "slow";
                fast.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B381D135"));
                med.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#B3FFFA37"));
                slow.SetCardBackgroundColor(Android.Graphics.Color.ParseColor("#CE0B24"));
            };



            // The dialog is created before the Update button handler is attached, so the handler
            // can capture it and dismiss it.
            AlertDialog dialog = builder.Create();




            // The Update button lives inside padView, not in the dialog's own button bar.
            View btnUpdatePad = padView.FindViewById(Resource.Id.btnUpdatePad);

            btnUpdatePad.Click += (b, e) =>
            {
                // CheckedItemPosition is a row index (0 to 10), not a percent; updateAirportStatus
                // scales it by 10 before sending.
                updateAirportStatus(id, moving_speed, listViewPercents.CheckedItemPosition);
                // Dismissed as soon as the request is issued. The new state appears later, when
                // the success callback passes the response to setData.
                dialog.Dismiss();
            };


            dialog.Show();

        }



        /// <summary>
        /// Used by the dialog. A failure is dropped, and success goes to setData, which redraws
        /// every pin and rewrites all holder texts. For example, row 8 is sent as "80".
        /// </summary>
        public void updateAirportStatus(string id, string moving_speed, int percent) {

            // The logged value is already scaled, while the percent argument is still a row index
            // at this point.
            Console.WriteLine("id: " + id + " moving_speed: " + moving_speed + " percent: " + (percent * 10));

            percent = percent * 10;

            string s_percent = percent.ToString() ?? "";


            // The id is read inside a try. Any exception, a null id or an empty id all leave an
            // empty driver id, which is still sent.
            var driverId = "";
            try
            {
                if (Model.TalderoDataStore.userId != null && Model.TalderoDataStore.userId.Length > 0)
                {

                    driverId = Model.TalderoDataStore.userId;

                }
            }
            catch (Exception ex)
            {
                driverId = "";
            }

            Singleton.driver.rideManager.updateAirportStatus(driverId, id, moving_speed, s_percent, (reason) =>
            {
                return;


            }, (TalderoCommReturn<AirportStatusResponse> data) =>
            {
                Console.WriteLine("updated airport status");
                setData(data);

            });
        }

        /// <summary>
        /// Used by updateStatus. Scaling and driver id work as in the other overload. Failure goes
        /// straight to the caller's callback.
        /// </summary>
        public void updateAirportStatus(string id, string moving_speed, int percent, Action<FailureReason> failure, Action<TalderoCommReturn<AirportStatusResponse>> success)
        {

            Console.WriteLine("id: " + id + " moving_speed: " + moving_speed + " percent: " + (percent * 10));

            percent = percent * 10;

            string s_percent = percent.ToString() ?? "";


            var driverId = "";
            try
            {
                if (Model.TalderoDataStore.userId != null && Model.TalderoDataStore.userId.Length > 0)
                {

                    driverId = Model.TalderoDataStore.userId;

                }
            }
            catch (Exception ex)
            {
                driverId = "";
            }

            Singleton.driver.rideManager.updateAirportStatus(driverId, id, moving_speed, s_percent, (reason) =>
            {
                // The reason is forwarded unchanged, so the caller decides what the driver sees.
                failure(reason);


            }, (TalderoCommReturn<AirportStatusResponse> data) =>
            {
                Console.WriteLine("updated airport status");

                RunOnUiThread(() =>
                {

                    // Unlike setData, this redraws only the pin for the airport just updated and
                    // leaves the holder texts and the airports array unchanged.
                    foreach (var airport in data.data.airports)
                    {
                        Android.Util.Log.Debug("MAP_PINS_update_one", "Status for:" + airport.id + " status:" + airport.status);

                        // Only the airport whose id matches the one just sent is redrawn. The
                        // other entries in the response are only logged.
                        if (airport.id.Equals(id))
                        {
                            switch (airport.status)
                            {
                                case 0:

                                    AddPickupStatus0(airport.id, new LatLng(airport.lat, airport.lng));

                                    break;
                                case 50:

                                    AddPickupStatus50(airport.id, new LatLng(airport.lat, airport.lng));

                                    break;
                                case 100:
                                    AddPickupStatus100(airport.id, new LatLng(airport.lat, airport.lng));

                                    break;
                                // Any status other than 0, 50 or 100 is drawn as status 0.
                                default: AddPickupStatus0(airport.id, new LatLng(airport.lat, airport.lng)); break;
                            }
                        }
                    }
                });

                // success is called after the pin work is handed to RunOnUiThread, which runs it
                // at once only when already on the UI thread. The caller's success code can
                // therefore run before the pin is redrawn.
                success(data);



            });


        }

        /// <summary>
        /// Fetches status for all airports. A failure is only logged, so pins and texts keep their
        /// last values until the next 30 s tick.
        /// </summary>
        void getAirportStatus()
        {

            var driverId = "";
            try
            {
                if (Model.TalderoDataStore.userId != null && Model.TalderoDataStore.userId.Length > 0)
                {

                    driverId = Model.TalderoDataStore.userId;

                }
            }
            catch (Exception ex)
            {
                driverId = "";
            }

            // On success, setData stores the list and redraws pins and holder rows.
            Singleton.driver.rideManager.getAirportStatus(driverId, (reason) =>
            {
                Console.WriteLine(reason);
                return;


            }, (TalderoCommReturn<AirportStatusResponse> data) =>
            {
                Console.WriteLine("got airport status");
                setData(data);

            });
        }

        /// <summary>
        /// Called from both fetch paths. The airports array is replaced on the calling thread right
        /// away, while pins and texts are redrawn later on the UI thread.
        /// </summary>
        void setData(TalderoCommReturn<AirportStatusResponse> data)
        {
            // Kept for CheckUpdateButtonLocations, which returns early until the first status
            // response has arrived.
            airports = data.data.airports;

            RunOnUiThread(() =>
            {

                // Pins are drawn for every airport in the response, including ones without a
                // holder row.
                foreach (var airport in data.data.airports)
                {

                    Android.Util.Log.Debug("MAP_PINS", "Status for:" + airport.id + " status:" + airport.status);

                    // Pins are chosen by status. For example, a holder updated to 80 percent gets
                    // the status-0 pin, because only 0, 50 and 100 have their own pin types.
                    switch (airport.status)
                    {
                        case 0:

                            AddPickupStatus0(airport.id, new LatLng(airport.lat, airport.lng));

                            break;
                        case 50:

                            AddPickupStatus50(airport.id, new LatLng(airport.lat, airport.lng));

                            break;
                        case 100:
                            AddPickupStatus100(airport.id, new LatLng(airport.lat, airport.lng));

                            break;


                        default: AddPickupStatus0(airport.id, new LatLng(airport.lat, airport.lng)); break;

                    }

                    // DateTime.Parse throws on a missing or malformed updated_at. This runs inside
                    // the UI-thread callback, so the remaining airports in the loop would not be
                    // updated.
                    DateTime myDate = DateTime.Parse(airport.updated_at);

                    // Only these four ids have holders; other airports still get a map pin above
                    // but no text row.
                    switch (airport.id)
                    {
                        case "LGAP5":
                            LgaP5ViewHolder.txtName.Text = airport.name;
                            // The "{0:0}" format drops decimals. DisplayUpdateBox strips a " %"
                            // suffix before parsing, so the parse works on this plain number.
                            LgaP5ViewHolder.txtStatus.Text = string.Format("{0:0}", airport.status);
                            LgaP5ViewHolder.setMovingSpeed(airport.moving_speed);
                            // The server's centre and radius replace the values seeded in SetupUI,
                            // so proximity checks use server geometry from the first response on.
                            LgaP5ViewHolder.lat = airport.lat;
                            LgaP5ViewHolder.lng = airport.lng;
                            LgaP5ViewHolder.radius = airport.radius;
                            // 24-hour clock, so 14:05 is shown as "14:05".
                            LgaP5ViewHolder.txtLastUpdated.Text = myDate.ToString("HH:mm").ToLower();
                            break;

                        case "LGAP7":
                            LgaP7ViewHolder.txtName.Text = airport.name;
                            LgaP7ViewHolder.txtStatus.Text = string.Format("{0:0}", airport.status);
                            LgaP7ViewHolder.setMovingSpeed(airport.moving_speed);
                            LgaP7ViewHolder.lat = airport.lat;
                            LgaP7ViewHolder.lng = airport.lng;
                            LgaP7ViewHolder.radius = airport.radius;
                            LgaP7ViewHolder.txtLastUpdated.Text = myDate.ToString("HH:mm").ToLower();
                            break;

                        case "JFK":
                            Jfk.txtName.Text = airport.name;
                            Jfk.txtStatus.Text = string.Format("{0:0}", airport.status);
                            Jfk.setMovingSpeed(airport.moving_speed);
                            Jfk.lat = airport.lat;
                            Jfk.lng = airport.lng;
                            Jfk.radius = airport.radius;
                            Jfk.txtLastUpdated.Text = myDate.ToString("HH:mm").ToLower();
                            break;

                        case "JFKSHO":
                            JfkSho.txtName.Text = airport.name;
                            JfkSho.txtStatus.Text = string.Format("{0:0}", airport.status);
                            JfkSho.setMovingSpeed(airport.moving_speed);
                            JfkSho.lat = airport.lat;
                            JfkSho.lng = airport.lng;
                            JfkSho.radius = airport.radius;
                            JfkSho.txtLastUpdated.Text = myDate.ToString("HH:mm").ToLower();
                            break;
                    }
                }
            });


        }

        /// <summary>
        /// Sets the tapped row's text dark when that row is now the checked one, and grey
        /// otherwise. It then tells the adapter its data changed, so the rows are rebuilt.
        /// </summary>
        void ListViewPercents_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {

            var listView = (ListView)sender;
            var layout = e.View;

            TextView tvPercent = layout.FindViewById<TextView>(Resource.Id.txtValue);

            // CheckedItemPosition already reflects this tap when the handler runs, so the dark
            // branch is the usual one for a single-choice list.
            if (e.Position == listView.CheckedItemPosition)
            {
                tvPercent.SetTextColor(Android.Graphics.Color.Rgb(3, 3, 3));

            }
            else
            {
                tvPercent.SetTextColor(Android.Graphics.Color.Rgb(155, 155, 155));
            }
            (listView.Adapter as ListViewPercentsAdaptes).NotifyDataSetChanged();

        }


        /// <summary>
        /// The call order matters: SetupOutlets fills the view fields that SetupButtons and the
        /// trafficBtn elevation read.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The translucent status bar lets the layout and map draw under it. MapIsReady then
            // pads the map's top by 100 dp.
            Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            SetContentView(Resource.Layout.online);
            // The content view is set before base.OnCreate, presumably because the base class
            // relies on views from this layout. This order is kept as-is.
            base.OnCreate(savedInstanceState);
            SetupOutlets();
            SetupButtons();

            // Builds the airport holders and starts the first status fetch; the city check inside
            // decides whether their panels show.
            SetupAirports();

            DisableBack();

            // Captured after SetupOutlets, because trafficBtn is null before that.
            defaultButtonsElevation = trafficBtn.Elevation;

            showSelf = true;

            // Time on job starts counting when the screen is created. Later on-job events continue
            // the same stopwatch.
            StartOnlineStopwatch();

            // Both fetches use the last published location and return without a request when there
            // is none yet. The news timer started in OnResume asks again.
            getNewsReports();
            getTodayNews();
        }

        /// <summary>
        /// Starts StayAliveService with the start action and records in Singleton that it is
        /// running.
        /// </summary>
        private void StartStayAliveService()
        {
            var startAliveIntent = new Android.Content.Intent(this, typeof(StayAliveService));
            startAliveIntent.SetAction(driver.v2.Droid.Common.Constants.Services.StartStayAliveIntentAction);
            StartService(startAliveIntent);
            Singleton.StayAliveServiceRunning = true;
        }
        /// <summary>
        /// StopService matches the service by its class, so the stop action set on the intent does
        /// not affect which service stops.
        /// </summary>
        private void StopStayAliveService()
        {
            var startAliveIntent = new Android.Content.Intent(this, typeof(StayAliveService));
            startAliveIntent.SetAction(driver.v2.Droid.Common.Constants.Services.StopStayAliveIntentAction);
            StopService(startAliveIntent);
            Singleton.StayAliveServiceRunning = false;
        }


        /// <summary>
        /// The stay-alive service and reminder start first, then the base pause runs, then the
        /// airport and news polls are closed. OnResume reopens the polls.
        /// </summary>
        protected override void OnPause()
        {
            // The stay-alive service runs only when the screen is left for the background, not for
            // going off job, a ride request or a menu screen.
            if (!isGoingOffline && !isOnRideRequest && !isMenuItemClick)
            {
                StartStayAliveService();
                // After 20 minutes in the background, a reminder to reopen the app is posted (type 1).
                start20MinTimer();
            }
            base.OnPause();

            // Closing the airport poll here is why OnResume must call startAirportStatusTimer
            // again.
            if (_timer != null)
            {
                _timer.Close();
                _timer = null;
            }
            // Only the 30 s news poll stops here. The 5 s rotation timer keeps running until
            // OnDestroy.
            stopNewsTimer();

        }

        /// <summary>
        /// Undoes OnPause: stops the reminder and the stay-alive service and clears the exit flags.
        /// It then recentres, shows any pending message and restarts the polls.
        /// </summary>
        protected override void OnResume()
        {
            // Returning within 20 minutes cancels the reminder before it fires.
            stop20MinTimer();
            // The flags are cleared on every return so the next OnPause judges the exit afresh.
            isMenuItemClick = false;
            StopStayAliveService();
            isOnRideRequest = false;

            base.OnResume();
            CenterOnSelf(defaultZoomLevel);

            // A message left in MainApplication.message by another screen is shown once and then
            // cleared, so it does not appear again on the next resume.
            if (MainApplication.message != null && MainApplication.message.Length > 0)
            {
                ShowAlert("Taldero",MainApplication.message, null);
                MainApplication.message = "";


            }
            // The first airport fetch after a resume waits for this timer's first 30 s tick.
            startAirportStatusTimer();

            startNewsTimer();

            // Refreshes the upcoming-trip panel at once instead of waiting for the next 10 s
            // stopwatch tick.
            laterRideCheck();

            // Recolours the pickup tab from the current ride-later list.
            RequestAvailablePickups();

            // When the driver's own later rides arrive, laterRideCheck runs again.
            getDriverLaterRides();
        }

        /// <summary>
        /// The airport and news polls were already closed in OnPause, which Android calls before
        /// OnDestroy, so only the rotation timer and the reminder are stopped here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (changeNewsTimer != null)
            {
                changeNewsTimer.Close();
                changeNewsTimer = null;
            }
            stop20MinTimer();
            // Notification type 0 tells the driver they are signed out. It uses the same
            // notification id 20 as the others, so it replaces any earlier reminder.
            sendLocalNotification(0);
        }

        /// <summary>
        /// Started from OnPause. AutoReset keeps its default of true, so the reminder repeats every
        /// 20 minutes until OnResume or OnDestroy stops it.
        /// </summary>
        void start20MinTimer() {
            Android.Util.Log.Debug("Notif", "start 20m timer ");
            if (timer20Min != null)
            {
                timer20Min.Close();
                timer20Min = null;
            }
            timer20Min = new System.Timers.Timer();
            // 1,200,000 ms is 20 minutes.
            timer20Min.Interval = 1200000; //in mili seconds
            timer20Min.Elapsed += delegate (object sender, ElapsedEventArgs e) {
                Android.Util.Log.Debug("Notif", "send notif timer ");
                sendLocalNotification(1);

            };
            timer20Min.Start();
        }

        /// <summary>
        /// Safe to call when no reminder timer exists, which is the case on every OnResume that did
        /// not follow a background pause.
        /// </summary>
        void stop20MinTimer()
        {
            Android.Util.Log.Debug("Notif", "stop 20m timer ");
            if (timer20Min != null)
            {
                timer20Min.Close();
                timer20Min = null;
            }
        }

        /// <summary>
        /// Called before each notification. Creating a channel whose id already exists does not
        /// make a second channel.
        /// </summary>
        void CreateNotificationChannel()
        {
            // Channels exist only from API 26 onward; on older versions the builder's channel id
            // is ignored.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
            {
                //Notification channels are new is api 26 (o)+ and not supported in Support Library
                return;
            }

            var name = "local_notification";
            var description = "Local notifications";

            // The id "ln1" must match the channel id given to NotificationCompat.Builder in
            // sendLocalNotification.
            var channel = new NotificationChannel("ln1", name, Android.App.NotificationImportance.Default) { Description = description };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Maps a type to a message: 0 is signed out, 1 is the stay-online reminder, 2 and 3 are
        /// the 5- and 30-minute trip reminders. Any other value falls back to the reminder text.
        /// </summary>
        void sendLocalNotification(int type) {
            var msg = "";
            switch (type)
            {
                case 0:
                    msg = "You've been signed out of Taldero Driver. Launch the app to receive trip requests.";
                    break;
                case 1:
                    msg = "Open Taldero Driver to stay online.";
                    break;
                case 2:
                    msg = "You have an upcoming trip in 5 minutes!";
                    break;
                case 3:
                    msg = "You have an upcoming trip in 30 minutes!";
                    break;
                default:
                    msg = "Open Taldero Driver to stay online.";
                    break;

            }

            Android.Util.Log.Debug("Notif", "send Notification ");
            // The channel has to exist before Notify on API 26 and later, or the notification is
            // not shown there.
            CreateNotificationChannel();

            // Auto-cancel removes the notification when the driver taps it.
            var builder = new NotificationCompat.Builder(this, "ln1")
        .SetAutoCancel(true)
        .SetContentTitle("Taldero Drive")
        .SetSmallIcon(Resource.Mipmap.icon128)
        .SetContentText(msg);

            var notificationManager = NotificationManagerCompat.From(this);
            // Every message uses id 20, so a newer notification replaces the one already shown
            // instead of stacking.
            notificationManager.Notify(20, builder.Build());
        }

        /// <summary>
        /// When the map is ready, centres it on the current fix with the smoothed bearing, if one
        /// exists, and pads the top.
        /// </summary>
        public override void MapIsReady()
        {
            base.MapIsReady();

            // With no fix yet, the map is centred later by the first location update through
            // UpdateDriverLocation.
            if (MyLocation != null)
            {
                CenterMap(MyLocation.Latitude, MyLocation.Longitude, Singleton.driver.bearingFilter.Bearing, defaultZoomLevel);
            }

            var dpValue = 100;
            // 100 dp top padding keeps the map centre clear of the overlays at the top.
            SetPadding(0, ScreenUtilities.DpToPx(this, dpValue), 0, 0);

        }

        /// <summary>
        /// Clears the pending ride gate, runs the base appear work, re-subscribes every handler and
        /// starts the 3 s location loop. It is paired with PrepareForDisappear.
        /// </summary>
        void IActivityTalderoExtended.PrepareForAppear()
        {
            // Clearing the pending ride id under the lock re-opens the gate in OnRideRequest for
            // the next request.
            lock (syncObject)
            {
                requestedRideId = "";
            }
            PrepareToAppear();

            // Each handler is removed before it is added, so repeated PrepareForAppear calls never
            // subscribe the same handler twice.
            TalderoNotificationCenter.OnDriverOffJob -= TalderoNotificationCenter_OnDriverOffJob;
            TalderoNotificationCenter.OnDriverOnJob -=			 TalderoNotificationCenter_OnDriverOnJob;
            TalderoNotificationCenter.OnRideRequest -=			 TalderoNotificationCenter_OnRideRequest;
            TalderoNotificationCenter.OnIncomingCall -=			 TalderoNotificationCenter_OnIncomingCall;
            TalderoNotificationCenter.OnTripEndedExternally -= TalderoNotificationCenter_OnTripEndedExternally;

            // The location handler follows the same remove-then-add pattern as the notification
            // handlers.
            LocationUpdated -= OnlineActivity_LocationUpdated;

            TalderoNotificationCenter.OnDriverOffJob +=			 TalderoNotificationCenter_OnDriverOffJob;
            TalderoNotificationCenter.OnDriverOnJob +=			 TalderoNotificationCenter_OnDriverOnJob;
            TalderoNotificationCenter.OnRideRequest +=			 TalderoNotificationCenter_OnRideRequest;
            TalderoNotificationCenter.OnIncomingCall +=			 TalderoNotificationCenter_OnIncomingCall;
            TalderoNotificationCenter.OnTripEndedExternally += TalderoNotificationCenter_OnTripEndedExternally;

            LocationUpdated += OnlineActivity_LocationUpdated;

            // Resetting to MinValue makes the first timer tick publish the location immediately.
            publishedLocationAt = DateTime.MinValue;

            // Starts the location publish loop that StopTimer ends in PrepareForDisappear.
            StartTimer();
        }

        /// <summary>
        /// Mirrors PrepareForAppear. After this, ride requests, on/off job events and location
        /// updates no longer reach this activity, and the publish loop stops.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            PrepareToDisappear();

            TalderoNotificationCenter.OnDriverOffJob -= TalderoNotificationCenter_OnDriverOffJob;
            TalderoNotificationCenter.OnDriverOnJob -=			 TalderoNotificationCenter_OnDriverOnJob;
            TalderoNotificationCenter.OnRideRequest -=			 TalderoNotificationCenter_OnRideRequest;
            TalderoNotificationCenter.OnIncomingCall -=			 TalderoNotificationCenter_OnIncomingCall;
            TalderoNotificationCenter.OnTripEndedExternally -= TalderoNotificationCenter_OnTripEndedExternally;

            LocationUpdated -= OnlineActivity_LocationUpdated;

            // Stops the 3 s loop so location is no longer republished while the screen is hidden.
            StopTimer();
        }

        /// <summary>
        /// Background reminder timer; null while it is not running.
        /// </summary>
        System.Timers.Timer timer20Min;

        /// <summary>
        /// Zoom level used by every recentring call in this class.
        /// </summary>
        float defaultZoomLevel = 15.0f;

        /// <summary>
        /// Read after SetupOutlets. OnDriverOnJob puts it back on the location and traffic buttons.
        /// </summary>
        float defaultButtonsElevation;

        View trafficBtn, locationBtn, logoutBtn, viewOnlineTime;
        TextView txtOnlineTime;
        TextView driverNameMenuField;
        CircleImageView profilePictureMenuImageView;
        DrawerLayout drawerLayout;
        NavigationView navigationView;

        /// <summary>
        /// Set only by the logout button. It makes OnPause skip the stay-alive service and lets
        /// OnDriverOffJob open OfflineActivity.
        /// </summary>
        bool isGoingOffline;
        /// <summary>
        /// Set when a ride request or accepted ride takes over the screen, and cleared in OnResume.
        /// </summary>
        bool isOnRideRequest;
        /// <summary>
        /// Set when a drawer item, the drawer header or the pickup tab opens another screen, and
        /// cleared in OnResume.
        /// </summary>
        bool isMenuItemClick;

        /// <summary>
        /// Finds every view field used by the handlers. It must run before SetupButtons, which
        /// attaches clicks to these fields.
        /// </summary>
        void SetupOutlets()
        {
            trafficBtn = FindViewById(Resource.Id.buttonTraffic);
            locationBtn = FindViewById(Resource.Id.buttonCenterOnCurrentPosition);
            logoutBtn = FindViewById(Resource.Id.buttonLogout);
            txtOnlineTime = FindViewById<TextView>(Resource.Id.txtOnlineTime);
            viewOnlineTime = FindViewById(Resource.Id.viewOnlineTime);
            timerView = FindViewById<TextView>(Resource.Id.timerView);
            pickupAddress = FindViewById<TextView>(Resource.Id.pickupAddress);
            startTime = FindViewById<TextView>(Resource.Id.startTime);
            startBtn = FindViewById(Resource.Id.startBtn);
            upcomingTrip = FindViewById(Resource.Id.upcomingTrip);

            tvHome = FindViewById<TextView>(Resource.Id.tvHome);
            tvMenu = FindViewById<TextView>(Resource.Id.tvMenu);
            tvAirport = FindViewById<TextView>(Resource.Id.tvAirport);
            tvEvent = FindViewById<TextView>(Resource.Id.tvEvent);
            tvPickup = FindViewById<TextView>(Resource.Id.tvPickup);

            // The list order is home, menu, airport, event, pickup, which are the indices
            // OnMenuSelected uses.
            titles = new List<TextView>() { tvHome,tvMenu,tvAirport,tvEvent,tvPickup};

            icHome = FindViewById<ImageView>(Resource.Id.icHome);
            icMenu = FindViewById<ImageView>(Resource.Id.icMenu);
            icAirport = FindViewById<ImageView>(Resource.Id.icAirport);
            icEvent = FindViewById<ImageView>(Resource.Id.icEvent);
            icPickup = FindViewById<ImageView>(Resource.Id.icPickup);

            // Same order as titles, so one index highlights the matching icon and title.
            icons = new List<ImageView>() { icHome,icMenu,icAirport,icEvent,icPickup};

            lnHome = FindViewById<LinearLayout>(Resource.Id.lnHome);
            lnMenu = FindViewById<LinearLayout>(Resource.Id.lnMenu);
            lnAirport = FindViewById<LinearLayout>(Resource.Id.lnAirport);
            lnEvent = FindViewById<LinearLayout>(Resource.Id.lnEvent);
            lnPickup = FindViewById<LinearLayout>(Resource.Id.lnPickup);

            todayLayout = FindViewById<LinearLayout>(Resource.Id.todayLayout);
            newsLayout = FindViewById<LinearLayout>(Resource.Id.newsLayout);

            // The airport status card is shown and hidden by the bottom tabs in
            // OnBottomButtonClicked.
            airportLayout = FindViewById<CardView>(Resource.Id.airport_status_layout);

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            navigationView = FindViewById<NavigationView>(Resource.Id.navigationView);

            // Exact, case-sensitive comparison, unlike SetupAirports, which lower-cases the city
            // first; the two checks can disagree for other spellings.
            if(Model.NewDriverDataStore.city != "New York")
            {
                // Invisible rather than Gone, so the hidden tabs keep their space and the
                // remaining bottom buttons stay where they are.
                lnAirport.Visibility = ViewStates.Invisible;
                lnEvent.Visibility = ViewStates.Invisible;
                newsLayout.Visibility = ViewStates.Invisible;
            }




        }

        LinearLayout lnHome,lnMenu,lnAirport,lnEvent,lnPickup;
        CardView airportLayout;
        LinearLayout todayLayout;
        LinearLayout newsLayout;
        TextView tvHome,tvMenu,tvAirport,tvEvent,tvPickup;
        ImageView icHome,icMenu,icAirport,icEvent,icPickup;

        /// <summary>
        /// Icons of the bottom bar in tab order; tinted by OnMenuSelected.
        /// </summary>
        List<ImageView> icons;
        List<TextView> titles;


        /// <summary>
        /// Shared click handler for all five bottom tabs. It sets panel visibility by tab, then
        /// passes the tab index to OnMenuSelected for highlighting.
        /// </summary>
        void OnBottomButtonClicked(object sender, EventArgs e)
        {
            var view = (LinearLayout)sender;
            var index = 0;
            switch (view.Id)
            {
                case Resource.Id.lnHome:
                    index = 0;
                    // Home hides both the airport and today panels, leaving only the map.
                    airportLayout.Visibility = ViewStates.Gone;
                    todayLayout.Visibility = ViewStates.Gone;
                    break;
                case Resource.Id.lnMenu:
                    // Opening the drawer does not change the highlighted tab.
                    drawerLayout.OpenDrawer(navigationView);
                    index = 1;
                    break;
                case Resource.Id.lnAirport:
                    airportLayout.Visibility = ViewStates.Visible;
                    todayLayout.Visibility = ViewStates.Gone;
                    index = 2;
                    break;
                case Resource.Id.lnEvent:
                    airportLayout.Visibility = ViewStates.Gone;
                    todayLayout.Visibility = ViewStates.Visible;
                    index = 3;
                    break;
                case Resource.Id.lnPickup:
                    // Sets isMenuItemClick and leaves for the pre-arranged trips screen.
                    OpenPrearangedTrips();
                    index = 4;
                    break;

            }
            // Indices 1 and 4 leave the highlight untouched in OnMenuSelected.
            OnMenuSelected(index);

        }



        /// <summary>
        /// For tabs 0, 2 and 3, tints every icon and title grey and then the selected one red.
        /// </summary>
        void OnMenuSelected(int index)
        {
            switch (index)
            {

                // Menu and pickup open another view, so the highlight is left unchanged.
                case 1:
                    break;
                case 4:
                    break;
                default:
                    // Colours are resolved from resources on each call, so a theme change takes
                    // effect without extra code here.
                    var inActive = new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.greyinactive));
                    var active = new Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.red));

                    icons.ForEach((ic) => {
                        ic.SetColorFilter(inActive, PorterDuff.Mode.SrcIn);
                    });

                    titles.ForEach((title) => {
                        title.SetTextColor(inActive);
                    });

                    // The index selects the same position in icons and titles, so both lists must
                    // keep the bottom-bar order home, menu, airport, event, pickup.
                    icons[index].SetColorFilter(active, PorterDuff.Mode.SrcIn);
                    titles[index].SetTextColor(active);
                    break;
            }
        }

        /// <summary>
        /// Wires every button that SetupOutlets found, plus the hail, busy, slow, drawer and header
        /// views it looks up itself.
        /// </summary>
        void SetupButtons()
        {
            // ToggleTraffic is a base-class map action.
            trafficBtn.Click += (b, e) => {
                ToggleTraffic();

            };
            // After recentring, the centre button hides. The base shows it again through
            // showCenterButton.
            locationBtn.Click += (b, e) => {
                CenterOnSelf(defaultZoomLevel);
                hideCenterButton();
            };
            // The flag is set before GoOffline, so OnPause skips the stay-alive service and
            // OnDriverOffJob moves to OfflineActivity.
            logoutBtn.Click += (b, e) => {
                isGoingOffline = true;
                GoOffline();
            };

            // The start button is shown only by laterRideCheck, in the last 5 minutes before the
            // first pickup.
            startBtn.Click += (b, e) => {
                AcceptRide();
            };

            // The hail report button. Each tap sends a report at the driver's last published
            // position.
            View hailBtnBigView = FindViewById(Resource.Id.hailBtnBig);
            hailBtnBigView.Click += (b, e) => {
                var hailBtnBigOriginalElevation = hailBtnBigView.Elevation;
                // Lowered elevation marks the request as in progress; both callbacks restore it.
                hailBtnBigView.Elevation = 0;

                // An empty or null user id is sent as an empty string.
                var driverId = "";
                if (!String.IsNullOrEmpty(Model.TalderoDataStore.userId))
                {
                    driverId = Model.TalderoDataStore.userId;
                }

                // The report uses the last published position, not MyLocation, so its position
                // matches what the server last received.
                Singleton.driver.rideManager.addReport(driverId, 0, TalderoLocationManager.LastPublishedLocation.Latitude, TalderoLocationManager.LastPublishedLocation.Longitude,
                (reason) => //failure
                {
                    hailBtnBigView.Elevation = hailBtnBigOriginalElevation;
                },
                (TalderoCommReturn<ReportsResponse> data) => //success
                {
                    hailBtnBigView.Elevation = hailBtnBigOriginalElevation;

                    // Resets the 30 s news cycle so it is counted from this immediate refresh.
                    stopNewsTimer();
                    getNewsReports();
                    startNewsTimer();

                });
            };

            // The airport-wide row shown by CheckUpdateButtonLocations when no parking holder is
            // in range.
            View btnBusy = FindViewById(Resource.Id.btnBusy);
            View btnSlow = FindViewById(Resource.Id.btnSlow);

            // Busy sends 5 and Slow sends 10. updateStatus passes them through the ×10 scaling of
            // updateAirportStatus.
            btnBusy.Click += (b, e) =>
            {
                updateStatus(5);
            };

            btnSlow.Click += (b, e) =>
            {
                updateStatus(10);
            };

            // All five tabs share one handler, which tells them apart by view id.
            lnHome.Click += OnBottomButtonClicked;
            lnMenu.Click += OnBottomButtonClicked;
            lnAirport.Click += OnBottomButtonClicked;
            lnEvent.Click += OnBottomButtonClicked;
            lnPickup.Click += OnBottomButtonClicked;

            

            // Each drawer item restarts into its screen. An id not listed still closes the drawers
            // and leaves isMenuItemClick set until the next OnResume.
            navigationView.NavigationItemSelected += (sender, e) => {
                // Set before navigating so OnPause skips the stay-alive service.
                isMenuItemClick = true;
                // Recorded as not running before leaving. OnPause will not start the service
                // because isMenuItemClick is set.
                Singleton.StayAliveServiceRunning = false;
                switch (e.MenuItem.ItemId)
                {
                    case Resource.Id.nav_trip_history:
                        RestartActivity(typeof(TripHistoryActivity));
                        break;
                    case Resource.Id.nav_balance:
                        RestartActivity(typeof(BalanceActivity));
                        break;
                    case Resource.Id.nav_daily_earnings:
                        RestartActivity(typeof(DailyEarningsActivity));
                        break;
                    case Resource.Id.nav_weekly_earnings:
                        RestartActivity(typeof(WeeklyEarningsActivity));
                        break;
                    case Resource.Id.nav_ratings:
                        RestartActivity(typeof(RatingActivity));
                        break;
                    case Resource.Id.nav_help:
                        RestartActivity(typeof(HelpActivity));
                        break;
                    case Resource.Id.nav_invite:
                        RestartActivity(typeof(InvitePassengerActivity));
                        break;
                    case Resource.Id.nav_about:
                        RestartActivity(typeof(driver.v2.Droid.Activities.Menu.AboutUsActivity));
                        break;
                        
                    
                }
                // Runs after the switch for every item.
                drawerLayout.CloseDrawers();
            };

            // The first header view holds the profile picture and driver name fields.
            View headerView = navigationView.GetHeaderView(0);

            profilePictureMenuImageView = headerView.FindViewById<CircleImageView>(Resource.Id.profilePictureMenuImageView);
            driverNameMenuField = headerView.FindViewById<TextView>(Resource.Id.driverNameMenuFieldOverview);

            // Tapping the header opens profile editing. isMenuItemClick keeps OnPause from
            // starting the stay-alive service.
            headerView.Click += (sender, e) =>
            {
                isMenuItemClick = true;
                RestartActivity(typeof(EditProfileActivity));
                drawerLayout.CloseDrawers();
            };




        }



        /// <summary>
        /// Recentres on the current fix at the default zoom, without the bearing that
        /// UpdateDriverLocation uses.
        /// </summary>
        void RefreshLocation()
        {
            CenterMap(MyLocation, defaultZoomLevel);
        }

        void GoOffline()
        {
            // Blanking the "date" entry in the autoLogin preferences before going off job.
            var mPrefs= GetSharedPreferences("autoLogin", FileCreationMode.Private);
            // Commit writes the blanked value synchronously before the off-job request is sent.
            ISharedPreferencesEditor editor = mPrefs.Edit();
            editor.PutString("date", "");
            editor.Commit();

            // The overlay stays until OnDriverOffJob hides it when the server confirms off job.
            ShowLoadingOverlay("Working ...", "Going off job");

            // OnDriverOffJob opens OfflineActivity.
            Singleton.driver.userManager.offJob(Model.TalderoDataStore.userId,
            ShowGoOfflineAvailabilityReason, null);
        }

        /// <summary>
        /// Publishes the position and then recentres the map. It is called both by the 3 s loop and
        /// by real location changes, and either success resets the 3-minute window.
        /// </summary>
        void UpdateDriverLocation(Location newLocation)
        {
            // Bearing and accuracy are sent as 0 when the fix does not carry them.
            Singleton.driver.userManager.updateDriverLocation(Model.TalderoDataStore.userId, 
                                                         newLocation.Latitude, 
                                                         newLocation.Longitude, 
                                                         newLocation.HasBearing? newLocation.Bearing: 0,
                                                         newLocation.HasAccuracy? newLocation.Accuracy:0,
                                                         
			//onFailure
			(reason) => {
                publishedLocationAt = DateTime.MinValue;
			},
			//onSuccess
			() => {
                // DateTime.Now here and in the timer use the same clock, so the 3-minute check is
                // consistent.
                publishedLocationAt = DateTime.Now;
			});

            // The recentre is queued right after the publish call returns, whether or not its
            // success or failure callback has run.
            RunOnUiThread(() =>
            {
                // Only real bearings feed the filter, so a fix without one keeps the previous
                // smoothed heading.
                if (newLocation.HasBearing)
                {
                    Singleton.driver.bearingFilter.NewRawBearing(newLocation.Bearing);
                }
                // The map follows each location update with the smoothed bearing, not the raw one.
                CenterMap(newLocation.Latitude, newLocation.Longitude, Singleton.driver.bearingFilter.Bearing, defaultZoomLevel);
            });
        }

        /// <summary>
        /// Turns an on-job failure status into an alert on the UI thread. Each group of statuses
        /// has its own title and code.
        /// </summary>
        void ShowGoOnlineAvailabilityReason(OnOffJobStatus reason)
        {
            RunOnUiThread(() =>
            {
                switch (reason)
                {
                    case OnOffJobStatus.failAppNotSupported:
                        ShowAlert("App is not supported", "The version of this App is no longer supported. Please update it. (CMA304)", null);
                        break;
                    case OnOffJobStatus.failNetworkError:
                    case OnOffJobStatus.failTimeouted:
                        ShowAlert("Couldn't Move to On Job", "Could not reach our servers. Check your internet connection. (CMA310)", null);
                        break;
                    case OnOffJobStatus.failHTTPComm:
                    case OnOffJobStatus.failParsingResult:
                        ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (CMA315)", null);
                        break;
                    case OnOffJobStatus.success:
                    default:
                        // success shares this branch with default, so any value outside the listed
                        // failures produces the Internal Error alert with the value in its text.
                        ShowAlert("Internal Error", $"OnJob returned an unexpected value ({reason}). (CMA319)", null);
                        break;
                };
            });

        }
        /// <summary>
        /// Turns an off-job failure status into an alert. It is passed to offJob as the failure
        /// callback in GoOffline.
        /// </summary>
        void ShowGoOfflineAvailabilityReason(OnOffJobStatus reason)
        {
            RunOnUiThread(() =>
            {
                switch (reason)
                {
                    case OnOffJobStatus.failNetworkError:
                    case OnOffJobStatus.failTimeouted:
                        ShowAlert("Couldn't Move to Off Job", "Could not reach our servers. Check your internet connection. (OnA109)", null);
                        break;
                    case OnOffJobStatus.failHTTPComm:
                    case OnOffJobStatus.failParsingResult:
                        ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (OnA114)", null);
                        break;
                    case OnOffJobStatus.success:
                    default:
                        // Same catch-all as in ShowGoOnlineAvailabilityReason, with the off-job
                        // code.
                        ShowAlert("Internal Error", $"OffJob returned an unexpected value ({reason}). (OnA118)", null);
                        break;
                };
            });

        }

        /// <summary>
        /// The 3 s location publish timer, owned by StartTimer and StopTimer.
        /// </summary>
        System.Timers.Timer timer;
        /// <summary>
        /// Time of the last successful publish. MinValue means "publish on the next tick".
        /// </summary>
        DateTime publishedLocationAt = DateTime.MinValue;

        /// <summary>
        /// Each tick checks whether 3 minutes have passed since the last successful publish and, if
        /// so, publishes MyLocation. Driving further, a publish from a real location change pushes
        /// the next timed publish back by 3 minutes.
        /// </summary>
        void StartTimer()
        {
			// AutoReset is false and the handler restarts the timer itself, so a slow tick never
			// overlaps the next. The interval is 3 s.
			timer = new System.Timers.Timer(3000);
			timer.AutoReset = false;
			timer.Elapsed += (object sender, ElapsedEventArgs e) => {
                Taldero.Diagnostic.Debug("OnLineActivity: Timer");
				// Republishes only when no successful publish has happened for more than 3
				// minutes. A failure resets publishedLocationAt to MinValue, so the next tick
				// retries at once.
				if ((DateTime.Now - publishedLocationAt).TotalMinutes > 3)
				{
					Taldero.Diagnostic.Debug("Will publish driver location");
					try
					{

						// The catch keeps an exception, such as one from having no fix yet, from
						// skipping the timer.Start below, which would end the loop.
						UpdateDriverLocation(MyLocation);
					}
					catch (Exception ex)
					{
						Taldero.Diagnostic.Debug("Got Exception while updating driver location: " + ex);
						TalderoLogger.Critical("Map", "Got Exception while updating driver location: " + ex);
					}
				}


                // Restarting goes through the field; after StopTimer sets it to null, a tick
                // already in flight throws here.
                timer.Start();
            };
            timer.Start();
        }

        /// <summary>
        /// Stops and disposes the timer before clearing the field. The null-conditional calls make
        /// a second StopTimer harmless.
        /// </summary>
        void StopTimer() {
			Taldero.Diagnostic.Debug("StopTimer");
			timer?.Stop();
            timer?.Dispose();
            timer = null;
        }

        void TalderoNotificationCenter_OnIncomingCall()
        {
		}

        /// <summary>
        /// Base hook: hides the centre-on-me button, as the location button's click does after
        /// recentring.
        /// </summary>
        public override void hideCenterButton() {
            locationBtn.Visibility = ViewStates.Gone;
            
        }

        /// <summary>
        /// Base hook: shows the centre-on-me button again.
        /// </summary>
        public override void showCenterButton() {
            locationBtn.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// On real movement, re-evaluates which parking holders and airports are in range, then
        /// publishes the new position.
        /// </summary>
        private void OnlineActivity_LocationUpdated(object sender, LocationUpdatedEventArgs e)
        {
            
            // Only real movement updates the holder enablement and publishes the location.
            if (LocationHasChanged(e.Location))
            {
                CheckUpdateButtonLocations(e.Location);
                // A successful publish here sets publishedLocationAt, so while the driver keeps
                // moving the 3 s loop rarely publishes on its own.
                UpdateDriverLocation(e.Location);
            }
        }

        /// <summary>
        /// Sets the flag before leaving, so OnPause does not start the stay-alive service for this
        /// screen change.
        /// </summary>
        void OpenPrearangedTrips()
        {
            isMenuItemClick = true;
            RestartActivity(typeof(PrearangedTripsActivity));
        }

        /// <summary>
        /// Airport selected by the last CheckUpdateButtonLocations for the busy/slow row. It keeps
        /// its last value when the row is hidden, and updateStatus reads it.
        /// </summary>
        AirportStatus statusUpdate;

        /// <summary>
        /// Two passes over the same location. The first enables or disables each parking holder and
        /// picks updateHolder. The second finds an airport-wide area from the server list, whose
        /// busy/slow row shows only when no holder matched.
        /// </summary>
        void CheckUpdateButtonLocations(Location location)
        {
            // Cleared first, so a driver who has left every radius ends up with no holder for the
            // Update button.
            updateHolder = null;
            // Only the first four slots of holders are filled (by SetupUI); the loop bound must
            // match, since slots 4 to 9 stay null and would throw on holder.lat.
            for (int i = 0; i < 4; i++)
            {
                var holder = holders[i];

                // The provider name is irrelevant here; only the coordinates are used by
                // DistanceTo, which returns metres.
                Location locationA = new Location("");
                locationA.Latitude = holder.lat;
                locationA.Longitude = holder.lng;

                // Inclusive test. For example, a driver 350 m from a centre with radius 400 is in
                // range, and one exactly 400 m away is also in range.
                if (location.DistanceTo(locationA) <= holder.radius)
                {
                    holder.setCanUpdate(true);

                    // When the driver is inside more than one radius, the first holder in array
                    // order wins. JFK and JFK SHO share the same coordinates and radius, so JFK
                    // always takes precedence over JFK SHO.
                    if (updateHolder == null)
                    {
                        updateHolder = holder;
                    }

                }
                else {
                    // Out-of-range holders ignore taps, because their click handlers check
                    // canUpdate.
                    holder.setCanUpdate(false);
                }

            }

            // Skipped until setData has stored the first server list, so the busy/slow row keeps
            // its layout visibility until then.
            if (airports != null && airports.Length > 0)
            {
                // Stays null when the driver is inside no airport radius, which hides the row
                // below.
                AirportStatus currentAirport = null;
                for (int i = 0; i < airports.Length; i++)
                {
                    Location locationA = new Location("");
                    locationA.Latitude = airports[i].lat;
                    locationA.Longitude = airports[i].lng;

                    // Later matches overwrite earlier ones, so the last airport in server order
                    // whose radius contains the driver becomes currentAirport.
                    if (location.DistanceTo(locationA) <= airports[i].radius)
                    {
                        currentAirport = airports[i];
                    }
                }

                var tvAirportName = FindViewById<TextView>(Resource.Id.tvAirportName);
                var btnBusy = FindViewById(Resource.Id.btnBusy);
                var btnSlow = FindViewById(Resource.Id.btnSlow);

                // The airport-wide busy/slow row is shown only when no parking holder is in range,
                // so the two update paths never appear together.
                if (currentAirport != null && updateHolder == null)
                {
                    // Stored for the busy and slow buttons, which send their status for this
                    // airport's id.
                    statusUpdate = currentAirport;

                    tvAirportName.Visibility = ViewStates.Visible;
                    btnBusy.Visibility = ViewStates.Visible;
                    btnSlow.Visibility = ViewStates.Visible;

                    tvAirportName = FindViewById<TextView>(Resource.Id.tvAirportName);
                    tvAirportName.Text = currentAirport.name;
                    btnBusy = FindViewById(Resource.Id.btnBusy);
                    btnSlow = FindViewById(Resource.Id.btnSlow);
                }
                else {
                    // Hidden when no airport matches or when a parking holder took precedence.
                    tvAirportName.Visibility = ViewStates.Gone;
                    btnBusy.Visibility = ViewStates.Gone;
                    btnSlow.Visibility = ViewStates.Gone;
                }


                

            }
        }

        /// <summary>
        /// Sends an airport-wide status with speed "med" for the airport picked by
        /// CheckUpdateButtonLocations. It does nothing when no airport has been selected yet.
        /// </summary>
        void updateStatus(int status) {
            if (statusUpdate != null)
            {
                // The overlay is hidden by whichever callback runs.
                ShowLoadingOverlay("Please wait", "Updating...");

                // updateAirportStatus multiplies by 10, so Busy (5) is sent as 50 and Slow (10) as
                // 100, which are the status values that setData maps to pins.
                updateAirportStatus(statusUpdate.id, "med", status,
                    (reason) => //failure
                    {
                        HideLoadingOverlay(null);
                    },
                    (TalderoCommReturn<AirportStatusResponse> data) => //success
                    {
                        HideLoadingOverlay(null);
                    });
            }
        }



        /// <summary>
        /// Any off-job event pauses the time count. Only an off-job started by this screen's logout
        /// button moves to OfflineActivity.
        /// </summary>
        void TalderoNotificationCenter_OnDriverOffJob()
        {
            PauseOnlineStopwatch();
            // Off-job events from elsewhere leave the driver on this screen with the stopwatch
            // paused.
            if (isGoingOffline)
            {
                HideLoadingOverlay(() =>
                {
                    RestartActivity(typeof(OfflineActivity));
                });
            }
        }

        /// <summary>
        /// Ticks every 10 s, updating the time label and checking the upcoming trip.
        /// </summary>
        TalderoTimer onlineTimeStopwatch;
        /// <summary>
        /// Start of the current on-job session.
        /// </summary>
        DateTime onlineStartTimestamp;
        /// <summary>
        /// Length of the current session as of the last tick.
        /// </summary>
        TimeSpan currentTimeOnline;

        /// <summary>
        /// Sum of completed sessions; it is added to the current one for display.
        /// </summary>
        TimeSpan totalTimeOnline = TimeSpan.Zero;
        /// <summary>
        /// Ends a session: its last measured length moves into the total and the stopwatch stops
        /// ticking.
        /// </summary>
        void PauseOnlineStopwatch()
        {
            // Adds the last measured session, which may be up to 10 s behind the real elapsed
            // time.
            totalTimeOnline += currentTimeOnline;
            currentTimeOnline = TimeSpan.Zero;
            // Null-conditional, so an off-job event before the stopwatch exists does not throw.
            onlineTimeStopwatch?.Pause();
        }

        /// <summary>
        /// Starts a new session on the existing stopwatch. OnDriverOnJob calls it only when
        /// onlineTimeStopwatch is set.
        /// </summary>
        void ContinueOnlineStopwatch()
        {
            // A new session start; currentTimeOnline is recomputed from it on the next tick.
            onlineStartTimestamp =  DateTime.Now;
            onlineTimeStopwatch.Start();
        }

        /// <summary>
        /// Starts counting from zero and creates the 10 s stopwatch. For example, 1 h 20 min done
        /// earlier plus 15 min now shows "1:35".
        /// </summary>
        void StartOnlineStopwatch()
        {
            onlineStartTimestamp = DateTime.Now;
            // A new count starts with no current session. totalTimeOnline is not reset here.
            currentTimeOnline = TimeSpan.Zero;
            Action onlineTimeTimerAction = () =>
            {
                // Time for the current on-job session only. Completed sessions are stored in
                // totalTimeOnline by PauseOnlineStopwatch.
                currentTimeOnline = DateTime.Now - onlineStartTimestamp;
                RunOnUiThread(() =>
                {
                    // The span is turned into a DateTime to format it as hours and minutes, so it
                    // wraps after 24 hours. For example, 25 h 5 min shows "1:05".
                    txtOnlineTime.Text = new DateTime((currentTimeOnline + totalTimeOnline).Ticks).ToString("H:mm");
                });

                // The 10 s tick also drives the upcoming-trip countdown and its reminders.
                laterRideCheck();

            };

            // The label reads 0:00 until the first tick.
            RunOnUiThread(() =>
                          {
                              txtOnlineTime.Text = "0:00";
                              viewOnlineTime.Visibility = ViewStates.Visible;
                          });
            // A new stopwatch replaces the field, so a start after an earlier one drops the old
            // reference.
            onlineTimeStopwatch = new TalderoTimer(10000, onlineTimeTimerAction);
            onlineTimeStopwatch.Start();
        }

        /// <summary>
        /// Starts the stopwatch if this is the first on-job event, otherwise resumes it. Then
        /// restores the button elevations.
        /// </summary>
        void TalderoNotificationCenter_OnDriverOnJob()
        {
            if (onlineTimeStopwatch == null)
            {
                StartOnlineStopwatch();
            }
            else
            {
                ContinueOnlineStopwatch();
            }

            // Elevation is view work, so it is posted to the UI thread.
            RunOnUiThread(() =>
                          {
                locationBtn.Elevation = defaultButtonsElevation;
                trafficBtn.Elevation = defaultButtonsElevation;
            });
        }

        /// <summary>
        /// Id of the ride request being shown. An empty value means a new request may open the
        /// accept screen.
        /// </summary>
        String requestedRideId = "";
        /// <summary>
        /// Lock object for requestedRideId, shared by OnRideRequest and PrepareForAppear.
        /// </summary>
        Object syncObject = new Object();

        /// <summary>
        /// Turns the first ride request into an intent for AcceptPassengerRequestActivity. Requests
        /// that arrive while one is pending are ignored.
        /// </summary>
        void TalderoNotificationCenter_OnRideRequest(Object obj)
        {
            // The payload is expected to be a TalderoRideRequest.
            Communication.PubSub.TalderoRideRequest rideRequest = obj as Communication.PubSub.TalderoRideRequest;
            if (rideRequest == null) {
                // Any other payload type is a programming error here, so it throws instead of
                // being ignored.
                throw new InvalidCastException($"Unexpected type on OnlineActivity.OnRideRequest {obj.GetType()}");
            }

            // A quick unlocked check first, then the same check is repeated inside the lock. Only
            // the first request to set requestedRideId opens the accept screen; later ones are
            // dropped until PrepareForAppear clears it.
            if (!requestedRideId.Equals("")) { 
                return; 
            }

            lock (syncObject) {
                if (!requestedRideId.Equals(""))
                {
                    return;
                }
                else {
                    requestedRideId = rideRequest.rideId;
                }
            }

            // The intent is built and started on the UI thread, after the gate is claimed.
            RunOnUiThread(() =>
            {
                // Set before leaving, so OnPause does not start the stay-alive service while the
                // request screen is open.
                isOnRideRequest = true;
                StopStayAliveService();
                Taldero.Diagnostic.Debug("Need to find a way to pass ride request to Accept Passenger Request");

                // The extra keys are case-sensitive strings; the receiving activity finds a value
                // only under the exact key written here.
                Android.Content.Intent incomingTripActivity = new Android.Content.Intent(this, typeof(AcceptPassengerRequestActivity));
                incomingTripActivity.PutExtra("RideId", rideRequest.rideId);
                incomingTripActivity.PutExtra("durationSeconds", rideRequest.durationSeconds);
                incomingTripActivity.PutExtra("bonus", rideRequest.bonus);
                 Android.Util.Log.Debug("bonus onlineact", "bonus value: " + rideRequest.bonus);
                incomingTripActivity.PutExtra("PickupAddress", rideRequest.pickupAddress);
                incomingTripActivity.PutExtra("PickupLatitude", rideRequest.pickupLatitude);
                incomingTripActivity.PutExtra("PickupLongitude", rideRequest.pickupLongitude);
                incomingTripActivity.PutExtra("WheelchairAccessible", rideRequest.wheelchairAcessible);
                incomingTripActivity.PutExtra("CostEstimate", rideRequest.costEstimate);
                incomingTripActivity.PutExtra("MeterEstimate", rideRequest.metersEstimate);
                incomingTripActivity.PutExtra("SecondsEstimate", rideRequest.secondsEstimate);
                incomingTripActivity.PutExtra("HasLapDog", rideRequest.hasLapDog);
                incomingTripActivity.PutExtra("NoteToDriver", rideRequest.note);
                // The fare type is passed as its string form.
                incomingTripActivity.PutExtra("FareType", rideRequest.fareType.GetString());
                incomingTripActivity.PutExtra("DropoffAddress", rideRequest.dropoffAddress);
				incomingTripActivity.PutExtra("doorman", rideRequest.doorman);
				incomingTripActivity.PutExtra("toAirport", rideRequest.toAirport);


                // Reference extras are sent only for the flight-number and accommodation types;
                // the receiver gets no such extras for other types.
                if (rideRequest.pickupReferenceType == PR.flightNumber || rideRequest.pickupReferenceType == PR.accomodationName)
                {
                    incomingTripActivity.PutExtra("ReferenceType", rideRequest.pickupReferenceType.ToString());
                    incomingTripActivity.PutExtra("ReferenceAddress", rideRequest.pickupReferenceAddress);
                    incomingTripActivity.PutExtra("Reference1", rideRequest.pickupReference1);
                    incomingTripActivity.PutExtra("Reference2", rideRequest.pickupReference2);
                }


                // Starts the accept screen. requestedRideId stays set until PrepareForAppear
                // clears it on the next appear.
                RestartActivity(incomingTripActivity);

            });




        }
        /// <summary>
        /// Shows a trip-completed alert. It names the fare when the payload carries fare info, and
        /// otherwise uses the default text.
        /// </summary>
        void TalderoNotificationCenter_OnTripEndedExternally(Object obj)
        {
            // Any payload that is not TalderoRideEnded gives null and the default message.
            Communication.PubSub.TalderoRideEnded rideEnded = obj as Communication.PubSub.TalderoRideEnded;
            var msg = "Payment has being received.";
            if (rideEnded != null && rideEnded.fareInfo!=null)
            {
                // grandFare.Value throws if grandFare is null even when fareInfo is set. "F2"
                // formats the fare with two decimals, for example 12.5 becomes "12.50".
                msg = $"Payment of ${rideEnded.fareInfo.grandFare.Value.ToString("F2")} received.";
            }

			// The alert is shown on the UI thread because this handler can be called from
			// elsewhere.
			RunOnUiThread(() =>
                          {
				ShowAlert("Trip Completed", msg, null);
                                });
        }

        /// <summary>
        /// Toggles on each news tick so events are fetched every other time; true makes the first
        /// tick fetch them.
        /// </summary>
        bool getToday = true;
        /// <summary>
        /// Fetches news texts and report markers near the last published location. It restarts the
        /// 5 s rotation from the first item and redraws the markers.
        /// </summary>
        void getNewsReports() {

            System.Console.WriteLine("get news started");

            // An empty or null user id is sent as an empty string.
            var driverId = "";
            if (!String.IsNullOrEmpty(Model.TalderoDataStore.userId))
            {
                driverId = Model.TalderoDataStore.userId;
            }


            // No fix yet (a driver going online before one arrives): the news timer asks again.
            if (TalderoLocationManager.LastPublishedLocation == null)
                return;
            // A failure is only logged, leaving the current news and markers in place.
            Singleton.driver.rideManager.getReportsNews(driverId, TalderoLocationManager.LastPublishedLocation.Latitude,TalderoLocationManager.LastPublishedLocation.Longitude, (reason) =>
            {

                System.Console.WriteLine("get news failed " + reason);
            }, (TalderoCommReturn<ReportsResponse> success) =>
            {
                System.Console.WriteLine("get news success");

                // The rotation restarts at item 0 with the new list, so the first item is not
                // skipped on the next 5 s tick.
                stopChangeNewsTimer();
                lastPosition = 0;
                news = success.data.news;
                startChangeNewsTimer();

                // The text and markers are view work, so they run on the UI thread.
                RunOnUiThread(() =>
                {

                    TextView tvNew = FindViewById<TextView>(Resource.Id.newsText);


                    // Shows the first item at once, without waiting 5 s for the rotation.
                    if (news.Count > 0)
                    {
                        tvNew.Text = news[0];
                    }
                    else
                    {
                        tvNew.Text = "";
                    }

                    // Old markers are cleared first, so reports the server no longer returns
                    // disappear from the map.
                    removeReportMarkers();
                    foreach (var rep in success.data.reports)
                    {

                        System.Console.Write("report: " + rep.id);
                        AddReportMarker(rep.id, new LatLng(rep.lat, rep.lng));

                    }

                });

            });

        }
        /// <summary>
        /// Index of the news item shown; advanced by the rotation timer.
        /// </summary>
        int lastPosition = 0;
        /// <summary>
        /// Index of the event shown; advanced by the same timer.
        /// </summary>
        int lastPositionEvents = 0;
        /// <summary>
        /// Latest news list; replaced on each successful fetch and null before the first.
        /// </summary>
        IList<string> news;
        /// <summary>
        /// Latest event list; replaced by getTodayNews.
        /// </summary>
        IList<TalderoEvents> events;

        /// <summary>
        /// 30 s poll for news, events and pickups.
        /// </summary>
        System.Timers.Timer newsTimer;
        /// <summary>
        /// 5 s rotation of the news and event texts.
        /// </summary>
        System.Timers.Timer changeNewsTimer;

        /// <summary>
        /// Same self-recreating pattern as the airport timer. Each tick fetches pickups and news,
        /// fetches events every other tick, and then replaces itself.
        /// </summary>
        void startNewsTimer() {
            if (newsTimer != null)
            {
                newsTimer.Close();
                newsTimer = null;
            }
            newsTimer = new System.Timers.Timer();

            newsTimer.Interval = 30000; //in mili seconds
            newsTimer.Elapsed += delegate (object sender, ElapsedEventArgs e) {

                // Events are refreshed on every other 30 s tick (once a minute), while news and
                // pickups are refreshed every tick.
                if (getToday)
                {
                    getTodayNews();
                }

                // The pickup tab colour is refreshed every 30 s.
                RequestAvailablePickups();

                // Flipped after the check. For example, ticks 1, 3, 5 fetch events and ticks 2, 4
                // do not.
                getToday = !getToday;

                // Fetching news also restarts the rotation timer.
                getNewsReports();
                newsTimer.Close();
                newsTimer = null;
                startNewsTimer();

            };
            newsTimer.Start();
        }

        /// <summary>
        /// Colours the pickup tab: yellow when the driver has their own pickups, green when open
        /// offers exist, white otherwise. On failure the colour stays as it was.
        /// </summary>
        void RequestAvailablePickups() {

            // The request is made for the ride-later list, but the first check reads myPickups
            // from the data store.
            Singleton.driver.rideManager.getRideLaterList(Model.TalderoDataStore.userId,
                (reason) =>
                {

            }, (rideList) =>
                {
                    // The driver's own accepted pickups (yellow) take priority over open offers in
                    // the list (green).
                    if (TalderoDataStore.myPickups.Length >0)
                    {

                        RunOnUiThread(() => {
                            lnPickup.SetBackgroundColor(Android.Graphics.Color.Yellow);
                        });
                    }
                    else if (rideList.rides.Length >0)
                    {
                        RunOnUiThread(() => {
                            lnPickup.SetBackgroundColor(Android.Graphics.Color.Green);
                        });
                    }
                    else {
                        RunOnUiThread(() => {
                            lnPickup.SetBackgroundColor(Android.Graphics.Color.White);
                        });
                    }
               
				});

        }

        /// <summary>
        /// Fetches today's events near the last published location and shows the first event's
        /// name. A failure is only logged.
        /// </summary>
        void getTodayNews()
        {

            var driverId = "";
            if (!String.IsNullOrEmpty(Model.TalderoDataStore.userId))
            {
                driverId = Model.TalderoDataStore.userId;
            }

            if (TalderoLocationManager.LastPublishedLocation == null)
                return;
            // Uses the last published location, like getNewsReports.
            Singleton.driver.rideManager.getTodayEvents(driverId, TalderoLocationManager.LastPublishedLocation.Latitude, TalderoLocationManager.LastPublishedLocation.Longitude, (reason) =>
            {
                System.Console.WriteLine("get events failed " + reason);
            }, (TalderoCommReturn<EventsResponse> success) =>
            {
                // The index resets, but the rotation timer is not restarted, so the next 5 s tick
                // can move to item 1 soon after the first is shown.
                lastPositionEvents = 0;
                events = success.data.events;


                // The first event's name is shown at once, or the text is cleared when there are
                // none.
                RunOnUiThread(() =>
                {
                    TextView tvNew = FindViewById<TextView>(Resource.Id.newsEventsText);

                    if (events.Count > 0)
                    {
                        tvNew.Text = events[lastPositionEvents].Name;

                    }
                    else
                    {
                        tvNew.Text = "";
                    }
                });

            });
        }

        /// <summary>
        /// Stops the 30 s poll. It is used by OnPause and by the hail button before an immediate
        /// refresh.
        /// </summary>
        void stopNewsTimer()
        {
            if (newsTimer != null)
            {
                newsTimer.Close();
                newsTimer = null;
            }
        }

        /// <summary>
        /// Both rotations restart from item 0 each time the timer is recreated.
        /// </summary>
        void startChangeNewsTimer()
        {

            if (changeNewsTimer != null)
            {
                changeNewsTimer.Close();
                changeNewsTimer = null;
            }
            // Resetting here, as well as in getNewsReports, keeps the event rotation aligned with
            // a new news list.
            lastPosition = 0;

            lastPositionEvents = 0;

            changeNewsTimer = new System.Timers.Timer();

            // 5000 ms, so each item stays for 5 s.
            changeNewsTimer.Interval = 5000; //in mili seconds
            changeNewsTimer.Elapsed += delegate (object sender, ElapsedEventArgs e) {
                // Advances cyclically. With 3 items, the positions run 1, 2, 0, 1 and so on; an
                // empty or null list stays at 0.
                if (news != null && lastPosition < news.Count - 1)
                {
                    lastPosition++;
                }
                else
                {
                    lastPosition = 0;
                }

                if (events != null && lastPositionEvents < events.Count - 1)
                {
                    lastPositionEvents++;
                }
                else
                {
                    lastPositionEvents = 0;
                }

                // The texts are read and written on the UI thread, while the indices above are
                // advanced on the timer thread.
                RunOnUiThread(() =>
                {

                    if (news != null && news.Count > 0)
                    {
                        // The list can be replaced between the index step and this UI run, so an
                        // index from the old list may overrun the new one. The catch restarts at
                        // 0.
                        try
                        {
                            TextView tvNew = FindViewById<TextView>(Resource.Id.newsText);
                            tvNew.Text = news[lastPosition];
                        }
                        catch (ArgumentOutOfRangeException exception)
                        {
                            lastPosition = 0;

                            TextView tvNew = FindViewById<TextView>(Resource.Id.newsText);
                            tvNew.Text = news[lastPosition];
                        }
                    }
                    else
                    {
                        TextView tvNew = FindViewById<TextView>(Resource.Id.newsText);
                        tvNew.Text = "";
                    }

                    // Same treatment as news, for the event names.
                    if (events != null && events.Count > 0)
                    {
                        try
                        {
                            TextView tvNew = FindViewById<TextView>(Resource.Id.newsEventsText);
                            tvNew.Text = events[lastPositionEvents].Name;
                        }
                        catch (ArgumentOutOfRangeException exception)
                        {
                            lastPositionEvents = 0;

                            TextView tvNew = FindViewById<TextView>(Resource.Id.newsEventsText);
                            tvNew.Text = events[lastPositionEvents].Name;
                        }
                    }
                    else
                    {
                        TextView tvNew = FindViewById<TextView>(Resource.Id.newsEventsText);
                        tvNew.Text = "";
                    }



                });
            };
            changeNewsTimer.Start();


        }

        /// <summary>
        /// Used when a new news list arrives, so the rotation restarts from a known state.
        /// </summary>
        void stopChangeNewsTimer()
        {
            if (changeNewsTimer != null)
            {
                changeNewsTimer.Close();
                changeNewsTimer = null;
            }
        }

        /// <summary>
        /// Fetches the driver's own later rides. On success it runs laterRideCheck, which reads
        /// TalderoDataStore.myPickups rather than the returned list; a failure changes nothing.
        /// </summary>
        void getDriverLaterRides() {

            Singleton.driver.rideManager.getDriverRideLaterList(Model.TalderoDataStore.userId,
                (failure) =>
                {
               

            },
            (rideList) =>
            {
                laterRideCheck();
            });
        }

		/// <summary>
		/// Minutes left until the first pickup.
		/// </summary>
		TextView timerView;
        TextView pickupAddress;
        TextView startTime;
        


		/// <summary>
		/// Start button; visible only in the last 5 minutes.
		/// </summary>
		View startBtn;
        View upcomingTrip;
        /// <summary>
        /// Stops the 30- and 5-minute reminders from firing on every 10 s tick within the same
        /// minute.
        /// </summary>
        bool notificationSent = false;
        /// <summary>
        /// Shows the upcoming-trip panel for the driver's first pickup. It runs from OnResume,
        /// after later rides load, and on each 10 s stopwatch tick, so its UI work is posted to the
        /// UI thread.
        /// </summary>
        void laterRideCheck() {
            // With no pickups, the last branch hides the panel and the start button.
            if (TalderoDataStore.myPickups.Length > 0)
            {
                RunOnUiThread(() =>
                {
                    lnPickup.SetBackgroundColor(Android.Graphics.Color.Yellow);
                });

                // Only the first entry in myPickups is tracked; its order comes from the data
                // store.
                var pickup = TalderoDataStore.myPickups[0];
                // Truncated toward zero. For example, 30 min 50 s gives 30, and a pickup 30 s in
                // the past gives 0.
                var minutes = (int)(pickup.estPickupDate - DateTime.Now).TotalMinutes;

                // With 10 s ticks, the same minute value repeats about six times. notificationSent
                // fires the reminder once; it is re-armed at 29 and at 4 or less so the next
                // threshold can fire.
                if (minutes == 30)
                {
                    if (!notificationSent)
                    {
                        sendLocalNotification(3);
                    }
                    notificationSent = true;
                }
                else if (minutes == 29)
                {
                    notificationSent = false;
                }
                else if (minutes == 5)
                {
                    if (!notificationSent)
                    {
                        sendLocalNotification(2);
                    }
                    notificationSent = true;
                }
                else if (minutes <= 4)
                {
                    notificationSent = false;
                }

                // For example, 12 minutes ahead shows the panel with the start button hidden, 3
                // minutes shows it too, and 45 minutes hides the panel.
                if (minutes <= 30 )
                {
                    

                    RunOnUiThread(() =>
                                  {
                        // A pickup time already passed can show a negative value, such as "-2min".
                        timerView.Text = $"{minutes}min";
                        pickupAddress.Text = pickup.pickupAddress ?? "";
                        // "h:mmtt" gives 12-hour time, for example "3:05PM", which is lower-cased
                        // to "3:05pm" in an English culture.
                        startTime.Text = pickup.estPickupDate.ToString("h:mmtt").ToLower();

                        startBtn.Visibility = ViewStates.Gone;

                        upcomingTrip.Visibility = ViewStates.Visible;

                        // The start button appears only in the last 5 minutes, including once the
                        // pickup time has passed.
                        if (minutes<= 5)
                        {
                            startBtn.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            startBtn.Visibility = ViewStates.Gone;
                        }

                                  });
                }
                else
                {

                    // More than 30 minutes away: both the panel and the start button are hidden.
                    RunOnUiThread(() =>
                                  {
                        upcomingTrip.Visibility = ViewStates.Gone;
                        startBtn.Visibility = ViewStates.Gone;
                                  });

                }
            }
            else
            {
                // No pickups: the same hiding as above.
                RunOnUiThread(() =>
                              {
                    upcomingTrip.Visibility = ViewStates.Gone;
                    startBtn.Visibility = ViewStates.Gone;
                              });
            }
        }

        /// <summary>
        /// Accepts the driver's first pickup, the same one laterRideCheck shows. Success moves to
        /// TripStartedActivity; each failure shows an alert that restarts this screen.
        /// </summary>
        void AcceptRide() {
            if (TalderoDataStore.myPickups.Length > 0)
            {
                // Reading the first entry only after checking Length keeps an empty array from
                // being indexed.
                var pickup = TalderoDataStore.myPickups[0];

                // The overlay is hidden by both callbacks before any navigation or alert.
                ShowLoadingOverlay("Working....", "Accepting the ride");
                try
                {
                    // Called before acceptRide, presumably to mark the ride as being accepted. The
                    // outer catch only covers exceptions thrown synchronously (it hides the
                    // overlay), not failures reported through callbacks.
                    Singleton.driver.rideManager.willAcceptRide(pickup.rideId);

                    // Sends the driver id, the current fix, the ride id and the merchant name from
                    // the data store.
                    Singleton.driver.rideManager.acceptRide(Model.TalderoDataStore.userId,
                                                                    MyLocation.Latitude, MyLocation.Longitude,
                                                                    pickup.rideId, Model.TalderoDataStore.rideMerchantName, reason =>
                    {

                        Taldero.Diagnostic.Debug("failed accepting ride");
                        HideLoadingOverlay(() =>
                        {
                            Taldero.Diagnostic.Debug("Hfailed accepting ride");
                            try
                            {
                                switch (reason)
                                {
			                        // Every branch restarts OnlineActivity when its alert is
			                        // dismissed, so the screen reloads with fresh state.
			                        case AcceptRideRequestStatus.failWrongRideId:
			                        	ShowAlert("Could not Accept the trip",
			                        			  $"Sorry! Another Taldero Driver took the Ride!",
			                        			  () => { RestartActivity(typeof(OnlineActivity)); });
			                        	break;
			                        case AcceptRideRequestStatus.failNetworkError:
			                        case AcceptRideRequestStatus.failTimeouted:
			                        	ShowAlert("Couldn't Accept the Ride",
			                        			  $"Could not reach our servers. Check your internet connection. (APRVC059)",
			                        			  () => { RestartActivity(typeof(OnlineActivity)); });
			                        	break;
			                        case AcceptRideRequestStatus.failHTTPComm:
			                        case AcceptRideRequestStatus.failParsingResult:
			                        	ShowAlert("Communication Error",
			                        			  $"Could not talk to our servers. Please Try again. (APRVC063)",
			                        			  () => { RestartActivity(typeof(OnlineActivity)); });
			                        	break;
			                        // success shares the default branch, so any status outside the
			                        // listed failures produces the Internal Error alert with the
			                        // value in its text.
			                        case AcceptRideRequestStatus.success:
			                        default:
			                        	ShowAlert("Internal Error",
			                        			  $"Accept a Ride returned an unexpected value ({reason}). (APRVC066)",
			                        			  () => { RestartActivity(typeof(OnlineActivity)); });
			                        	break;
			                    }
                            }
                            catch (Exception ex)
                            {
                                // An exception while choosing or showing the alert is only logged;
                                // the overlay is already hidden.
                                Taldero.Diagnostic.Debug("Exception while accepting ride " + ex);
                            }

                        });
                    },
                                                            () =>
					{
						// Navigation waits for the overlay to hide.
						HideLoadingOverlay(() =>
						{
							isOnRideRequest = true;
							StopStayAliveService();
							Taldero.Diagnostic.Debug("HAccepted ride");
							// isOnRideRequest keeps OnPause from starting the stay-alive service
							// while switching to the trip screen.
							RestartActivity(typeof(driver.v2.Droid.Activities.MainInterface.TripStartedActivity));

						});

						Taldero.Diagnostic.Debug("Accepted ride");
					});
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown while starting the calls reach this catch. It hides
                    // the overlay without an alert, leaving the driver on this screen.
                    Taldero.Diagnostic.Debug("Error while confirming passenger request " + ex);
                    HideLoadingOverlay();
                }



            }


            
        }


    }
}
