// Stand-in for Xamarin.Essentials SecureStorage (the served package throws off a device): values kept, as
// on Android, in a private shared-preferences file of their own.
using System;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
	public static class SecureStorage
	{
		static ISharedPreferences Prefs => Android.App.Application.Context.GetSharedPreferences(Android.App.Application.Context.PackageName + ".xamarinessentials", FileCreationMode.Private);

		public static Task SetAsync(string key, string value)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			if (value == null)
				throw new ArgumentNullException(nameof(value));
			Prefs.Edit().PutString(key, value).Apply();
			return Task.CompletedTask;
		}

		public static Task<string> GetAsync(string key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));
			return Task.FromResult(Prefs.GetString(key, null));
		}
	}
}
