/*
 * Takes a driver through password recovery in two separate button presses. The first sends the
 * e-mail in the field to checkDriverForPasswordRecovery. The second sends a stored e-mail, the
 * typed code and the new password to updateDriverPassword. Each request shows a loading overlay,
 * and the failure or success callback hides it before showing an alert. Only a successful password
 * change leaves the screen, restarting on LoginActivity once that alert is dismissed.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Model;

namespace driver.v2.Droid.Activities.Authentication.Login.Recover
{
    /// <summary>
    /// Forgotten password: the e-mail gets a recovery code (checkDriverForPasswordRecovery), then
    /// the code and a new password change it (updateDriverPassword) and the driver signs in again.
    /// </summary>
    [Activity(Label = "RecoverMainActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class RecoverMainActivity : BaseActivity
    {
        EditText emailField, codeField, passwordField;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.recover_main);

            emailField = FindViewById<EditText>(Resource.Id.emailField);
            codeField = FindViewById<EditText>(Resource.Id.codeField);
            passwordField = FindViewById<EditText>(Resource.Id.passwordField);
            FindViewById<View>(Resource.Id.btnSendCode).Click += (sender, e) => SendCode();
            FindViewById<View>(Resource.Id.btnChangePassword).Click += (sender, e) => ChangePassword();
        }

        void SendCode()
        {
            if (emailField.Text.Trim() == "")
            {
                ShowAlert("Error", "Must provide email address");
                return;
            }
            ShowLoadingOverlay("Please Wait ...", "Sending recovery code");
            Singleton.driver.userManager.checkDriverForPasswordRecovery(emailField.Text.Trim(),
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't recover password", $"Recovery returned {reason}. Please check the e-mail address.")),
                () => HideLoadingOverlay(() => ShowAlert("Code sent", "We sent a recovery code to your e-mail.")));
        }

        /// <summary>
        /// This screen never writes NewDriverDataStore.email. The change therefore targets the
        /// stored address, not whatever emailField holds now, and editing the field after sending
        /// the code has no effect here.
        /// </summary>
        void ChangePassword()
        {
            if (NewDriverDataStore.email == null)
            {
                ShowAlert("Error", "Ask for a recovery code first.");
                return;
            }
            // The emptiness test trims, but the password is sent as typed, so leading or trailing
            // spaces become part of it.
            if (passwordField.Text.Trim() == "")
            {
                ShowAlert("Error", "Must provide a password");
                return;
            }
            ShowLoadingOverlay("Please Wait ...", "Changing password");
            Singleton.driver.userManager.updateDriverPassword(NewDriverDataStore.email, codeField.Text.Trim(), passwordField.Text,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't change password", $"Changing the password returned {reason}.")),
                () => HideLoadingOverlay(() => ShowAlert("Password changed", "Please log in with your new password.", () => RestartActivity(typeof(LoginActivity)))));
        }
    }
}
