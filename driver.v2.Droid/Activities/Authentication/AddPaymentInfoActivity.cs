/*
 * Collects a driver's mailing address, date of birth, nine-digit SSN and bank account and routing
 * numbers, checks them, and sends them through
 * Singleton.driver.userManager.enrollDriverAchPayment. OnCreate finds the views, attaches the
 * spinner, submit and SSN handlers, and then reads the "mode" extra to choose where the driver id
 * and name come from. Submitting runs Validate, which stops at the first bad field. If every field
 * passes, a loading overlay covers the request until one of the two callbacks hides it and shows
 * the result. The mode chosen at start decides whether success returns to the caller or goes back
 * to the initial authentication screen.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using driver.v2.Droid.Common;
using Model;
using Model.User;
using Utilities;

namespace driver.v2.Droid.Activities.Authentication
{
    /// <summary>
    /// SensorPortrait keeps the form in portrait but lets the sensor choose between normal and
    /// upside-down portrait.
    /// </summary>
    [Activity(Label = "AddPaymentInfoActivity", ScreenOrientation = ScreenOrientation.SensorPortrait )]
    public class AddPaymentInfoActivity : BaseActivity, View.IOnKeyListener
    {
        private Spinner monthSpinner;
        private TextView submitBtn;
        private EditText streetField;
        private EditText cityField;
        private EditText stateField;
        private EditText zipCodeField;
        private EditText birthDayField;
        private EditText birthYearField;
        private EditText accountNumberField;
        private EditText routingNumberField;
        private EditText ssn1Field;
        private EditText ssn2Field;
        private EditText ssn3Field;
        private EditText ssn4Field;
        private EditText ssn5Field;
        private EditText ssn6Field;
        private EditText ssn7Field;
        private EditText ssn8Field;
        private EditText ssn9Field;
        private ScrollView rootScrollView;
        private LinearLayout rootView;

        /// <summary>
        /// Shown in an SSN box while it lacks focus and cleared while it has focus, so the box
        /// being typed into looks empty.
        /// </summary>
        private String ssnDefaultHint = "X";

        /// <summary>
        /// Set once by ProcessIntentExtra and read only in OnSubmitSuccess to choose how the screen
        /// ends.
        /// </summary>
        private DataCollectingMode dataCollectingMode;
        /// <summary>
        /// driverId, firstName and lastName are copied from one of two stores at creation and sent
        /// with the enrollment; driverId also appears in the driver-not-found alert.
        /// </summary>
        private String driverId;
        private String firstName;
        private String lastName;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.AddPayment);

            base.OnCreate(savedInstanceState);

            // SetupOutlets must run before SetupButtons, because the handlers are attached to the
            // views it looks up.
            SetupOutlets();
            SetupButtons();
            ProcessIntentExtra();
        }

        /// <summary>
        /// Empty override that does not call base, so the back key never closes this screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Any mode other than "login", including a missing extra, is treated as registration.
        /// Identity then comes from NewDriverDataStore instead of TalderoDataStore.
        /// </summary>
        private void ProcessIntentExtra()
        {
            // string.Equals is case-sensitive and ordinal here, so a value such as "Login" also
            // falls through to registration.
            string mode = Intent.HasExtra("mode") ? Intent.Extras.GetString("mode") : "";

            if (string.Equals(mode, "login"))
            {
                dataCollectingMode = DataCollectingMode.Login;
                driverId = TalderoDataStore.userId;
                firstName = TalderoDataStore.firstName;
                lastName = TalderoDataStore.lastName;
            }
            else
            {
                dataCollectingMode = DataCollectingMode.Register;
                driverId = NewDriverDataStore.driverId;
                firstName = NewDriverDataStore.firstName;
                lastName = NewDriverDataStore.lastName;
            }
        }

        private void SetupOutlets()
        {
            monthSpinner = FindViewById<Spinner>(Resource.Id.spinMonths);
    
            submitBtn = FindViewById<TextView>(Resource.Id.btnSubmitPayment);

            streetField = FindViewById<EditText>(Resource.Id.apiStreetField);
            cityField = FindViewById<EditText>(Resource.Id.cityField);
            stateField = FindViewById<EditText>(Resource.Id.stateField);
            zipCodeField = FindViewById<EditText>(Resource.Id.zipField);

            birthDayField = FindViewById<EditText>(Resource.Id.dayField);
            birthYearField = FindViewById<EditText>(Resource.Id.yearField);

            accountNumberField = FindViewById<EditText>(Resource.Id.apiAccountNumberField);
            routingNumberField = FindViewById<EditText>(Resource.Id.apiRoutingNumberField);

            ssn1Field = FindViewById<EditText>(Resource.Id.ssn1);
            ssn2Field = FindViewById<EditText>(Resource.Id.ssn2);
            ssn3Field = FindViewById<EditText>(Resource.Id.ssn3);
            ssn4Field = FindViewById<EditText>(Resource.Id.ssn4);
            ssn5Field = FindViewById<EditText>(Resource.Id.ssn5);
            ssn6Field = FindViewById<EditText>(Resource.Id.ssn6);
            ssn7Field = FindViewById<EditText>(Resource.Id.ssn7);
            ssn8Field = FindViewById<EditText>(Resource.Id.ssn8);
            ssn9Field = FindViewById<EditText>(Resource.Id.ssn9);

            rootScrollView = FindViewById<ScrollView>(Resource.Id.rootSV);
            rootView = FindViewById<LinearLayout>(Resource.Id.rootLayout);
        }

        private void SetupButtons()
        {
            // Months dropdown
            ArrayAdapter adapter =
                new ArrayAdapter<String>(this,
                    Resource.Layout.CustomSpinnerItem, GetMonths());
            // The same custom item layout is used for the closed spinner and for its dropdown
            // rows.
            adapter.SetDropDownViewResource(Resource.Layout.CustomSpinnerItem);
            monthSpinner.Adapter = adapter;
            monthSpinner.Prompt = "Month";

            // Submit button
            submitBtn.Click += (s, e) => TrySubmit();

            // SSN
            ssn1Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn2Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn3Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn4Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn5Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn6Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn7Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            ssn8Field.TextChanged += ((s, e) => SetFocusToNextDigit(s));
            // Do not set automatic focus change in the last SSN text field
            ssn1Field.FocusChange += (SsnField_FocusChange);
            // All nine boxes, including the last, swap their hint on focus changes.
            ssn2Field.FocusChange += (SsnField_FocusChange);
            ssn3Field.FocusChange += (SsnField_FocusChange);
            ssn4Field.FocusChange += (SsnField_FocusChange);
            ssn5Field.FocusChange += (SsnField_FocusChange);
            ssn6Field.FocusChange += (SsnField_FocusChange);
            ssn7Field.FocusChange += (SsnField_FocusChange);
            ssn8Field.FocusChange += (SsnField_FocusChange);
            ssn9Field.FocusChange += (SsnField_FocusChange);
            // Use the OnKey to detect backspace events for the text 2nd field and later
            ssn2Field.SetOnKeyListener(this);
            ssn3Field.SetOnKeyListener(this);
            ssn4Field.SetOnKeyListener(this);
            ssn5Field.SetOnKeyListener(this);
            ssn6Field.SetOnKeyListener(this);
            ssn7Field.SetOnKeyListener(this);
            ssn8Field.SetOnKeyListener(this);
            ssn9Field.SetOnKeyListener(this);

            // Routing
            routingNumberField.FocusChange += (s, e) =>
            {
                // Only gaining focus triggers the scroll; losing focus does nothing.
                if (e.HasFocus)
                {
                    SheduleScrollDown(rootScrollView);
                }
            };
        }

        /// <summary>
        /// Runs after every text change in boxes one to eight. When a box holds exactly one
        /// character, focus moves to the view named by its NextFocusDownId in the layout, so typing
        /// flows from box to box. Clearing a box or going past one character does not move focus.
        /// </summary>
        private void SetFocusToNextDigit(object view)
        {
            EditText editText = view as EditText;
            if (editText.Text.Length == 1)
            {
                View nextView = this.FindViewById(editText.NextFocusDownId);
                nextView.RequestFocus();
            }
        }

        private void SsnField_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Both SSN handlers cast the sender, because one method serves all nine boxes.
            EditText editText = sender as EditText;
            if (e.HasFocus)
            {
                editText.Hint = string.Empty;
            }
            else
            {
                editText.Hint = ssnDefaultHint;
            }
        }

        /// <summary>
        /// Order matters: with an ArrayAdapter the item id equals the position, so January is id 0,
        /// and SelectedItemId + 1 gives the calendar month number used in Validate and TrySubmit.
        /// </summary>
        private String[] GetMonths()
        {
            String[] months =
            {
                "January",
                "February",
                "March",
                "April",
                "May",
                "June",
                "July",
                "August",
                "September",
                "October",
                "November",
                "December"
            };
            return months;
        }

        private void TrySubmit()
        {
            if (Validate())
            {
                // The overlay stays up until OnSubmitFail or OnSubmitSuccess hides it.
                ShowLoadingOverlay("Processing", "Sending payment info");

                // Month is spinner id + 1, for example March is id 2, giving 3. Day and year are
                // parsed from text that Validate has already read as part of an exact date.
                Singleton.driver.userManager.enrollDriverAchPayment(driverId, firstName, lastName,
                    streetField.Text, cityField.Text, stateField.Text,
                    zipCodeField.Text, Int32.Parse(birthDayField.Text), (int)monthSpinner.SelectedItemId + 1,
                    Int32.Parse(birthYearField.Text), GetSsn(), accountNumberField.Text,
                    routingNumberField.Text, OnSubmitFail, OnSubmitSuccess);
            }
        }

        /// <summary>
        /// Hides the keyboard, then checks the fields in screen order and returns false at the
        /// first failure. That field's alert, when dismissed, brings the keyboard back for the
        /// failing box, so the user sees only one error at a time.
        /// </summary>
        private bool Validate()
        {
            HideSoftKeyboard(this);

            if (streetField.Text.Equals(string.Empty))
            {
                ShowAlert("Validation Error", "Please provide street", () =>
                {
                    ShowSoftKeyboardForEditText(streetField);
                });
                return false;
            }

            if (cityField.Text.Equals(string.Empty))
            {
                ShowAlert("Validation Error", "Please provide city", () =>
                {
                    ShowSoftKeyboardForEditText(cityField);
                });
                return false;
            }

            // Only the length is checked, so any two characters pass.
            const int STATE_LENGTH = 2;
            if (stateField.Text.Length != STATE_LENGTH)
            {
                ShowAlert("Validation Error", string.Format("State should be {0} characters length", STATE_LENGTH), () =>
                {
                    ShowSoftKeyboardForEditText(stateField);
                });
                return false;
            }

            const int ZIPCODE_LENGTH = 5;
            if (zipCodeField.Text.Length != ZIPCODE_LENGTH)
            {
                ShowAlert("Validation Error", string.Format("ZIP Code should be {0} characters length", ZIPCODE_LENGTH), () =>
                {
                    ShowSoftKeyboardForEditText(zipCodeField);
                });
                return false;
            }

            // Builds an MM/dd/yyyy string. For example, spinner id 1 with day "5" and year "1990"
            // gives "02/05/1990", which parses. Day "30" gives "02/30/1990", which fails, so
            // impossible dates are caught here along with non-numeric input.
            string birthDate = string.Format("{0:D2}/{1}/{2}", ((int)monthSpinner.SelectedItemId + 1), birthDayField.Text.PadLeft(2, '0'), birthYearField.Text);
            DateTime parsedDate;
            if (!DateTime.TryParseExact(birthDate, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
            {
                ShowAlert("Error", "Please enter a valid date of birth.", () =>
                {
                    ShowSoftKeyboardForEditText(birthDayField);
                });
                return false;
            }

            // age < 90 or age > 19
            const int MAXIMUM_DRIVER_AGE = 90;
            const int MINIMUM_DRIVER_AGE = 19;
            // The birth year must lie between the current year minus 90 and the current year minus
            // 19, both ends included. A year 19 years back passes and one 18 years back fails.
            // Only years are compared, so the month and day play no part.
            if (Int32.Parse(birthYearField.Text) < DateTime.Now.Year - MAXIMUM_DRIVER_AGE
                || DateTime.Now.Year - MINIMUM_DRIVER_AGE < Int32.Parse(birthYearField.Text))
            {
                ShowAlert("Validation Error", "This year of birth cannot be accepted.", () =>
                {
                    ShowSoftKeyboardForEditText(birthYearField);
                });
                return false;
            }

            const int SSN_LENGHT = 9;
            // Only the combined length is checked: eight filled boxes give 8 and are rejected.
            if (GetSsn().Length != SSN_LENGHT)
            {
                ShowAlert("Validation Error", string.Format("SSN should be {0} characters length", SSN_LENGHT), () =>
                {
                    // The failure action here focuses the first SSN box instead of calling
                    // ShowSoftKeyboardForEditText.
                    RunOnUiThread(() =>
                    {
                        ssn1Field.RequestFocus();
                    });
                });
                return false;
            }

            if (accountNumberField.Text.Equals(string.Empty))
            {
                ShowAlert("Validation Error", "Please provide account.", () =>
                {
                    ShowSoftKeyboardForEditText(accountNumberField);
                });
                return false;
            }

            const int ROUTING_LENGTH = 9;
            if (routingNumberField.Text.Length != ROUTING_LENGTH)
            {
                ShowAlert("Validation Error", string.Format("Routing Number should be {0} characters length.", ROUTING_LENGTH), () =>
                {
                    ShowSoftKeyboardForEditText(routingNumberField);
                });
                return false;
            }

            // The routing check runs only after the length check has passed, so it always receives
            // nine characters.
            if (!routingNumberField.Text.IsValidABARoutingNumber())
            {
                ShowAlert("Validation Error", "Routing Number is invalid, please check it and try again.", () =>
                {
                    ShowSoftKeyboardForEditText(routingNumberField);
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the nine boxes in order. Empty boxes add nothing, which makes the length shorter
        /// than 9.
        /// </summary>
        private string GetSsn()
        {
            var sb = new StringBuilder();
            sb.Append(ssn1Field.Text);
            sb.Append(ssn2Field.Text);
            sb.Append(ssn3Field.Text);
            sb.Append(ssn4Field.Text);
            sb.Append(ssn5Field.Text);
            sb.Append(ssn6Field.Text);
            sb.Append(ssn7Field.Text);
            sb.Append(ssn8Field.Text);
            sb.Append(ssn9Field.Text);
            return sb.ToString();
        }

        /// <summary>
        /// Hides the overlay first and then maps the failure status to an alert. Two statuses share
        /// each connection and communication message, and any other status prints its own value.
        /// The screen stays open so the user can submit again.
        /// </summary>
        private void OnSubmitFail(UpdateDriverPaymentInfoStatus status)
        {
            HideLoadingOverlay(() =>
                {
                    switch (status)
                    {
                        case UpdateDriverPaymentInfoStatus.DriverNotFound:
                            ShowAlert("Invalid Data", string.Format("Could not find driver with HackId {0}.", driverId));
                            break;

                        case UpdateDriverPaymentInfoStatus.CouldNotReachServers:
                        case UpdateDriverPaymentInfoStatus.DeadServer:
                            ShowAlert("Connection Error", "Could not reach our servers. Check your internet connection. (EP181)");
                            break;

                        case UpdateDriverPaymentInfoStatus.AbnormalReply:
                        case UpdateDriverPaymentInfoStatus.CouldNotUnderstandServers:
                            ShowAlert("Communication Error", "Could not talk to our servers. Please Try again. (EP187)");
                            break;

                        default:
                            ShowAlert("Internal Error", string.Format("Login returned an unexpected value ({0}). (EP190)", status));
                            break;
                    }
                });
        }

        private void OnSubmitSuccess()
        {
            // The success text is the same in both modes; only the action after the alert is
            // dismissed differs.
            HideLoadingOverlay(() =>
                {
                    switch (dataCollectingMode)
                    {
                        case DataCollectingMode.Login:
                            ShowAlert("Success", 
                                "Congratulations, you’ve successfully requested a Taldero Driver account. Once we review the information you provided, your account will be activated and you’ll receive a welcome email with more information on how to get started.", 
                                () =>
                                {
                                    // Login mode reports Result.Ok and finishes, returning to the
                                    // activity that started this one.
                                    SetResult(Result.Ok);
                                    Finish();
                                });
                            break;

                        case DataCollectingMode.Register:
                            ShowAlert("Success",
                                "Congratulations, you’ve successfully requested a Taldero Driver account. Once we review the information you provided, your account will be activated and you’ll receive a welcome email with more information on how to get started.",
                                () =>
                                {
                                    GoInitialScreen();       
                                });
                            break;
                    }
                });
        }

        private void GoInitialScreen()
        {
            // ClearTop removes any activities above an existing InitialAuthenticationActivity in
            // the task before it is shown.
            Intent doneScreenIntent = new Intent(this, typeof(InitialAuthenticationActivity));
            doneScreenIntent.AddFlags(ActivityFlags.ClearTop);
            RestartActivity(doneScreenIntent);
        }

        /// <summary>
        /// Attached to boxes two to nine. A backspace press on an empty box moves focus to the box
        /// named by NextFocusUpId and clears it. A single backspace therefore deletes the digit
        /// before the cursor.
        /// </summary>
        public bool OnKey(View v, Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Del && e.Action == KeyEventActions.Down)
            {
                EditText editText = v as EditText;
                if (editText.Text.Length == 0)
                {
                    EditText previousView = this.FindViewById(editText.NextFocusUpId) as EditText;
                    previousView.RequestFocus();
                    // Clearing after the focus move fires that box's TextChanged with length 0, so
                    // SetFocusToNextDigit does not push focus forward again.
                    previousView.Text = string.Empty;
                }
            }

            // Returns false so the key is still handled normally, and the usual deletion happens
            // in non-empty boxes.
            return false;
        }
    }
}
