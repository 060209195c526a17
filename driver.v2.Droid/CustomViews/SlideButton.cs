/*
 * Provides a slide-to-confirm control: a SeekBar laid over a colored background and a label, which
 * raises OnSlideEnded once when the user drags the thumb past a threshold. Initialize inflates the
 * layout, wires the progress handlers and applies optional XML attributes. The public setters
 * later restyle the same child views.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Util;

namespace driver.v2.Droid.CustomViews
{
    internal class SlideButton : RelativeLayout
    {
        private TextView textView;
        private SeekBar seekBar;
        private View background;
        /// <summary>
        /// Holds the previous progress value between ProgressChanged events; inside the handler it
        /// briefly holds the size of the latest jump instead.
        /// </summary>
        private int difference;
        private int triggerPoint = 80;
        private bool triggered;

        /// <summary>
        /// This runtime constructor skips Initialize, so the child view fields stay null; the
        /// setters below null-check them before use.
        /// </summary>
        protected SlideButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public SlideButton(Context context) : base(context)
        {
            Initialize(context);
        }

        public SlideButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public delegate void SlideHandler();
        public event SlideHandler OnSlideEnded;

        private void Initialize(Context context, IAttributeSet attrs = null)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.slide_button, this, true);

            textView = FindViewById<TextView>(Resource.Id.textview);
            seekBar = FindViewById<SeekBar>(Resource.Id.seekbar);
            background = FindViewById<View>(Resource.Id.background);

            // Set up the sliding animation
            seekBar.ProgressChanged += (sender, e) =>
           {
               // Turns difference into the step since the last event. Going from 50 to 85 gives
               // 35, which is within the 40 limit and fires; a tap that jumps from 0 to 95 gives
               // 95 and does not fire.
               difference = e.Progress - difference;

               // triggered stops one drag from firing the event more than once; it is cleared only
               // when the touch ends.
               if (e.FromUser && e.Progress > triggerPoint && !triggered && difference <= 40)
               {
                   triggered = true;
                   OnSlideEnded?.Invoke();
               }
               difference = e.Progress;

               // The label fades as the thumb moves: with Max 100 and progress 25, the text alpha
               // becomes 0.75.
               float opacityChange = (float)e.Progress / seekBar.Max;

               textView.Alpha = 1 - opacityChange;
           };

            seekBar.StopTrackingTouch += (sender, e) =>
           {
               triggered = false;
               // Snaps the thumb back after every release, whether or not the event fired.
               seekBar.Progress = 0;
           };

            if (attrs != null)
            {
                TypedArray arr = context.ObtainStyledAttributes(attrs, Resource.Styleable.SlideButton, 0, 0);


                // Indices follow the attribute order of the SlideButton styleable. Absent values
                // fall back to a black background, white text, no text and the light thumb.
                Android.Graphics.Color colorBase = arr.GetColor(0, (int)Android.Graphics.Color.Black);
                Android.Graphics.Color textColor = arr.GetColor(3, (int)Android.Graphics.Color.White);
                string text = arr.GetString(2);
                bool usingDarkArrow = arr.GetBoolean(1, false);

                // Set background color of button.
                background.SetBackgroundColor(colorBase);

                // Set the text of the button
                textView.Text = text;

                // Set the text colour of the button
                textView.SetTextColor(textColor);

                // Decide which color arrow to use, black vs white.
                if (usingDarkArrow)
                {
                    seekBar.SetThumb(context.GetDrawable(Resource.Drawable.thumb_dark));
                }
                else
                {
                    seekBar.SetThumb(context.GetDrawable(Resource.Drawable.thumb));
                }

                arr.Recycle();
            }
        }

        public void SetText(string text)
        {
            if (textView != null)
            {
                textView.Text = text;
            }
        }

        public override void SetBackgroundColor(Android.Graphics.Color color)
        {
            if (background != null)
            {
                background.SetBackgroundColor(color);
            }
        }

        public void SetTextColor(Android.Graphics.Color color)
        {
            if (textView != null)
            {
                textView.SetTextColor(color);
            }
        }

        public void SetDarkArrow(bool darkArrow)
        {
            if (seekBar != null)
            {
                if (darkArrow)
                {
                    seekBar.SetThumb(seekBar.Context.GetDrawable(Resource.Drawable.thumb_dark));
                }
                else
                {
                    seekBar.SetThumb(seekBar.Context.GetDrawable(Resource.Drawable.thumb));
                }
            }
        }
    }
}
