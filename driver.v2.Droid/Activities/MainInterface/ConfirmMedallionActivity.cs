/*
 * Runs the screen where a driver enters a medallion number, sees the matching vehicle details and
 * image, and confirms them to register the vehicle. Typing is debounced into background lookups.
 * Their results are read back from NewDriverDataStore by the data-loaded notification handler,
 * which fills the info fields and picks a car image. Confirming builds a vehicle profile and,
 * after an optional picture upload, asks to put the driver on job; the on-job notification then
 * moves to the online screen. Notification handlers are attached and detached through
 * PrepareForAppear and PrepareForDisappear. Today's date is kept in preferences so that a later
 * load on the same day confirms automatically.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using Communication.APIReturn;
using Communication.OpenData;
using DE.Hdodenhof.CircleImageView;
using driver.v2.Droid.Activities.Authentication;
using Model;
using Model.User;
using Utilities;
using Taldero;
using Taldero.Common;

namespace driver.v2.Droid.Activities.MainInterface
{
    [Activity(Label = "ConfirmMedallionActivity", ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class ConfirmMedallionActivity : BaseActivity, IActivityTalderoExtended
    {
        private EditText medallionNumberField;
        TextView infoMedallionNumberField;
        TextView infoMedallionPlateField;
        TextView infoMedallionExpiryDateField;
        TextView infoMedallionWheelchairField;
        TextView confirmBtn;
        CircleImageView confirmVehicleImageView;
        View btnBack;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.activity_confirm_medallion_layout);
            base.OnCreate(savedInstanceState);
            SetupUI();
            registerBack4AppAsync();
            // Areas and categories are fetched once at creation. A failure shows an alert that
            // returns to login; success draws the car image from whatever vehicle info is already
            // stored.
            Singleton.driver.userManager.getAreasAndCategories(
                reason => RunOnUiThread(() =>
                    ShowGetAreasAndCategoriesReason(reason)),
               () => UpdateCarImage());
        }

        public void registerBack4AppAsync()
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Takes the stored license only when it is non-empty, so the field and the lookup
            // below both get "" when nothing was saved.
            string medallionNumber = "";
            if (NewDriverDataStore.vehicleLicense != null &&
                NewDriverDataStore.vehicleLicense.Length > 0)
            {
                medallionNumber = NewDriverDataStore.vehicleLicense;
            }
            medallionNumberField.Text = medallionNumber;
            RequestData(medallionNumber);
        }

        void SetupUI()
        {
            medallionNumberField = FindViewById<EditText>(Resource.Id.txtMedallionNumber);
            infoMedallionNumberField = FindViewById<TextView>(Resource.Id.txtInfoMedallionNumber);
            infoMedallionPlateField = FindViewById<TextView>(Resource.Id.txtInfoMedallionPlate);
            infoMedallionExpiryDateField = FindViewById<TextView>(Resource.Id.txtInfoMedallionExpiryDate);
            infoMedallionWheelchairField = FindViewById<TextView>(Resource.Id.txtInfoMedallionWheelchair);
            btnBack = FindViewById<View>(Resource.Id.btnBack);
            confirmBtn = FindViewById<TextView>(Resource.Id.btnConfirmMedallion);
            confirmVehicleImageView = FindViewById<CircleImageView>(Resource.Id.img_taxi_confirm);

            confirmBtn.Click += (b, e) => Save();

            // Each non-blank edit starts its own one-shot 300 ms timer holding the text at that
            // moment, and RequestData drops it if the field has changed since. Typing "12" and
            // then "123" within 300 ms fires both timers, but only the one holding "123" matches
            // the field and queries.
            medallionNumberField.TextChanged += (b, e) =>
            {
                var currentLicense = medallionNumberField.Text;
                if (currentLicense == null ||
                    currentLicense.Trim().Length == 0)
                    return;
                System.Timers.Timer timer = new System.Timers.Timer();
                timer.AutoReset = false;
                // The timer elapses on a pool thread, which is why RequestData switches back to
                // the UI thread before reading the field.
                timer.Elapsed += (sender, i) =>
                {
                    RequestData(currentLicense);
                };
                timer.Interval = 300;
                timer.Start();
            };

            btnBack.Click += (b, e) => this.Finish();
        }

        private void Save()
        {
            if (!ValidFields())
                return;
            
            string dateString;
            {
                // Today's date is stored before any network call. autoLogin compares it with the
                // current date to confirm automatically on the same day.
                DateTime dateTime = DateTime.Today;
                dateTime = dateTime.Date;
                dateString = dateTime.ToShortDateString();
            }
            (GetSharedPreferences("autoLogin", FileCreationMode.Private))
                .Edit().PutString("date", dateString).Commit();

            /* Temporarily set vehicle brand and model to the first ones.
             * These are replaced when the make and model lookup finds a match.
             */
            var brand = TalderoDataStore.vehicleBrands.First().brandId;
            // First throws on an empty sequence, so Save needs at least one brand and at least one
            // model for that brand.
            var model = TalderoDataStore.vehicleModels.First(m => m.brandId.Equals(brand)).modelId;

            var car_types = new List<string>();

            // Lookup make and model from VIN
            //      VIN -> OpenData   ->    Taldero Model -> Info
            TalderoMakeAndModel makeAndModel = TalderoMakeAndModel.fromVIN(
                NewDriverDataStore.vehicleInfo.VIN,
                NewDriverDataStore.city,
                NewDriverDataStore.vehicleInfo.color,
                "_");
            // The defaults are replaced only when the lookup returns a result whose model name
            // matches a known model, ignoring case. Otherwise car_types stays empty and is sent as
            // an empty string.
            if (makeAndModel != null)
            {
                // Lookup marker and model
                var talderoModel = TalderoDataStore.vehicleModels.FirstOrDefault(
                    m => m.name.ToUpper().Equals(makeAndModel.TalderoModel.ToUpper()));
                if (talderoModel != null)
                {
                    brand = talderoModel.brandId;
                    model = talderoModel.modelId;

                    // Each flag adds its own tag, so a vehicle can carry several; for example, eco
                    // and sedan are joined as "eco,sedan".
                    if (makeAndModel.VehicleIsEco)
                        car_types.Add("eco");
                    if (makeAndModel.VehicleIsMax)
                        car_types.Add("max");
                    if (makeAndModel.VehicleIsSUV)
                        car_types.Add("suv");
                    if (makeAndModel.VehicleIsSedan)
                        car_types.Add("sedan");
                }
            }

            // The overlay is hidden by the reason handlers or by the on-job notification handler.
            ShowLoadingOverlay("Working...", "Saving information at Taldero servers.");

            // If the vehicle has been chosen and vehicle picture exists, update vehicle profile directly
            // Test orig against new: brands, models and picture state
            if (TalderoDataStore.vehicleMakerId == brand &&
                TalderoDataStore.vehicleModelId == model &&
                TalderoDataStore.vehiclePictureState == LoadState.Loaded)
            {
                UpdateVehicleProfile(brand, model, car_types);
            }
            // Otherwise, update picture before updating vehicle profile
            else
            {
                // The first callback, which receives a reason, still goes on to the profile update
                // after hiding the overlay, so the profile is sent whichever way the upload ends.
                Singleton.driver.userManager.updateVehiclePicture(
                    TalderoDataStore.userId,
                    NewDriverDataStore.vehiclePicture,
                    reason => HideLoadingOverlay(() => UpdateVehicleProfile(brand, model, car_types)),
                    () => UpdateVehicleProfile(brand, model, car_types));
            }
        }

        /// <summary>
        /// Sends the profile as string fields and, when that succeeds, requests the on-job state
        /// for the same user. Errors from either step are reported by the two reason handlers.
        /// </summary>
        void UpdateVehicleProfile(
            string brand,
            string model,
            List<string> vehicle_car_type)
        {
            var data = new Dictionary<string, string>();
            data["user_id"] = TalderoDataStore.userId;
            // Always uses the first vehicle type in the store.
            data["vehicle_type"] = TalderoDataStore.vehicleTypes.First().vehicleTypeId;
            data["vehicle_brand"] = brand;
            data["vehicle_model"] = model;
            data["vehicle_car_type"] = string.Join(",", vehicle_car_type);
            data["vehicle_year"] = NewDriverDataStore.vehicleInfo.modelYear;
            data["vehicle_license_plate"] = NewDriverDataStore.vehicleInfo.licensePlate;
            // Read from the field at send time and upper-cased, so "1a23" is sent as "1A23".
            data["vehicle_license"] = medallionNumberField.Text.ToUpper();
            // Only a For_Hire license maps to the green type; every other license type is sent as
            // yellow.
            if (NewDriverDataStore.vehicleInfo.vehicleLicenseType == VehicleLicenseType.For_Hire)
                data["vehicle_license_type"] = TalderoExtraVehicleLicenseType.GreenMedallion.GetString();
            else
                data["vehicle_license_type"] = TalderoExtraVehicleLicenseType.YellowMedallion.GetString();

            // vehicleType is a flag set, so the bit test makes the vehicle accessible only when
            // the WheelchairAccessible bit is present.
            if ((NewDriverDataStore.vehicleInfo.vehicleType & VehicleType.WheelchairAccessible) == VehicleType.WheelchairAccessible)
                data["vehicle_accessible"] = "Yes";
            else
                data["vehicle_accessible"] = "No";

            Singleton.driver.userManager.updateVehicleProfile(data, ShowUpdateVehicleProfileReason,
               () => Singleton.driver.userManager.onJob(
                    TalderoDataStore.userId,
                    ShowAvailabilityReason, null));
        }

        /// <summary>
        /// Fails when the field is empty after trimming spaces, and also when the vehicle lookup
        /// has not reached Loaded. Both cases show the same message.
        /// </summary>
        private bool ValidFields()
        {
            if (medallionNumberField.Text.Trim(' ') == "" ||
                NewDriverDataStore.vehicleInfoState != LoadState.Loaded)
            {
                ShowAlert("Error", "Must provide medallion number");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses a drawable name from the stored vehicle info and shows it. It also stores the
        /// image as PNG bytes in NewDriverDataStore.vehiclePicture, which Save uploads.
        /// </summary>
        private void UpdateCarImage()
        {
            Bitmap vehicleImage;

            // Do vehicle lookup only if there is vehicle information
            TalderoMakeAndModel makeAndModel = (
                NewDriverDataStore.vehicleInfo == null ||
                NewDriverDataStore.vehicleInfo.VIN == null)
                ? null
                : TalderoMakeAndModel.fromVIN(
                    NewDriverDataStore.vehicleInfo.VIN,
                    NewDriverDataStore.city,
                    NewDriverDataStore.vehicleInfo.color,
                    "_");
            string vehicleResource = "";
            // With no info at all, the yellow placeholder is used. With info but no lookup result,
            // from a missing VIN or no match, the placeholder colour follows the license type.
            // With a result, the model's own image is used in the licence type's colour.
            if (makeAndModel == null)
            {
                // If there is no vehicle lookup information, there will be no vehicle make and model lookup, thus set a default vehicle image
                if (NewDriverDataStore.vehicleInfo == null)
                {
                    vehicleResource = TalderoMakeAndModel.YellowUnknown;
                    Diagnostic.Debug($"Could not figure it out vehicle info... it will be {vehicleResource}");
                }
                else   // However, if there is vehicle license given, there may be a matching image
                {
                    vehicleResource = NewDriverDataStore.vehicleInfo.vehicleLicenseType ==
                        VehicleLicenseType.For_Hire
                        ? TalderoMakeAndModel.GreenUnknown
                        : TalderoMakeAndModel.YellowUnknown;
                    Diagnostic.Debug($"Could not figure it out make and model... it will be {vehicleResource}");
                }

            }
            else
            {
                vehicleResource = NewDriverDataStore.vehicleInfo.vehicleLicenseType ==
                    VehicleLicenseType.For_Hire
                    ? makeAndModel.TalderoModelGreenImage
                    : makeAndModel.TalderoModelYellowImage;
                Diagnostic.Debug("Vehicle is  " + makeAndModel.Make + " " + makeAndModel.Model);
            }

            // The name is resolved by reflection on the generated Resource.Drawable class. A name
            // with no matching drawable leaves the shown image and the stored picture bytes
            // unchanged.
            FieldInfo field = typeof(Resource.Drawable).GetField(vehicleResource);

            if (field != null)
            {
                var value = (int)field.GetValue(null);

                vehicleImage = BitmapFactory.DecodeResource(Resources, value);
                // This method is also reached from the areas-and-categories callback and from the
                // data-loaded handler, so the view update is posted to the UI thread.
                RunOnUiThread(() =>
                {
                    confirmVehicleImageView.SetImageBitmap(vehicleImage);
                });

                using (var stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument of 0 does not affect the stored
                    // bytes.
                    vehicleImage.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    NewDriverDataStore.vehiclePicture = stream.ToArray();
                }
            }
            else
            {
                Diagnostic.Debug($"Could not find vehicle resource  {vehicleResource}");
            }
        }

        /// <summary>
        /// Skips the lookup when the field no longer equals the value the caller captured. The
        /// lookup itself runs on the thread pool, keeping the call off the UI thread.
        /// </summary>
        private void RequestData(string currentLicense)
        {
            RunOnUiThread(() =>
            {
                var license = medallionNumberField.Text;
                if (!currentLicense.Equals(license))
                    return;

                // No callback is passed. The info fields are refreshed by the data-loaded handler,
                // which reads NewDriverDataStore.
                ThreadPool.QueueUserWorkItem(o =>
                    Singleton.driver.userManager.GetVehicleInfo(license, null)
                );
            });
        }

        /// <summary>
        /// Hides the overlay and then shows an alert. Timeouts and network errors share one
        /// message, invalid and protocol errors share another, and any other value is shown by
        /// name.
        /// </summary>
        void ShowUpdateVehicleProfileReason(
            UpdateVehicleProfileStatus reason)
        {
            HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    case UpdateVehicleProfileStatus.Timeout:
                    case UpdateVehicleProfileStatus.NetworkError:
                        ShowAlert("Couldn't Complete Vehicle Profile Update",
                                  "Could not reach our servers. Check your internet connection. (CMA281)");
                        break;

                    case UpdateVehicleProfileStatus.Invalid:
                    case UpdateVehicleProfileStatus.ProtocolError:
                        ShowAlert("Communication Error",
                                  "Could not talk to our servers. Please Try again. (CMA286)");
                        break;

                    default:
                        ShowAlert("Internal Error",
                                  $"Update Vehicle Profile returned an unexpected value ({reason}). (CMA290)");
                        break;
                }
            });
        }

        /// <summary>
        /// Same pattern for the on-job request, with a separate message when the app version is
        /// deprecated.
        /// </summary>
        void ShowAvailabilityReason(
            OnOffJobStatus reason)
        {
            HideLoadingOverlay(() =>
            {
                switch (reason)
                {
                    case OnOffJobStatus.Deprecated:
                        ShowAlert("App is not supported",
                                  "The version of this App is no longer supported. Please update it. (CMA304)");
                        break;

                    case OnOffJobStatus.ServerStopped:
                    case OnOffJobStatus.Timeout:
                        ShowAlert("Couldn't Move to On Job",
                                  "Could not reach our servers. Check your internet connection. (CMA310)");
                        break;

                    case OnOffJobStatus.Invalid:
                    case OnOffJobStatus.ProtocolError:
                        ShowAlert("Communication Error",
                                  "Could not talk to our servers. Please Try again. (CMA315)");
                        break;

                    default:
                        ShowAlert("Internal Error",
                                  $"OnJob returned an unexpected value ({reason}). (CMA319)");
                        break;
                }
            });
        }

        /// <summary>
        /// Every branch passes ShowAlert the same action, which restarts at LoginActivity; only the
        /// message differs.
        /// </summary>
        void ShowGetAreasAndCategoriesReason(
            GetAreasAndCategoriesStatus reason)
        {
            switch (reason)
            {
                case GetAreasAndCategoriesStatus.Timeout:
                case GetAreasAndCategoriesStatus.NetworkError:
                    ShowAlert("Couldn't Prepare for Driver Registration",
                              "Could not reach our servers. Check your internet connection. (CMA336)",
                              () => RestartActivity(typeof(LoginActivity)));
                    break;

                case GetAreasAndCategoriesStatus.Invalid:
                case GetAreasAndCategoriesStatus.ProtocolError:
                    ShowAlert("Communication Error",
                              "Could not talk to our servers. Please Try again. (CMA347)",
                              () => RestartActivity(typeof(LoginActivity)));
                    break;

                default:
                    ShowAlert("Internal Error",
                              $"Preparing for Registration returned an unexpected value ({reason}). (CMA357)",
                              () => RestartActivity(typeof(LoginActivity)));
                    break;
            }
        }

        /// <summary>
        /// Reaching the online screen depends on this notification, since the onJob call in
        /// UpdateVehicleProfile passes null as its last callback.
        /// </summary>
        void TalderoNotificationCenter_OnDriverOnJob()
        {
            HideLoadingOverlay(() => RestartActivity(typeof(OnlineActivity)));
        }

        /// <summary>
        /// Acts on the current vehicleInfoState. With Loaded it refreshes the image and fields and
        /// may auto-confirm; otherwise it shows the state next to the license.
        /// </summary>
        void TalderoNotificationCenter_OnDataLoaded()
        {
            if (NewDriverDataStore.vehicleInfoState == LoadState.Loaded)
            {
                UpdateCarImage();
                RunOnUiThread(() =>
                {
                    // Shows the license with its colour, for example "1A23 (Green)" for For_Hire
                    // and "1A23 (Yellow)" for any other type.
                    infoMedallionNumberField.Text = $"{NewDriverDataStore.vehicleLicense}" + (NewDriverDataStore.vehicleInfo.vehicleLicenseType == VehicleLicenseType.For_Hire ?  " (Green)" :" (Yellow)");
                    infoMedallionPlateField.Text = NewDriverDataStore.vehicleInfo.licensePlate;
                    infoMedallionExpiryDateField.Text = NewDriverDataStore.vehicleInfo.expirationDate.ToShortDateString();
                    var infoMedallonWheelchairStatus = ((NewDriverDataStore.vehicleInfo.vehicleType & VehicleType.WheelchairAccessible) == VehicleType.WheelchairAccessible) ? "Yes" : "No";
                    infoMedallionWheelchairField.Text = infoMedallonWheelchairStatus;
                    autoLogin();
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    string loadDesc;
                    // Unlisted states fall back to "Error". A NotFound lookup for "1A23" shows
                    // "1A23 (Not Found)", and single spaces blank the other fields.
                    switch (NewDriverDataStore.vehicleInfoState)
                    {
                        case LoadState.Error:
                            loadDesc = "Error";
                            break;
                        case LoadState.Loading:
                            loadDesc = "Loading...";
                            break;
                        case LoadState.NotFound:
                            loadDesc = "Not Found";
                            break;
                        default:
                            loadDesc = "Error";
                            break;
                    }
                    infoMedallionNumberField.Text = $"{NewDriverDataStore.vehicleLicense} ({loadDesc})";
                    infoMedallionPlateField.Text = " ";
                    infoMedallionExpiryDateField.Text = " ";
                    infoMedallionWheelchairField.Text = " ";
                });
            }
        }

        /// <summary>
        /// A match with the date Save stored clicks Confirm, which runs Save again. After one
        /// confirmation, a later load on the same day registers without user input; the empty
        /// default never matches a real date.
        /// </summary>
        private void autoLogin()
        {
            string currentDateString;
            {
                DateTime dateTime = DateTime.Today;
                dateTime = dateTime.Date;
                currentDateString = dateTime.ToShortDateString();
            }
            string autoLoginDateString = (GetSharedPreferences("autoLogin", FileCreationMode.Private))
                .GetString("date", "");

            if (currentDateString.Equals(autoLoginDateString))
                confirmBtn.PerformClick();
        }

        /// <summary>
        /// Detaching here stops data and on-job notifications from reaching this activity while it
        /// is not shown.
        /// </summary>
        void IActivityTalderoExtended.PrepareForDisappear()
        {
            TalderoNotificationCenter.OnDataLoaded -= new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDataLoaded);
            TalderoNotificationCenter.OnDriverOnJob -= new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDriverOnJob);
        }

        void IActivityTalderoExtended.PrepareForAppear()
        {
            // Removing before adding keeps exactly one subscription per event even if
            // PrepareForAppear runs more than once. Removing a delegate that is not subscribed
            // does nothing.
            TalderoNotificationCenter.OnDataLoaded -= new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDataLoaded);
            TalderoNotificationCenter.OnDriverOnJob -= new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDriverOnJob);

            TalderoNotificationCenter.OnDataLoaded += new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDataLoaded);
            TalderoNotificationCenter.OnDriverOnJob += new TalderoNotificationCenter.BroadcastHandler(TalderoNotificationCenter_OnDriverOnJob);
        }
    }
}
