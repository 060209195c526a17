/*
 * Offers two buttons: one opens the FAQs and the other opens a support chat. Both go through the
 * shared FreshchatManager instance.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace driver.v2.Droid.Activities.Menu.Help
{
    /// <summary>
    /// Help through Freshchat: the drivers' FAQs or a conversation with support.
    /// </summary>
    [Activity(Label = "HelpActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HelpActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.help);

            // Neither button makes a request of its own, so this screen shows no overlay.
            FindViewById<View>(Resource.Id.btnFaqs).Click += (sender, e) => FreshchatManager.Instance.ShowFAQs();
            FindViewById<View>(Resource.Id.btnChat).Click += (sender, e) => FreshchatManager.Instance.ShowChats();
        }
    }
}
