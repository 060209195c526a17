using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Activities.Base;
using Model;

namespace driver.v2.Droid.Activities.Authentication.Register
{
    /// <summary>
    /// Collects a missing profile picture: pick a photo, upload it with updateDriverPicture and
    /// return Ok. Extra "mode" = "login" uploads for the signed-in driver, otherwise for the driver
    /// being registered.
    /// </summary>
    [Activity(Label = "AddProfilePictureActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddProfilePictureActivity : BaseActivity
    {
        /// <summary>
        /// Request code passed to PickPicture. OnActivityResult uses it to tell this screen's
        /// picker reply from any other result.
        /// </summary>
        const int PickImageId = 1000;

        ImageView pictureView;
        /// <summary>
        /// Stays null until a pick succeeds, and Save refuses to upload while it is null.
        /// </summary>
        byte[] jpegPicture;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.add_profile_picture);

            pictureView = FindViewById<ImageView>(Resource.Id.imgProfilePicture);
            FindViewById<View>(Resource.Id.btnChoosePicture).Click += (sender, e) => this.PickPicture(PickImageId);
            FindViewById<View>(Resource.Id.btnSavePicture).Click += (sender, e) => Save();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled pick, an unrelated request or a reply without data leaves the previous
            // choice as it was.
            if (requestCode != PickImageId || resultCode != Result.Ok || data == null)
            {
                return;
            }

            // ShowPickedPicture both shows the pick in pictureView and returns the bytes that Save
            // later uploads.
            jpegPicture = this.ShowPickedPicture(data, pictureView);
        }

        void Save()
        {
            if (jpegPicture == null)
            {
                ShowAlert("Error", "Please choose a picture first.");
                return;
            }

            // Only the exact extra "login" selects the signed-in user. A missing or other value
            // uploads for the driver being registered.
            string driverId = Intent.GetStringExtra("mode") == "login" ? TalderoDataStore.userId : NewDriverDataStore.driverId;
            ShowLoadingOverlay("Please Wait ...", "Uploading picture");
            Singleton.driver.userManager.updateDriverPicture(driverId, jpegPicture,
                reason => HideLoadingOverlay(() => ShowAlert("Couldn't save picture", $"Uploading the picture failed ({reason}). Please try again.")),
                () => HideLoadingOverlay(() =>
                {
                    // The caller sees Ok only after a successful upload. Leaving any other way
                    // finishes without SetResult, which Android reports as cancelled.
                    SetResult(Result.Ok);
                    Finish();
                }));
        }
    }
}
