/*
 * Connects the Android app to the Freshchat support SDK. The first read of Instance builds the
 * manager, which initializes the SDK with app credentials, copies the driver's name, email and
 * phone from TalderoDataStore into the Freshchat user, and sets an Application user property.
 * Callers then use ShowFAQs for a driver-tagged FAQ screen or ShowChats for conversations. Every
 * SDK call goes through Freshchat.GetInstance on the application context.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Com.Freshchat.Consumer.Sdk;
using Model;
using driver.v2.Droid;

namespace driver.v2.Droid
{
    /// <summary>
    /// Lazily created singleton; constructing it configures the shared Freshchat SDK and pushes the
    /// current driver's profile, so the profile reflects TalderoDataStore at first access only.
    /// </summary>
    public class FreshchatManager
    {
        static FreshchatManager _instance;
        public static FreshchatManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Init assigns _instance, so later reads return that same object until Init
                    // runs again.
                    Init();
                }

                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Evaluated on each access; the application context lasts for the whole process, unlike an
        /// Activity.
        /// </summary>
        Context _context => Application.Context;

        public FreshchatManager()
        {
            // Runs first so the user and property calls below act on a configured SDK instance.
            InitFreshChat();
            // Reads TalderoDataStore at construction; fields must already hold the signed-in
            // driver or blank values are sent.
            FillFreshchatUserWithTalderoData();
            AddFCUserMetadata();
        }

        public static void Init()
        {
            // Calling Init again rebuilds the manager and re-sends whatever TalderoDataStore holds
            // at that moment.
            _instance = new FreshchatManager();
        }

        void AddFCUserMetadata()
        {
            Dictionary<string, string> Metadata = new Dictionary<string, string>();
            Metadata.Add("Application", "Driver");

            Freshchat.GetInstance(_context).SetUserProperties(Metadata);
        }

        void InitFreshChat()
        {
            var config = new FreshchatConfig("YOUR_FRESHCHAT_APP_ID", "YOUR_FRESHCHAT_APP_KEY");

            Freshchat.GetInstance(_context).Init(config);
        }

        void FillFreshchatUserWithTalderoData()
        {
            FreshchatUser user = Freshchat.GetInstance(_context).User;

            // Each setter returns the user, which allows the chain; SetPhone takes the country
            // code and the number as separate values.
            user.SetFirstName(TalderoDataStore.firstName).SetLastName(TalderoDataStore.lastName).SetEmail(TalderoDataStore.email)
            .SetPhone(TalderoDataStore.countryCode, TalderoDataStore.phoneNumber);

            Freshchat.GetInstance(_context).SetUser(user);
        }

        public void ShowFAQs()
        {
            Freshchat.ShowFAQs(_context, GetOptionsToShowDriversFaqOnly());
        }

        public void ShowChats()
        {
            Freshchat.ShowConversations(_context);
        }

        FaqOptions GetOptionsToShowDriversFaqOnly()
        {
            List<String> tagsList = new List<string>();
            tagsList.Add("driver");

            // Limits the FAQ screen to content tagged "driver", shown as categories under the
            // "FAQs" title.
            FaqOptions faqOptions = new FaqOptions()
            .FilterByTags(tagsList, "FAQs", FaqOptions.FilterType.Category);

            return faqOptions;
        }
    }
}
