/*
 * Finishes registration after the phone code is entered. The typed code must equal
 * NewDriverDataStore.otp, and the TLC driver info must already be loaded. The fields collected on
 * earlier steps are then sent to RegisterTLCDriver. When that succeeds, the new user id is stored,
 * the saved profile picture is uploaded if there is one, and the flow moves on to
 * AddPaymentInfoActivity with "mode" set to "register".
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Model;

namespace driver.v2.Droid.Activities.Authentication.Register
{
    /// <summary>
    /// Registration step 2: checks the code sent to the phone (NewDriverDataStore.otp), registers
    /// the driver, uploads the profile picture and goes on to the payout details in register mode.
    /// </summary>
    [Activity(Label = "VerifyNumberActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class VerifyNumberActivity : BaseActivity
    {
        EditText codeField;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.verify_number);

            codeField = FindViewById<EditText>(Resource.Id.codeField);
            FindViewById<View>(Resource.Id.btnVerify).Click += (sender, e) => Verify();
        }

        void Verify()
        {
            // While no code has been stored, every entry is rejected. Otherwise the trimmed input
            // must match exactly, so " 1234 " matches a stored "1234".
            if (NewDriverDataStore.otp == null || codeField.Text.Trim() != NewDriverDataStore.otp)
            {
                ShowAlert("Invalid Code", "The code does not match the one we sent you.");
                return;
            }
            // Registration sends NewDriverDataStore.driverInfo, so it is blocked until that info
            // reports Loaded.
            if (NewDriverDataStore.driverInfoState != Taldero.Common.LoadState.Loaded)
            {
                ShowAlert("License not found", "Your TLC license could not be checked. Please go back and check it.");
                return;
            }

            ShowLoadingOverlay("Please Wait ...", "Creating your account");
            Singleton.driver.userManager.RegisterTLCDriver(NewDriverDataStore.email, NewDriverDataStore.password,
                NewDriverDataStore.firstName, NewDriverDataStore.lastName, null, "+1", NewDriverDataStore.phoneNumber,
                NewDriverDataStore.driverInfo,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't create account", $"Registering returned {reason}. Please try again.")),
                info =>
                {
                    // Stored before the picture upload so that later registration screens have the
                    // new driver's id even if the upload fails.
                    NewDriverDataStore.driverId = info.userId;
                    if (NewDriverDataStore.profilePicture == null)
                    {
                        HideLoadingOverlay(GoToPaymentInfo);
                        return;
                    }
                    // Both callbacks lead to GoToPaymentInfo, so a failed picture upload neither
                    // stops nor reports anything, and the account stays created.
                    Singleton.driver.userManager.updateDriverPicture(info.userId, NewDriverDataStore.profilePicture,
                        reason => HideLoadingOverlay(GoToPaymentInfo),
                        () => HideLoadingOverlay(GoToPaymentInfo));
                });
        }

        void GoToPaymentInfo()
        {
            var intent = new Intent(this, typeof(AddPaymentInfoActivity));
            intent.PutExtra("mode", "register");
            RestartActivity(intent);
        }
    }
}
