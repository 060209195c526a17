/*
 * Edits the signed-in driver's profile through three independent actions. The name fields are
 * prefilled from TalderoDataStore and saved with updateDriverProfile. The password is changed
 * through chageDriverPassword. Tapping the round picture opens the gallery, and a successful pick
 * is uploaded right away through updateDriverPicture, with no separate save step. Every action
 * shows a loading overlay that the request's callback hides again.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DE.Hdodenhof.CircleImageView;
using driver.v2.Droid.Activities.Base;
using Model;
using Utilities;

namespace driver.v2.Droid.Activities.Menu.EditProfile
{
    /// <summary>
    /// The driver's profile: name (updateDriverProfile), password (chageDriverPassword) and
    /// picture (updateDriverPicture, chosen from the gallery).
    /// </summary>
    [Activity(Label = "EditProfileActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditProfileActivity : BaseActivity
    {
        /// <summary>
        /// Request code handed to PickPicture and checked in OnActivityResult, so only this
        /// screen's gallery reply triggers an upload.
        /// </summary>
        const int PickImageId = 1000;

        CircleImageView pictureView;
        EditText firstNameField, lastNameField, oldPasswordField, newPasswordField;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.edit_profile);

            pictureView = FindViewById<CircleImageView>(Resource.Id.profilePictureImageView);
            firstNameField = FindViewById<EditText>(Resource.Id.firstNameField);
            lastNameField = FindViewById<EditText>(Resource.Id.lastNameField);
            oldPasswordField = FindViewById<EditText>(Resource.Id.oldPasswordField);
            newPasswordField = FindViewById<EditText>(Resource.Id.passwordField);

            firstNameField.Text = TalderoDataStore.firstName;
            lastNameField.Text = TalderoDataStore.lastName;
            // The stored picture is decoded only when its state is Loaded. In any other state the
            // view keeps its layout default.
            if (TalderoDataStore.profilePictureState == Taldero.Common.LoadState.Loaded)
            {
                var bytes = TalderoDataStore.profilePicture;
                pictureView.SetImageBitmap(BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length));
            }

            pictureView.Click += (sender, e) => this.PickPicture(PickImageId);
            FindViewById<View>(Resource.Id.btnSaveProfile).Click += (sender, e) => SaveProfile();
            FindViewById<View>(Resource.Id.btnChangePassword).Click += (sender, e) => ChangePassword();
        }

        void SaveProfile()
        {
            if (firstNameField.Text.Trim() == "" || lastNameField.Text.Trim() == "")
            {
                ShowAlert("Error", "Must provide first and last name");
                return;
            }
            // The keys are the form field names the update takes. The license number, license type
            // and wheelchair flag are resent from TalderoDataStore unchanged, because this screen
            // has no fields for them. The flag is sent as "Yes" or "No".
            var parms = new Dictionary<string, string>();
            parms["user_id"] = TalderoDataStore.userId;
            parms["user_name"] = firstNameField.Text.Trim();
            parms["last_name"] = lastNameField.Text.Trim();
            parms["driver_license"] = TalderoDataStore.extraDriverLicense;
            parms["driver_license_type"] = TalderoDataStore.extraDriverLicenseType.GetString();
            parms["driver_accessible"] = TalderoDataStore.isWheelchairTrained ? "Yes" : "No";

            ShowLoadingOverlay("Working...", "Saving your profile");
            Singleton.driver.userManager.updateDriverProfile(parms,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't save profile", $"Saving the profile returned {reason}.")),
                () => HideLoadingOverlay(() => ShowAlert("Profile saved", "Your profile was updated.")));
        }

        void ChangePassword()
        {
            // Only the new password is tested, and only after trimming. Both passwords are then
            // sent exactly as typed.
            if (newPasswordField.Text.Trim() == "")
            {
                ShowAlert("Error", "Must provide a password");
                return;
            }
            ShowLoadingOverlay("Working...", "Changing your password");
            Singleton.driver.userManager.chageDriverPassword(oldPasswordField.Text, newPasswordField.Text,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't change password", $"Changing the password returned {reason}.")),
                () => HideLoadingOverlay(() => ShowAlert("Password changed", "Your password was changed.")));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode != PickImageId || resultCode != Result.Ok || data == null)
            {
                return;
            }

            // The view shows the new picture before the upload finishes. If the upload fails, the
            // view keeps showing it even though the stored profile does not change.
            byte[] jpegPicture = this.ShowPickedPicture(data, pictureView);
            ShowLoadingOverlay("Working...", "Uploading picture");
            // This screen does not copy the uploaded bytes into TalderoDataStore.profilePicture.
            // Success just hides the overlay, with no alert.
            Singleton.driver.userManager.updateDriverPicture(TalderoDataStore.userId, jpegPicture,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't save picture", $"Uploading the picture returned {reason}.")),
                () => HideLoadingOverlay());
        }
    }
}
