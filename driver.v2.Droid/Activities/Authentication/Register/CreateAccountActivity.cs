/*
 * Registration's first screen validates the sign-up fields, optionally takes a profile photo, and
 * checks with the server that the email and phone are still free. Each time the screen resumes, it
 * fetches areas and categories, and any failure there sends the user back to LoginActivity. A
 * picked image is re-encoded as a JPEG of at most about 1 MiB where possible, shown in the round
 * button and kept in NewDriverDataStore. Tapping Next validates on a pool thread, then runs the
 * server check on the UI thread. Only after the server accepts the email and phone are the field
 * values and the returned OTP copied into NewDriverDataStore, and the app moves on to
 * VerifyNumberActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Common;
using DE.Hdodenhof.CircleImageView;
using Model;
using Model.User;
using System;
using System.IO;
using System.Threading;
using Utilities;
using static Android.Graphics.BitmapFactory;

namespace driver.v2.Droid.Activities.Authentication.Register
{
    /// <summary>
    /// Registration step 1: checks the basic sign-up fields and a profile photo, stores them in
    /// NewDriverDataStore, then moves on to phone verification.
    /// </summary>
    [Activity(Label = "CreateAccountActivity", ScreenOrientation = ScreenOrientation.SensorPortrait )]
    public class CreateAccountActivity : BaseActivity
    {
        /// <summary>
        /// Request code passed to StartActivityForResult for the image picker. OnActivityResult
        /// acts only on results that carry this code.
        /// </summary>
        public static readonly int PickImageProfileId = 1000;

        CircleImageView profilePictureBtn;
        EditText firstNameField;
        EditText lastNamefield;
        EditText phoneNumberField;
        EditText emailField;
        EditText passwordField;
        EditText confirmPasswordField;
        EditText tlcLicenseField;
        ImageView nextBtn;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CreateAccount);
            // A new sign-up starts without the picture picked for an earlier one.
            NewDriverDataStore.profilePicture = null;

            SetupOutlets();
            SetupButtons();

            // The watcher reformats the number as it is typed, so the text read later may contain
            // spaces or dashes, not just digits.
            phoneNumberField.AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
        }

        /// <summary>
        /// Runs on every resume, not just once. Any failure sends the user back to the login
        /// screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // The first callback receives a failure status and the second runs on success. The
            // failure path is posted to the UI thread before it alerts. The success path only
            // writes a debug line, so this screen does not read the fetched data itself.
            Singleton.driver.userManager.getAreasAndCategories(reason =>
            {
                RunOnUiThread(() =>
                {
                    ShowGetAreasAndCategoriesReason(reason);
                });
            }, () =>
            {
                Taldero.Diagnostic.Debug("Good");
            });
        }

        void Next()
        {
            // FieldsAreValid has already shown the alert for the first bad field, so nothing more
            // is needed here.
            if (!FieldsAreValid())
            {
                return;
            }

            // CheckNewDriverInfo reads views and shows the loading overlay, so it must run on the
            // UI thread rather than the pool thread Next was called on.
            RunOnUiThread(CheckNewDriverInfo);
        }

        void SetupOutlets()
        {
            firstNameField = FindViewById<EditText>(Resource.Id.firstNameField);
            lastNamefield = FindViewById<EditText>(Resource.Id.lastNameField);
            phoneNumberField = FindViewById<EditText>(Resource.Id.phoneNumberField);
            emailField = FindViewById<EditText>(Resource.Id.emailField);
            passwordField = FindViewById<EditText>(Resource.Id.passwordField);
            confirmPasswordField = FindViewById<EditText>(Resource.Id.confirmPasswordField);
            tlcLicenseField = FindViewById<EditText>(Resource.Id.tlcField);
            profilePictureBtn = FindViewById<CircleImageView>(Resource.Id.btnProfilePicture);
            nextBtn = FindViewById<ImageView>(Resource.Id.floatingNext);
        }

        void SetupButtons()
        {
            // Next runs on a pool thread. The ShowAlert calls in FieldsAreValid are therefore made
            // from off the UI thread, and only CheckNewDriverInfo is marshalled back.
            nextBtn.Click += delegate
            {
                ThreadPool.QueueUserWorkItem(o => Next());
            };

            profilePictureBtn.Click += delegate
            {
                // This replaces the activity's own Intent property with the picker request.
                Intent = new Intent();
                Intent.SetType("image/*");
                Intent.SetAction(Intent.ActionGetContent);
                // The chooser wraps the request, but the result still comes back to
                // OnActivityResult under PickImageProfileId.
                StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageProfileId);
            };

        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A cancelled pick, another request code or a null Intent leaves both the shown
            // picture and NewDriverDataStore.profilePicture unchanged.
            if (requestCode == PickImageProfileId && resultCode == Result.Ok && data != null)
            {    
                Android.Net.Uri uri = data.Data;
                // The do-while always runs at least once, so this empty array is always replaced
                // before use.
                byte[] jpegPicture = new byte[0];
                int quality = 100;

                using (Bitmap picture = Android.Provider.MediaStore.Images.Media.GetBitmap(this.ContentResolver, uri))
                {

                    // The JPEG quality starts at 100 and halves each pass (100, 50, 25 … 1). The
                    // loop ends once the output is 1 MiB or smaller, or after quality 1.
                    do
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            picture.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                            stream.Flush();
                            jpegPicture = stream.ToArray();
                            // This is integer division, so 3 becomes 1 and then 1 becomes 0. The 0
                            // ends the loop after the quality-1 pass even if the JPEG is still
                            // over 1 MiB, and that last output is kept.
                            quality /= 2;
                        }
                    }
                    while (jpegPicture.Length > 1024 * 1024 && quality > 0);
                }

                // The preview is decoded from the compressed bytes, so it shows the same image
                // that is stored.
                using (Bitmap picture = DecodeByteArray(jpegPicture, 0, jpegPicture.Length))
                {
                    profilePictureBtn.SetImageBitmap(picture);
                    profilePictureBtn.SetPadding(0, 0, 0, 0);
                    profilePictureBtn.SetScaleType(ImageView.ScaleType.CenterCrop);
                    NewDriverDataStore.profilePicture = jpegPicture;
                }
            }
        }

        /// <summary>
        /// A field made only of spaces counts as empty. The email is then checked for format, and
        /// the password only has to be non-blank and exactly match its confirmation.
        /// </summary>
        bool FieldsAreValid()
        {
            // Trim(' ') strips only space characters. A name made of tabs or line breaks passes
            // this check.
            if (firstNameField.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide first name");
                return false;
            }
            if (lastNamefield.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide last name");
                return false;
            }
            if (phoneNumberField.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide mobile phone number");
                return false;
            }

            if (emailField.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide email address");
                return false;
            }
            if (!emailField.Text.IsValidEmail(true))
            {
                ShowAlert("Error", "Invalid Email address");
                return false;
            }

            if (passwordField.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide a password");
                return false;
            }
            // The comparison is exact and untrimmed, so a trailing space in only one of the two
            // fields fails the match.
            if (!confirmPasswordField.Text.Equals(passwordField.Text))
            {
                ShowAlert("Error", "Password does not match");
                return false;
            }

            if (tlcLicenseField.Text.Trim(' ').Equals(string.Empty))
            {
                ShowAlert("Error", "Must provide your license information");
                return false;
            }
            return true;
        }

        void ShowGetAreasAndCategoriesReason(Model.User.GetAreasAndCategoriesStatus reason)
        {
            switch (reason)
            {
                case GetAreasAndCategoriesStatus.CouldNotUnderstandServers:
                case GetAreasAndCategoriesStatus.DeadServer:
                    // Every branch, including the default, restarts LoginActivity once the alert
                    // is dismissed, so registration cannot go on after this fetch fails.
                    ShowAlert("Couldn't Prepare for Driver Registration", "Could not reach our servers. Check your internet connection. (RVC180)", () => { RestartActivity(typeof(LoginActivity)); });
                    break;

                case GetAreasAndCategoriesStatus.CouldNotReachServers:
                case GetAreasAndCategoriesStatus.AbnormalReply:
                    ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (RVC185)", () => { RestartActivity(typeof(LoginActivity)); });
                    break;

                default:
                    ShowAlert("Internal Error", string.Format("Preparing for Registration returned an unexpected value ({0}). (RVC189)", reason), () => { RestartActivity(typeof(LoginActivity)); });
                    break;
            }
        }

        void CheckNewDriverInfo()
        {
            // Only the email, the dial code and the phone number are sent for this check. Names,
            // password and licence stay on the device until the check passes.
            System.Collections.Generic.Dictionary<string, string> reqData = new System.Collections.Generic.Dictionary<string, string>();
            reqData["email"] = emailField.Text;
            // The dial code is always sent as +1. A leading "+1" typed by the user is removed so
            // the country code is not sent twice. The formatted number, which may include spaces
            // or dashes, is otherwise sent as typed.
            reqData["dial_code"] = "+1";

            // For example, "+1 212-555-0100" becomes " 212-555-0100". The space after the country
            // code is kept, because only the first two characters are removed.
            if (phoneNumberField.Text.StartsWith("+1", StringComparison.Ordinal))
                reqData["phone_number"] = phoneNumberField.Text.Substring(2);
            else
                reqData["phone_number"] = phoneNumberField.Text;

            ShowLoadingOverlay("Checking", "Verifying in our servers if driver already exists.");

            // ShowCheckNewDriverInfoReason handles every failure status. The lambda runs on
            // success and receives info, whose otp is kept for the next step.
            Singleton.driver.userManager.checkInfoForNewDriver(reqData, ShowCheckNewDriverInfoReason,
                info =>
                {
                    Taldero.Diagnostic.Debug("Good otp received");

                    // Field values are read on the UI thread inside this callback, after the
                    // server has confirmed the email and phone are free.
                    RunOnUiThread(() =>
                     {
                         NewDriverDataStore.firstName = firstNameField.Text;
                         NewDriverDataStore.lastName = lastNamefield.Text;
                         NewDriverDataStore.email = emailField.Text;
                         NewDriverDataStore.phoneNumber = phoneNumberField.Text;
                         NewDriverDataStore.password = passwordField.Text;
                         // The server's OTP is stored next to the sign-up data in
                         // NewDriverDataStore, the shared store that AddPaymentInfoActivity also
                         // reads in registration mode.
                         NewDriverDataStore.otp = info.otp;

                         // The licence text is copied into a local on the UI thread, so the pool
                         // thread below never touches the EditText.
                         String license = tlcLicenseField.Text;

                         // The licence lookup runs on its own thread, and its outcome is neither
                         // waited for nor used. Navigation does not depend on it.
                         ThreadPool.QueueUserWorkItem(o =>
                         {
                             Singleton.driver.userManager.GetNYCDriverInfo(license, reason =>
                                 {
                                     Taldero.Diagnostic.Debug("TODO: What to do?");
                                 });
                         });

                         // The overlay is hidden before the restart, and navigation happens only
                         // inside its completion callback.
                         HideLoadingOverlay(() =>
                         {
                             RestartActivity(typeof(VerifyNumberActivity));
                         });
                     });
                });
        }

        void ShowCheckNewDriverInfoReason(Model.User.CheckInfoForNewDriverStatus reason)
        {
            // Every failure status first hides the overlay and then alerts, and the user stays on
            // this screen to correct the data and press Next again.
            HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    case CheckInfoForNewDriverStatus.EmailAlreadInUse:
                        ShowAlert("Invalid Data", "Email is already in use");
                        break;

                    case CheckInfoForNewDriverStatus.MobileAlreadInUse:
                        ShowAlert("Invalid Data", "Phone number is already in use");
                        break;

                    case CheckInfoForNewDriverStatus.DataWasInvalid:
                        ShowAlert("Invalid Data", "Mobile number is invalid. Please provide a valid number");
                        break;
                   
                    case CheckInfoForNewDriverStatus.CouldNotReachServers:
                    case CheckInfoForNewDriverStatus.DeadServer:
                        ShowAlert("Couldn't Log in", "Could not reach our servers. Check your internet connection. (CAA172)");
                        break;

                    case CheckInfoForNewDriverStatus.AbnormalReply:
                    case CheckInfoForNewDriverStatus.CouldNotUnderstandServers:
                        ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (CAA177)");
                        break;
    

                    default:
                        ShowAlert("Internal Error", string.Format("Login returned an unexpected value ({0}). (CAA181)", reason));
                        break;
                }
            });

        }
    }
}
