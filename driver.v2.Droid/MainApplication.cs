using System;
using Android.App;
using Taldero.Common;

namespace driver.v2.Droid
{
    /// <summary>
    /// The application object: hands the platform to the core and gives the version strings sent
    /// at login. The version comes from the assembly (versionName 2.4.0, versionCode 240 in the
    /// manifest).
    /// </summary>
    [Application]
    public class MainApplication : Application, IDeviceService
    {
        /// <summary>
        /// A message for the driver, shown once by OnlineActivity when it resumes.
        /// </summary>
        public static string message;

        public string RuntimePlatform => "Android";

        public override void OnCreate()
        {
            base.OnCreate();
            DeviceService.instance = this;
        }

        static Version AppVersion => typeof(MainApplication).Assembly.GetName().Version;

        public static string getVersionString()
        {
            return string.Format("{0}.{1}.{2}", AppVersion.Major, AppVersion.Minor, AppVersion.Build);
        }

        public static string getVersionIdString()
        {
            return AppVersion.Revision.ToString();
        }

        public static string getFullVersionString()
        {
            return string.Format("{0} ({1})", getVersionString(), getVersionIdString());
        }
    }
}
