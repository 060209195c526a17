/*
 * Pairs activity pauses with resumes, so that activities implementing IActivityTalderoExtended
 * learn when they stop or start being the shown one. OnPause records the pausing activity. When a
 * different activity resumes, OnResume calls PrepareForDisappear on the recorded one and then
 * PrepareForAppear on the new one. A pause and resume of the same activity calls neither.
 */
using Taldero.Common;

namespace driver.v2.Droid.Activities.Base
{
    public static class TalderoActivityHandler
    {
        /// <summary>
        /// Set by OnPause and never cleared. It is null until the first pause, so the first resume
        /// only calls PrepareForAppear.
        /// </summary>
        private static BaseActivity lastStopedActivity;

        public static void OnResume(BaseActivity activity)
        {
            if (lastStopedActivity != activity)
            {
                Taldero.Diagnostic.Debug(string.Format("Trying to dismiss {0}", lastStopedActivity));
                var lstopedActivity = lastStopedActivity as IActivityTalderoExtended;
                if (lstopedActivity != null)
                {
                    Taldero.Diagnostic.Debug(string.Format("{0}: Calling {1}", lastStopedActivity.GetType().Name, "PrepareForDisappear"));
                    lstopedActivity.PrepareForDisappear();
                }

                Taldero.Diagnostic.Debug(string.Format("Trying to present {0}", activity));
                var resumedActivity = activity as IActivityTalderoExtended;
                if (resumedActivity != null)
                {
                    Taldero.Diagnostic.Debug(string.Format("{0}: Calling {1}", activity.GetType().Name, "PrepareForAppear"));
                    resumedActivity.PrepareForAppear();
                }
            }
        }

        public static void OnPause(BaseActivity activity)
        {
            lastStopedActivity = activity;
        }
    }
}
