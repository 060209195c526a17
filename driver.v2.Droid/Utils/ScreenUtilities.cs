/*
 * Converts density-independent units to pixels and reads the screen height from the application
 * context, so neither needs an activity.
 */
using System;
using Android.App;
using Android.Content;

namespace driver.v2.Droid.Utils
{
    public static class ScreenUtilities
    {
        /// <summary>
        /// Density-independent pixels to pixels, rounded: 36 dp at density 3 gives 108 px.
        /// </summary>
        public static int DpToPx(Context context, float dp)
        {
            // Math.Round rounds halves to even: 2.5 dp at density 1 gives 2 px, while 3.5 gives 4.
            return (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);
        }

        public static int DpToPx(Context context, int dp)
        {
            return DpToPx(context, (float)dp);
        }

        public static int ScreenHeightPx()
        {
            return Application.Context.Resources.DisplayMetrics.HeightPixels;
        }
    }
}
