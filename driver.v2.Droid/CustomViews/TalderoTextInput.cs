/*
 * Builds a text field with a floating hint. A large hint covers the empty field; once text exists
 * or the field gains focus, that hint is hidden and a separate container is shown instead. The
 * constructor reads custom XML attributes, finds the child views and applies text, hint, input
 * type, read-only state, size and color, then attaches the focus and click handlers. Each of the
 * three handlers returns early when Readonly is set, so a read-only field never changes hint state
 * or takes focus through them.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace driver.v2.Droid.CustomViews
{
    public class TalderoTextInput : LinearLayout
    {
        EditText textInput;
        TextView hintSmall;
        TextView hintBig;
        RelativeLayout viewIfTextExists;

        Context context;
        bool isReadonly;

        public string Text
        {
            get { return textInput.Text; }
            set
            {
                // The early return also skips the hint toggle, so when the new value equals the
                // current text the hint state stays as it was.
                if (textInput.Text == value)
                    return;
                textInput.Text = value;

                if (textInput.Text.Length > 0)
                    HideBigHint();
                else
                    ShowBigHint();
            }
        }

        public string Hint
        {
            get { return hintBig.Text; }
            set
            {
                if (hintBig.Text == value)
                    return;
                hintBig.Text = value;
                // Both hint views receive the same text.
                hintSmall.Text = value;
            }
        }

        public InputTypes InputType
        {
            get { return textInput.InputType; }
            set { textInput.InputType = value; }
        }

        public bool Readonly
        {
            get { return isReadonly; }
            set
            {
                isReadonly = value;
                textInput.Focusable = !isReadonly;
                // Clearing Focusable also clears focus in touch mode, so it is set back with it.
                textInput.FocusableInTouchMode = !isReadonly;
                hintBig.Focusable = !isReadonly;
            }
        }

        public TalderoTextInput(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.context = context;

            Android.Views.View.Inflate(context, Resource.Layout.TextInput, this);

            // The GetText, GetInt and other reads below index into this array, so its order must
            // match their indices.
            int[] attributes = new int[]{
                Resource.Attribute.Text,
                Resource.Attribute.Hint,
                Resource.Attribute.InputType,
                Resource.Attribute.Readonly,
                Resource.Attribute.TextSizeCustom,
                Resource.Attribute.TextColorCustom
                };

            TypedArray arr = context.ObtainStyledAttributes(attrs, attributes);

            String text = arr.GetText(0);
            String hint = arr.GetText(1);
            // A value of 0 is treated as not set, which leaves the layout's own input type in
            // place.
            int inputType = arr.GetInt(2, 0);
            isReadonly = arr.GetBoolean(3, false);
            float defaultSize = 20;
            // Size and color are applied only when they differ from these defaults. An explicit
            // size of 20 or a color of 68,68,68 therefore keeps whatever the layout defines.
            float size = arr.GetFloat(4, defaultSize);
            Color defaultColor = Color.Rgb(68, 68, 68);
            Color color = arr.GetColor(5, defaultColor);
            arr.Recycle();

            // Must run before the Text and Hint setters below, because they dereference the child
            // view fields.
            SetupOutlets();

            this.Text = text;
            this.Hint = hint;
            if (inputType != 0)
                textInput.InputType = (InputTypes)inputType;
            // Copies this layout's next-focus id only once, at construction; later changes to it
            // do not reach the inner field.
            textInput.NextFocusDownId = this.NextFocusDownId;
            this.FocusChange += This_FocusChange;
            this.Readonly = isReadonly;

            if (size != defaultSize)
            {
                textInput.TextSize = size;
                hintBig.TextSize = size;
            }

            if (color != defaultColor)
                textInput.SetTextColor(color);

            SetupButtons();

        }

        private void SetupOutlets()
        {
            hintBig = this.FindViewById<TextView>(Resource.Id.hintBig);
            viewIfTextExists = this.FindViewById<RelativeLayout>(Resource.Id.viewIfTextExists);
            hintSmall = this.FindViewById<TextView>(Resource.Id.hintSmall);
            textInput = this.FindViewById<EditText>(Resource.Id.textInput);
        }

        private void SetupButtons()
        {
            textInput.FocusChange += TextInput_FocusChange;
            hintBig.Click += HintBig_Click;

            // Sets the initial hint state even when the Text setter returned early because the
            // value matched the current text.
            if (Text.Length > 0)
                HideBigHint();
            else
                ShowBigHint();
        }

        /// <summary>
        /// Forwards any focus change on the outer layout, whether gained or lost, to the inner
        /// field.
        /// </summary>
        private void This_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (Readonly)
                return;

            textInput.RequestFocus();
        }

        private void TextInput_FocusChange(object sender, FocusChangeEventArgs e)
        {
            if (Readonly)
                return;

            if (e.HasFocus)
            {
                HideBigHint();
            }
            else
            {
                // Losing focus brings the big hint back only when the field is empty.
                if (textInput.Text.Length == 0)
                    ShowBigHint();
            }
        }

        private void HintBig_Click(object sender, EventArgs e)
        {
            if (Readonly)
                return;

            HideBigHint();

            textInput.RequestFocus();
            // The keyboard is shown with a forced show followed by a toggle; the cast with as
            // yields null if the service is not an InputMethodManager.
            var inputMethodManager = this.context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            inputMethodManager.ShowSoftInput(textInput, Android.Views.InputMethods.ShowFlags.Forced);
            inputMethodManager.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
        }

        private void ShowBigHint()
        {
            hintBig.Visibility = ViewStates.Visible;
            viewIfTextExists.Visibility = ViewStates.Gone;
        }

        private void HideBigHint()
        {
            hintBig.Visibility = ViewStates.Gone;
            viewIfTextExists.Visibility = ViewStates.Visible;
        }

        public void SetFilters(IInputFilter[] filters)
        {
            this.textInput.SetFilters(filters);
        }
    }
}
