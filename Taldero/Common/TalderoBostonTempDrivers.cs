/*
 * Fixed lookup table of temporary drivers, each holding names, a medallion and a license number,
 * with two static lookups over it. The constructor is private, so only this class creates
 * instances, and the shown ones all live in the static licenses dictionary built by its
 * initializer. fromLicense looks up by key and fromMedallion scans the values, and both return
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;


namespace Taldero.Common
{
	public class TalderoBostonTempDrivers
	{
		private TalderoBostonTempDrivers()
		{
		}

		/*
		 * Factory Methods
		 */
		public static TalderoBostonTempDrivers fromLicense(string License)
		{

			// Exact, case-sensitive key lookup. Each key equals its entry's License, so
			// fromLicense("585").License is "585". A null argument makes ContainsKey throw
			// ArgumentNullException.
			if (licenses.ContainsKey(License))
			{
				return licenses[License];
			}

			return null;
		}


		public static TalderoBostonTempDrivers fromMedallion(string Medallion)
		{

			// Linear scan that compares medallion text with ordinal string equality, so "55" does
			// not find the entry stored as "055". A null argument never matches and yields null.
			// Every medallion in the table is distinct, so at most one entry matches.
			foreach (KeyValuePair<string, TalderoBostonTempDrivers> keyVal in licenses)
			{
				if (keyVal.Value.Medallion.Equals(Medallion))
				{
					return keyVal.Value;
				}
			}
			return null;
		}


		public string FirstName
		{
			get;
			private set;
		}
		public string LastName
		{
			get;
			private set;
		}
		public string Medallion
		{
			get;
			private set;
		}
		public string License
		{
			get;
			private set;
		}

		public static Dictionary<string, TalderoBostonTempDrivers> licenses = new Dictionary<string, TalderoBostonTempDrivers>(){
			{ "585", new TalderoBostonTempDrivers() { FirstName = "Sam", LastName = "Porter", Medallion ="1318", License="585"} },
			{ "790", new TalderoBostonTempDrivers() { FirstName = "Tom", LastName = "Whitfield", Medallion ="655", License="790"} },
			{ "940", new TalderoBostonTempDrivers() { FirstName = "Ravi", LastName = "Mehta", Medallion ="145", License="940"} },
			{ "6982", new TalderoBostonTempDrivers() { FirstName = "Marie", LastName = "Dupont", Medallion ="761", License="6982"} },
			{ "1160", new TalderoBostonTempDrivers() { FirstName = "Greg", LastName = "Novak", Medallion ="456", License="1160"} },
			{ "1356", new TalderoBostonTempDrivers() { FirstName = "Linda", LastName = "Whitfield", Medallion = "425", License="1356"}},
			{ "8811", new TalderoBostonTempDrivers() { FirstName = "Peter", LastName = "Lindqvist", Medallion= "1807", License="8811"} },
			{ "309", new TalderoBostonTempDrivers() { FirstName = "Omar", LastName = "Farahani", Medallion = "860", License="309"} },
			{ "25731", new TalderoBostonTempDrivers() { FirstName = "Yusuf", LastName = "Haddad", Medallion = "055", License="25731"} },
			{ "26094", new TalderoBostonTempDrivers() { FirstName = "Carlos", LastName = "Ortega", Medallion = "28", License="26094"} },
			{ "3410", new TalderoBostonTempDrivers() { FirstName = "Ben", LastName = "Kramer", Medallion = "1399", License="3410"} },
		};
	}
}
