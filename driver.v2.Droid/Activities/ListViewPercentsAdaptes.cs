/*
 * Supplies a list with eleven percent rows, 0 to 100 in steps of 10. It reuses row views through a
 * holder kept in each view's Tag, and shows the checked row in dark text and every other row in
 * grey.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using AndroidX.AppCompat.App;
using driver.v2.Droid.Services;
using Android.Views.InputMethods;
using driver.v2.Droid.CustomViews;
using Android.Graphics;

namespace driver.v2.Droid.Activities
{
    class ListViewPercentsAdaptes : BaseAdapter<int> 
    {
        /// <summary>
        /// The value is derived from the position: position 3 gives 30, and position 10 gives 100.
        /// </summary>
        public override int this[int position] => position * 10;

        public override int Count => 11;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            // A holder is made only when a row view is first inflated; recycled views reuse the
            // one in their Tag.
            if(view == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.basic_percent_list_item, parent, false);

                var txtValue = view.FindViewById<TextView>(Resource.Id.txtValue);

                view.Tag = new PercentRowHolder { TxtValue = txtValue};
            }

            var holder = (PercentRowHolder)view.Tag;
            holder.TxtValue.Text = String.Format("{0:0}", this[position]);

            // The parent is cast to ListView, so this adapter only works inside a ListView; the
            // colour follows its checked position.
            if (position == ((ListView)parent).CheckedItemPosition){
                holder.TxtValue.SetTextColor(Color.Rgb(3, 3, 3));
            }else{
                holder.TxtValue.SetTextColor(Color.Rgb(155, 155, 155));
            }

            return view;
        }


    }



    /// <summary>
    /// Derives from Java.Lang.Object because a view's Tag holds a Java object.
    /// </summary>
    internal class PercentRowHolder : Java.Lang.Object
    {
        public TextView TxtValue { get; set; }
        
    }


 

}
