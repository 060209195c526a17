/*
 * Shows a dialog that lists a fixed set of tolls. The user taps a toll to highlight it, and
 * pressing OK passes the chosen Toll to a callback the caller supplies. The toll list is built
 * once in the constructor and shared with TollsAdapter. The adapter's item ids are row positions,
 * so a clicked row's id indexes straight back into that list. A manual button opens a numeric
 * prompt instead and passes a Toll named "Manual", holding the parsed value, to a second callback.
 * Both callbacks run only after the dialog has dismissed itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace driver.v2.Droid.Activities.MainInterface
{
    /// <summary>
    /// Data record for one toll: a code, a display name and an amount shown with a dollar sign.
    /// Manually entered tolls leave Code null.
    /// </summary>
    public class Toll
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public double Value { get; set; }
    }

    public class ChooseTollLocationDialog : Dialog
    {
        View btnOk;
        View btnCancel;
        View btnManual;
        ListView tollsListView;

        /// <summary>
        /// Filled in the constructor and not changed afterwards. Its order sets the positions that
        /// the adapter and the click handler both index into.
        /// </summary>
        List<Toll> tolls;
        Action<Toll> positiveButtonAction, manualButtonAction;
        /// <summary>
        /// The last tapped toll. It stays null until a row is clicked, and while it is null OK
        /// closes without calling back.
        /// </summary>
        Toll selectedToll;
        /// <summary>
        /// The row view currently drawn as selected, kept so that its text can be dimmed again when
        /// a different row is tapped.
        /// </summary>
        View selectedItem;

        /// <summary>
        /// Loading happens at construction, so the list already exists when OnCreate builds the
        /// adapter.
        /// </summary>
        public ChooseTollLocationDialog(Activity activity) : base(activity)
        {
            if (tolls == null)
                tolls = LoadTolls();
        }

        public void SetPositiveButtonAction(Action<Toll> action)
        {
            this.positiveButtonAction = action;
        }

        public void SetManualButtonAction(Action<Toll> action)
        {
            this.manualButtonAction = action;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The no-title feature has to be requested before SetContentView, because Android
            // rejects feature requests once content has been added.
            this.RequestWindowFeature((int)WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.list_dialog_layout);

            // Outlets are looked up first because the button and list setup below use those
            // fields.
            SetupOutlets();
            SetupButtons();
            SetupListView();
        }

        void SetupOutlets()
        {
            btnOk = FindViewById<View>(Resource.Id.btnOk);
            btnCancel = FindViewById<View>(Resource.Id.btnCancel);
            btnManual = FindViewById<View>(Resource.Id.btnManual);
            tollsListView = FindViewById<ListView>(Resource.Id.tollsListView);
        }

        void SetupButtons()
        {
            btnOk.Click += BtnOk_Click;
            btnCancel.Click += BtnCancel_Click;
            btnManual.Click += BtnManual_Click;
        }

        void SetupListView()
        {
            (tollsListView).Adapter = new TollsAdapter(tolls);
            tollsListView.ItemClick += TollsListView_ItemClick;
        }

        void TollsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Using e.Id as a list index works because TollsAdapter.GetItemId returns the row
            // position. For example, tapping the fourth row gives Id 3 and selects the fourth
            // toll.
            selectedToll = tolls[(int)e.Id];
            var currentItem = e.View;

            TextView txtName = currentItem.FindViewById<TextView>(Resource.Id.txtName);
            TextView txtValue = currentItem.FindViewById<TextView>(Resource.Id.txtValue);
            // The tapped row gets near-black text. The previous row, if it is a different view,
            // goes back to grey. These are the same two colours the adapter uses for checked and
            // unchecked rows.
            txtName.SetTextColor(Color.Rgb(3, 3, 3));
            txtValue.SetTextColor(Color.Rgb(3, 3, 3));

            if (selectedItem != null && selectedItem != currentItem)
            {
                TextView ctxtName = selectedItem.FindViewById<TextView>(Resource.Id.txtName);
                TextView ctxtValue = selectedItem.FindViewById<TextView>(Resource.Id.txtValue);
                ctxtName.SetTextColor(Color.Rgb(155, 155, 155));
                ctxtValue.SetTextColor(Color.Rgb(155, 155, 155));
            }
            selectedItem = currentItem;
        }


        /// <summary>
        /// The keyboard is limited to decimal digits. The prompt ignores back presses and taps
        /// outside, so it closes only through its Cancel or OK buttons.
        /// </summary>
        void BtnManual_Click(object sender, EventArgs e)
        {
            EditText inputField = new EditText(this.Context);
            AlertDialog.Builder builder = new AlertDialog.Builder(this.Context);
            builder.SetTitle("Enter Toll Value");
            inputField.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;

            builder.SetView(inputField);

            builder.SetNegativeButton("Cancel", (senderAlert, args) =>
            {
                return;
            });

            builder.SetPositiveButton("OK", (senderAlert, args) =>
            {
                var value_text = inputField.Text;

                // Commas become decimal points, and apostrophes, spaces and dollar signs are
                // removed, so "$1 2,50" becomes "12.50". A value with both marks, such as
                // "1,234.5", becomes "1.234.5" and fails to parse.
                value_text = value_text.Replace(",", ".");
                value_text = value_text.Replace("'", "");
                value_text = value_text.Replace(" ", "");
                value_text = value_text.Replace("$", "");

                // The invariant culture makes "." the decimal separator whatever the device
                // locale. Empty text also fails here and shows the error alert.
                if (double.TryParse(value_text, NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
                {
                    Toll toll = new Toll()
                    {
                        Name = "Manual",
                        Value = value
                    };

                    // The list dialog closes before the callback runs. If parsing fails it stays
                    // open, so the user can try again.
                    Dismiss();

                    if (manualButtonAction != null)
                        manualButtonAction(toll);
                }
                else
                {
                    AlertDialog.Builder errorBuilder = new AlertDialog.Builder(this.Context);
                    errorBuilder.SetTitle("Error");
                    errorBuilder.SetMessage("The value entered cannot be processed. Please check the value and try again.");
                    errorBuilder.SetPositiveButton("OK", (sa, aa) =>
                    {
                        return;
                    });
                    AlertDialog errorDialog = errorBuilder.Create();
                    errorDialog.Show();
                }
            });

            AlertDialog tollInput = builder.Create();
            tollInput.SetCancelable(false);
            tollInput.SetCanceledOnTouchOutside(false);
            tollInput.Show();
        }

        void BtnOk_Click(object sender, EventArgs e)
        {
            // OK always closes the dialog. The positive callback runs only when a row has been
            // tapped and a callback has been set.
            Dismiss();
            if (selectedToll != null)
            {
                if (positiveButtonAction != null)
                    positiveButtonAction(selectedToll);
            }

        }

        void BtnCancel_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Returns a new hard-coded list. Insertion order is both the display order and the index
        /// used by the click handler.
        /// </summary>
        List<Toll> LoadTolls()
        {
            var list = new List<Toll>();

            list.Add(new Toll() { Code = "QMT", Name = "Queens Midtown Tnl", Value = 6.12 });
            list.Add(new Toll() { Code = "RFKB", Name = "Triborough (RFK) Brdg", Value = 6.12 });
            list.Add(new Toll() { Code = "BBT", Name = "Brklyn Battery Tnl (Hugh L.C)", Value = 6.12 });
            list.Add(new Toll() { Code = "HTP", Name = "Holland Tnl - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "HT", Name = "Holland Tnl - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "LTP", Name = "Lincoln Tnl - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "LT", Name = "Lincoln Tnl - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "GWBP", Name = "GWB Brdg - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "GWB", Name = "GWB Brdg - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "BBP", Name = "Bayonne Brdg - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "BB", Name = "Bayonne Brdg - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "BWB", Name = "Bronx-Whitestone Brdg", Value = 6.12 });
            list.Add(new Toll() { Code = "VMB", Name = "Cross Bay Vet Brdg", Value = 2.29 });
            list.Add(new Toll() { Code = "GBP", Name = "Goethals Brdg - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "GB", Name = "Goethals Brdg - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "HHB", Name = "Henry Hudson Brdg", Value = 2.80 });
            list.Add(new Toll() { Code = "MPB", Name = "Marine Pkwy-Hodges Brdg", Value = 2.29 });
            list.Add(new Toll() { Code = "OCP", Name = "Outerbridge Crossing - Peak", Value = 12.50 });
            list.Add(new Toll() { Code = "OC", Name = "Outerbridge Crossing - Off Peak", Value = 10.50 });
            list.Add(new Toll() { Code = "TNB", Name = "Throgs Neck Brdg", Value = 6.12 });
            list.Add(new Toll() { Code = "VNB", Name = "Verrazano - Narrows Brdg", Value = 12.24 });

            return list;
        }
    }

    /// <summary>
    /// The adapter holds the same List instance that the dialog indexes, so positions agree between
    /// the two.
    /// </summary>
    class TollsAdapter : BaseAdapter<Toll>
    {
        List<Toll> Tolls;

        public TollsAdapter(List<Toll> tolls)
        {
            this.Tolls = tolls;
        }

        public override Toll this[int position]
        {
            get
            {
                return this.Tolls[position];
            }
        }

        public override int Count
        {
            get
            {
                return this.Tolls.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // Returning the position as the id is what lets the dialog's click handler treat e.Id
            // as a list index.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View row = convertView;
            // Only newly inflated rows look up their text views. The holder stored in Tag lets
            // recycled rows skip FindViewById.
            if (row == null)
            {
                row = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.toll_location_cell, parent, false);
                TextView txtName = row.FindViewById<TextView>(Resource.Id.txtName);
                TextView txtValue = row.FindViewById<TextView>(Resource.Id.txtValue);
                row.Tag = new ViewHolder() { txtName = txtName, txtValue = txtValue };
            }

            var holder = (ViewHolder)row.Tag;
            holder.txtName.Text = this.Tolls[position].Name;
            // Two decimals are always shown, for example 6.12 as "$6.12" and 12.5 as "$12.50".
            holder.txtValue.Text = string.Format("${0:0.00}", this.Tolls[position].Value);

            // Colours are set on every bind, so a recycled row never keeps the colour of the toll
            // it showed before.
            if (position == ((ListView)parent).CheckedItemPosition)
            {
                holder.txtName.SetTextColor(Color.Rgb(3, 3, 3));
                holder.txtValue.SetTextColor(Color.Rgb(3, 3, 3));
            }
            else
            {
                holder.txtName.SetTextColor(Color.Rgb(155, 155, 155));
                holder.txtValue.SetTextColor(Color.Rgb(155, 155, 155));
            }

            return row;
        }

    }

    /// <summary>
    /// Derives from Java.Lang.Object so that an instance can be stored in View.Tag.
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
        public TextView txtName { get; set; }
        public TextView txtValue { get; set; }
    }
}
