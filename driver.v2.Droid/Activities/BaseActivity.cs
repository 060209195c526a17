/*
 * Gives every screen a common base that binds to the call service, reacts to driving and
 * not-driving notifications by making the window untouchable or touchable again, and shows alerts,
 * yes/no prompts and stacked loading overlays. The lifecycle callbacks keep an isInForeground
 * flag, and the driving handlers read it. OnCreate and OnDestroy add and remove the notification
 * handlers and the service binding as a pair. When the service connects during a live call, the
 * screen is restarted as the incoming-call or call screen, and MoveToNextScreen picks the next
 * screen from the ride status. A global layout listener works out whether the soft keyboard is
 * shown, and the scroll helpers use that.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using Calligraphy.Xamarin;
using Communication.PubSub;
using driver.v2.Droid.Activities.Base;
using driver.v2.Droid.Activities.VoiceCall;
using driver.v2.Droid.CustomViews;
using driver.v2.Droid.Services;
using Model;
using Ride = Model.Ride;
using Utilities;
using Taldero;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace driver.v2.Droid.Activities
{
    /// <summary>
    /// The activity is itself the service-connection callback passed to BindService and the global
    /// layout listener registered in OnCreate, so both sets of callbacks arrive on this instance.
    /// </summary>
    public class BaseActivity : AppCompatActivity, IServiceConnection, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Set only when the service connects and cleared when it disconnects, so it is null until
        /// then and GetSinchServiceInterface can return null.
        /// </summary>
        private SinchServiceInterface mSinchServiceInterface = null;
        /// <summary>
        /// While true, OnBackPressed swallows the back key; EnableBack and DisableBack toggle it.
        /// </summary>
        private bool disableBack;
        /// <summary>
        /// Starts true, is cleared in OnPause and OnStop and set again in OnResume and OnRestart.
        /// </summary>
        private bool isInForeground = true;

        private bool softKeyboardVisible;
        /// <summary>
        /// Written only from OnGlobalLayout; the event fires only when the value actually changes,
        /// so repeated layout passes with the keyboard in the same state raise nothing.
        /// </summary>
        protected bool SoftKeyboardVisible
        {
            get
            {
                return this.softKeyboardVisible;
            }

            private set
            {
                if (this.softKeyboardVisible != value)
                {
                    this.softKeyboardVisible = value;
                    this.SoftKeyboardVisibleChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        protected event EventHandler<EventArgs> SoftKeyboardVisibleChanged;

        //Everytime accessing a new activity we need to trigger this
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Diagnostic.Debug(GetType().Name + ": OnCreate was called.");

            //Set Calligraphy Style to app
            CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder()
                                          .SetDefaultFontPath("Avenir-Medium.ttf")
                                          .SetFontAttrId(Resource.Attribute.calligraphy_tt_fontPath)
                                          .Build());


            // Calligraphy's default font is configured before base.OnCreate so views inflated from
            // here on pick it up.
            base.OnCreate(savedInstanceState);
            // Bound on the application context so the binding is not tied to this screen's
            // context; OnDestroy unbinds it.
            ApplicationContext.BindService(new Intent(this, typeof(SinchService)), this, Bind.AutoCreate);

            // These handlers are added on every OnCreate and removed in OnDestroy.
            TalderoNotificationCenter.OnDriving += TalderoNotificationCenter_OnDriving;
            TalderoNotificationCenter.OnNotDriving += TalderoNotificationCenter_OnNotDriving;

            // The window's content frame; its layout listener runs on every layout pass and drives
            // SoftKeyboardVisible.
            View activityContainer = FindViewById(Android.Resource.Id.Content);
            activityContainer.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            this.Window.SetFlags(
                    Android.Views.WindowManagerFlags.KeepScreenOn,
                    Android.Views.WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Window flags and toasts must be changed on the UI thread, hence RunOnUiThread.
        /// </summary>
        private void TalderoNotificationCenter_OnDriving()
        {
            // isInForeground is false between OnPause/OnStop and OnResume/OnRestart, so a screen in the
            // background ignores driving changes and does not lock its window.
            if (!this.isInForeground)
            {
                return;
            }

            this.RunOnUiThread(() =>
            {
                this.DisableActivity(showToast: true, toastMessage: "Driving");
            });

        }

        private void TalderoNotificationCenter_OnNotDriving()
        {
            if (!this.isInForeground)
            {
                return;
            }

            this.RunOnUiThread(() =>
            {
                this.EnableActivity(showToast: true, toastMessage: "Not Driving");
            });
        }

        private void CheckIsDriving()
        {
        }

        /// <summary>
        /// Reverses DisableActivity by clearing NotTouchable so touches reach the window again.
        /// </summary>
        protected void EnableActivity(bool showToast, string toastMessage)
        {
            this.Window.ClearFlags(Android.Views.WindowManagerFlags.NotTouchable);

            if (showToast)
            {
                Toast.MakeText(this, toastMessage, ToastLength.Short).Show();
            }
        }

        protected void DisableActivity(bool showToast, string toastMessage)
        {

            // With NotTouchable set, the window receives no touch events until EnableActivity
            // clears the flag.
            this.Window.SetFlags(Android.Views.WindowManagerFlags.NotTouchable, Android.Views.WindowManagerFlags.NotTouchable);

            if (showToast)
            {
                Toast.MakeText(this, toastMessage, ToastLength.Short).Show();
            }
        }

        protected override void AttachBaseContext(Context @base)
        {
            // Wrapping the base context here, before any inflation, lets Calligraphy apply the
            // font path to text views.
            base.AttachBaseContext(CalligraphyContextWrapper.Wrap(@base));
        }


        protected override void OnPause()
        {
            // Cleared before the base call so driving notifications arriving while pausing are
            // ignored.
            isInForeground = false;
            Diagnostic.Debug(GetType().Name + ": OnPause was called.");
            TalderoActivityHandler.OnPause(this);
            base.OnPause();

        }
        protected override void OnResume()
        {
            isInForeground = true;
            Diagnostic.Debug(GetType().Name + ": OnResume was called.");
            // Removing before adding keeps a single subscription even though OnResume runs many
            // times; removing a handler that was never added does nothing.
            TalderoNotificationCenter.OnNotificationReceived -= TalderoNotificationCenter_OnNotificationReceived;
            TalderoNotificationCenter.OnNotificationReceived += TalderoNotificationCenter_OnNotificationReceived;
            TalderoActivityHandler.OnResume(this);

            base.OnResume();

            CheckIsDriving();

            // Compared by type name; while the stay-alive service runs, the first other screen
            // (but a call screen) is sent on through MoveToNextScreen, once, so the screen it
            // leads to is not sent on again.
            if(this.GetType().Name != nameof(OnlineActivity) && !(this is IncomingCallScreenActivity) && !(this is CallScreenActivity))
            {
                // The flag is cleared before navigating so the screen reached next does not
                // redirect again in its own OnResume.
                if(Singleton.StayAliveServiceRunning)
                {
                    Singleton.StayAliveServiceRunning = false;
                    MoveToNextScreen(typeof(OnlineActivity));
                }
            }
        }

        protected override void OnStop()
        {            
            // OnStop follows OnPause, so the flag is already false; it is set again here as well.
            isInForeground = false;
            Diagnostic.Debug(GetType().Name + ": OnStop was called.");
            base.OnStop();
        }

        protected override void OnRestart()
        {
            // Set before base.OnRestart; OnResume follows and sets it again.
            isInForeground = true;
            Diagnostic.Debug(GetType().Name + ": OnRestart was called.");
            base.OnRestart();

            CheckIsDriving();
        }

        protected override void OnDestroy()
        {
            Diagnostic.Debug(GetType().Name + "OnDestroy was called.");
            // The notification center's events are static, so these handlers must be removed or a
            // destroyed screen would keep receiving notifications and stay referenced.
            TalderoNotificationCenter.OnDriving -= TalderoNotificationCenter_OnDriving;
            TalderoNotificationCenter.OnNotDriving -= TalderoNotificationCenter_OnNotDriving;
            TalderoNotificationCenter.OnNotificationReceived -= TalderoNotificationCenter_OnNotificationReceived;
            // Pairs with the BindService call in OnCreate on the same application context.
            ApplicationContext.UnbindService(this);
            base.OnDestroy();
        }

        /**
        *	Interface methods we need to implement
        */
        public void OnServiceConnected(ComponentName componentName, IBinder iBinder)
        {

            // Matches on the last dot-separated part, so both "SinchService" and
            // ".Services.SinchService" pass; other services bound to this callback are ignored.
            if ("SinchService".Equals(componentName.ShortClassName.Split('.').Last()))
            {
                mSinchServiceInterface = (SinchServiceInterface)iBinder;

                var currentCall = mSinchServiceInterface.GetCurrentCall();
                // With no current call, no screen is restarted and only the OnServiceConnected
                // hook runs.
                if (currentCall != null)
                {
                    //We are using a single instance
                    //We have a call or we are calling
                    //Restart all activities in case we need to redirect to call's screens
                    Diagnostic.Debug(string.Format("Call is at state {0}", currentCall.State));

                    if (currentCall.State == TalderoVoIPCall.CallState.Incoming)
                    {
                        // The call screen is also excluded so a call that has already been
                        // answered there is not sent back to the incoming screen.
                        if (!(this is IncomingCallScreenActivity)
                            && !(this is CallScreenActivity))
                        {
                            // RestartActivity uses ClearTop and NewTask, so an existing instance
                            // in the stack is brought forward with the screens above it cleared.
                            RestartActivity(typeof(IncomingCallScreenActivity));
                        }
                    }
                    else if (currentCall.State == TalderoVoIPCall.CallState.Outgoing)
                    {
                        if (!(this is CallScreenActivity))
                        {
                            RestartActivity(typeof(CallScreenActivity));
                        }
                    }
                    else
                    {
                        /*
                         * Establish or connecting call.
                         * "Progressing" nad "establishing" are meant as synonyms.
                         */
                        switch (currentCall.State)
                        {
                            // Initiating, ringing, established and ongoing calls all belong on the
                            // call screen.
                            case TalderoVoIPCall.CallState.Initiating:
                            case TalderoVoIPCall.CallState.Ringing:
                            case TalderoVoIPCall.CallState.Established:
                            case TalderoVoIPCall.CallState.Ongoing:
                                if (!(this is CallScreenActivity))
                                {
                                    RestartActivity(typeof(CallScreenActivity));
                                }
                                break;
                            default:
                                //Ended or Ending states are ignored
                                break;
                        }

                    }
                }

                // Runs after any redirect, whether or not a call exists, so subclasses get the
                // hook on every connect.
                this.OnServiceConnected();
            }
        }

        public void OnServiceDisconnected(ComponentName componentName)
        {
            if ("SinchService".Equals(componentName.ShortClassName.Split('.').Last()))
            {
                mSinchServiceInterface = null;
                OnServiceDisconnected();
            }
        }

        /// <summary>
        /// Starts the client only for a logged-in, verified driver on a job, and only when it is
        /// not started and IsVoIPOnly holds. It goes through GetSinchServiceInterface, which is
        /// already set because this runs right after the binder is stored.
        /// </summary>
        protected virtual void OnServiceConnected()
        {
            if (TalderoDataStore.isLogged && TalderoDataStore.isVerified && TalderoDataStore.onJob)
            {
                var sinchServiceInterface = GetSinchServiceInterface();

                if (!sinchServiceInterface.IsStarted() && this.IsVoIPOnly)
                {
                    sinchServiceInterface.StartClient(TalderoDataStore.userId);
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses; the field is already null when it runs.
        /// </summary>
        protected virtual void OnServiceDisconnected()
        {

        }

        protected virtual SinchServiceInterface GetSinchServiceInterface()
        {
            return mSinchServiceInterface;
        }


        /// <summary>
        /// A null or non-TalderoNotification payload is ignored.
        /// </summary>
        private void TalderoNotificationCenter_OnNotificationReceived(object obj)
        {
            var notification = obj as TalderoNotification;
            if (notification != null)
            {
                ShowAlert(notification.notificationTitle, notification.notificationText);
            }
        }

        /// <summary>
        /// Thread id 1 is treated as the UI thread; from any other thread the call reposts itself
        /// through RunOnUiThread, where the check then passes. Exceptions from the callback or from
        /// building the dialog are logged and swallowed, so a failure means no dialog and no crash.
        /// </summary>
        protected void ShowAlert(string title, string message, Action callBack = null)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != 1)
            {
                this.RunOnUiThread(() => ShowAlert(title, message, callBack));

                return;
            }

            try
            {
                AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    try
                    {
                        callBack?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Diagnostic.Debug(string.Format("ShowAlert.callback got unhandled exception {0}", e));
                    }
                });

                Dialog alert = dialog.Create();
                // Back key and outside touches cannot dismiss the dialog, so OK is the only way
                // out and the callback always gets its chance to run.
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);
                alert.Show();
            }
            catch (Exception e)
            {
                Diagnostic.Debug(string.Format("ShowAlert got unhandled exception {0}", e));
            }


        }

        /// <summary>
        /// Same threading and error handling as ShowAlert, with two buttons whose labels default to
        /// "Yes" and "No"; each callback's exceptions are caught separately.
        /// </summary>
        protected void ShowYesNoAlert(string title, string message, Action callBackPositive = null, 
                                      Action callBackNegative = null, string textPositive = "Yes", string textNegative = "No")
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId != 1)
            {
                this.RunOnUiThread(() => ShowYesNoAlert(title, message, callBackPositive, callBackNegative, textPositive, textNegative));

                return;
            }

            try
            {
                AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetPositiveButton(textPositive, (senderAlert, args) =>
                {
                    try
                    {
                        callBackPositive?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Diagnostic.Debug(string.Format("ShowYesNoAlert.callBackPositive got unhandled exception {0}", e));
                    }
                });
                dialog.SetNegativeButton(textNegative, (senderAlert, args) =>
                {
                    try
                    {
                        callBackNegative?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Diagnostic.Debug(string.Format("ShowYesNoAlert.callBackNegative got unhandled exception {0}", e));
                    }
                });

                Dialog alert = dialog.Create();
                // Not cancelable, so one of the two buttons must be pressed.
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);
                alert.Show();
            }
            catch (Exception e)
            {
                Diagnostic.Debug(string.Format("ShowYesNoAlert got unhandled exception {0}", e));
            }
        }

        protected void ShowNotImplementedAlert()
        {
            ShowAlert("Oops", "Functionality Not Yet Implemented");
        }

        /// <summary>
        /// A new overlay pushes the current one onto the stack without dismissing it, so overlays
        /// nest and the older one stays shown beneath.
        /// </summary>
        protected void ShowLoadingOverlay(string title, string message)
        {
            this.RunOnUiThread(() =>
            {
                ProgressDialog loadingOverlay = new ProgressDialog(this);
                loadingOverlay.Indeterminate = true;
                loadingOverlay.SetCancelable(false);
                loadingOverlay.SetTitle(title);
                loadingOverlay.SetMessage(message);

                if (currentProgressDialog != null)
                {
                    onGoingProgressDialogs.Push(currentProgressDialog);
                }

                currentProgressDialog = loadingOverlay;
                loadingOverlay.Show();
            });

        }

        /// <summary>
        /// Static, so the stack and current overlay are shared by all screens; an overlay shown by
        /// one screen can be hidden by another.
        /// </summary>
        static Stack<ProgressDialog> onGoingProgressDialogs = new Stack<ProgressDialog>();
        static ProgressDialog currentProgressDialog = null;

        /// <summary>
        /// Dismisses the current overlay and makes the previous one current again. Example: show A,
        /// show B gives stack [A] and current B; one hide dismisses B and makes A current; a second
        /// hide dismisses A, the pop fails and current becomes null.
        /// </summary>
        protected void HideLoadingOverlay(Action action = null)
        {
            this.RunOnUiThread(() =>
            {
                if(currentProgressDialog != null)
                {

                    currentProgressDialog.Dismiss();
                }

                if (onGoingProgressDialogs.TryPop(out currentProgressDialog) == false)
                {
                    currentProgressDialog = null;
                }

                // Runs on the UI thread after the dismissal, even when no overlay was showing.
                action?.Invoke();
            });
        }

        public void EnableBack()
        {
            this.disableBack = false;
        }

        public void DisableBack()
        {
            this.disableBack = true;
        }

        public override void OnBackPressed()
        {
            if (disableBack == false)
            {
                base.OnBackPressed();
            }
        }

        public void RestartActivity(Type type)
        {
            var intent = new Intent(this, type);
            RestartActivity(intent);
        }

        /// <summary>
        /// The notification handler is removed first so the screen being left stops showing alerts;
        /// OnResume of the target screen subscribes its own.
        /// </summary>
        public void RestartActivity(Intent intent)
        {
            TalderoNotificationCenter.OnNotificationReceived -= TalderoNotificationCenter_OnNotificationReceived;
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            StartActivity(intent);
        }

        /// <summary>
        /// Plain start with no flags; unlike RestartActivity it leaves the back stack and the
        /// notification handler as they are.
        /// </summary>
        public void openActivity(Type type)
        {
            var intent = new Intent(this, type);
            StartActivity(intent);
        }

        /// <summary>
        /// True whenever the telephony service lookup does not yield a TelephonyManager, including
        /// when it returns null.
        /// </summary>
        public bool IsVoIPOnly 
        {
            get
            {
                return !(BaseContext.GetSystemService(Context.TelephonyService) is Android.Telephony.TelephonyManager);
            }
            
        }

        /// <summary>
        /// Off the job the default screen always opens. On the job the ride status decides:
        /// OnDemand opens the default, Assigned and Picked open TripStartedActivity, and Arrived
        /// opens OnTripActivity.
        /// </summary>
        public void MoveToNextScreen(Type defaultActivity)
        {
            if (TalderoDataStore.onJob)
            {
                switch (Singleton.driver.rideManager.rideStatus)
                {
                    case Ride.RideStatus.OnDemand:
                        RestartActivity(defaultActivity);
                        break;
                    case Ride.RideStatus.Assigned:
                        RestartActivity(typeof(MainInterface.TripStartedActivity));
                        break;
                    case Ride.RideStatus.Picked:
                        RestartActivity(typeof(MainInterface.TripStartedActivity));
                        break;
                    case Ride.RideStatus.Arrived:
                        RestartActivity(typeof(MainInterface.OnTripActivity));
                        break;
                    default:
                        // Any other status shows an alert and navigates nowhere.
                        ShowAlert("Unknown ride status", string.Format("Returned an unknown ride status ({0})", Singleton.driver.rideManager.rideStatus));
                        break;
                }
            }
            else
            {
                RestartActivity(defaultActivity);
            }
        }

        protected void ShowSoftKeyboardForEditText(EditText edittext)
        {
            // Focus is requested first so the input method has a focused view to attach to.
            edittext.RequestFocus();
            var inputMethodManager = Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager.ShowSoftInput(edittext, ShowFlags.Forced);
            inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);  
        }

        /// <summary>
        /// Same steps as the EditText overload, for the custom input view.
        /// </summary>
        protected void ShowSoftKeyboardForEditText(TalderoTextInput talderoTextInput)
        {
            talderoTextInput.RequestFocus();
            var inputMethodManager = Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
            inputMethodManager.ShowSoftInput(talderoTextInput, ShowFlags.Forced);
            inputMethodManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

        }

        protected void HideSoftKeyboard(Android.App.Activity activity)
        {
            var inputMethodManager = Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
            var view = activity.CurrentFocus;
            // With nothing focused, a new view stands in so HideSoftInputFromWindow and ClearFocus
            // still have a target.
            if (view == null)
            {
                view = new View(activity);
            }

            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
            view.ClearFocus();
        }

        /**
         *  OnGlobalLayoutListener
         */
        public void OnGlobalLayout()
        {
            View activityContainer = FindViewById(Android.Resource.Id.Content);
            // Height taken from the root by things outside the content frame. Example: root 1920
            // and content 1200 give 720, above 100, so the keyboard counts as shown; content 1850
            // gives 70, so it does not.
            int keypadHeight = activityContainer.RootView.Height - activityContainer.Height;

            this.SoftKeyboardVisible = (keypadHeight > 100);
        }

        /**
         *  Smooth Scroll To End
         */
        protected void SheduleScrollDown(ScrollView scrollView)
        {
            // With the keyboard up, scroll now; otherwise wait for the next scroll change and
            // scroll once then.
            if (this.SoftKeyboardVisible)
            {
                ScrollDown(scrollView);
            }
            else
            {
                scrollView.ScrollChange += ScrollView_ScrollChange;
            }
        }
        private void ScrollView_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            var scrollView = sender as ScrollView;
            // The handler removes itself so it fires only once per SheduleScrollDown call.
            scrollView.ScrollChange -= ScrollView_ScrollChange;
            ScrollDown(scrollView);
        }
        private void ScrollDown(ScrollView scrollView)
        {
            // ScrollView clamps its scroll position, so scrolling by the whole child height ends
            // at the bottom.
            var bottom = scrollView.GetChildAt(0).Height;
            scrollView.ScrollBy(0, bottom);
        }
    }
}
