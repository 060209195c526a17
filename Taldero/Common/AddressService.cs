/*
 * Formats geocoded address strings for display. CleanUpAddress strips a trailing country, an
 * optional state code and ZIP digits, and UseNyc shortens New York to NYC. The two driver-facing
 * methods choose between an address and its cross-street reference text. The reference-type names
 * Corner and Between are kept in one per-instance dictionary shared by both driver methods.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Taldero.Common
{
    public class AddressService
    {
        /// <summary>
        /// Group 1 is everything before a trailing ", US", ", USA" or ", United States". The second
        /// alternative also matches a bare "United States", which leaves group 1 empty.
        /// </summary>
        static Regex UsaRegex = new Regex(@"(.*)(,\s+(USA?)|(,\s+|^)(United States)$)");
        /// <summary>
        /// Group 1 is the text before the last ", XX" two-capital-letter code, group 2 is that
        /// code, and the optional group 3 is whitespace, five digits and anything after them to the
        /// end.
        /// </summary>
        static Regex StateRegex = new Regex(@"(.*),\s+([A-Z][A-Z])(\s+\d\d\d\d\d.*)?$");
        static Regex NYCRegex = new Regex(@"(.*),\s+New York$");

        /// <summary>
        /// Keys and values are identical. RepresentAddressForDriver scans the values, and
        /// RepresentReferenceForDriver indexes by key.
        /// </summary>
        Dictionary<string, string> validReferenceTypes;

        public AddressService()
        {
            validReferenceTypes = new Dictionary<string, string>()
                {
                    { "Corner", "Corner" },
                    { "Between", "Between" }
                };

        }
        /// <summary>
        /// Replaces every occurrence, not only a trailing one. For example, "10 Main St, New York,
        /// NY 10001" becomes "10 Main St, NYC 10001". A null address throws NullReferenceException.
        /// </summary>
        public string UseNyc(string address)
        {
            return address.Replace("New York, NY", "NYC").Replace(", New York", ", NYC");

        }


        /// <summary>
        /// Returns the airport code only for an exact, case-sensitive full-name match, and
        /// otherwise an empty string, including when Address is null.
        /// </summary>
        public string AddressToShortName(string Address)
        {
            Dictionary<string, string> validAirports = new Dictionary<string, string>()
                {
                    {"Newark Liberty International Airport", "EWR"},
                    {"John F. Kennedy International Airport", "JFK"},
                    {"LaGuardia Airport", "LGA"}

                };
            foreach (KeyValuePair<string, string> keyval in validAirports)
            {
                if (keyval.Key.Equals(Address))
                {
                    return keyval.Value;
                }
            }

            return string.Empty;
        }

        public string RepresentAddressForDriver(string address, string referenceAddress, string referenceType)
        {
            if (referenceType == null)

            {
                return address;
            }

            // The comparison is ordinal and case-sensitive, unlike RepresentReferenceForDriver, so
            // a referenceType of "corner" returns address here but still gets "Corner of" text
            // there.
            foreach (KeyValuePair<string, string> keyval in validReferenceTypes)
            {
                if (keyval.Value.Equals(referenceType))
                {
                    return referenceAddress;
                }

            }
            return address;

        }

        public string RepresentReferenceForDriver(string reference1, string reference2, string referenceType)
        {

            if (referenceType == null)
            {
                return string.Empty;
            }

            // For "between" with "1st Ave" and "2nd Ave", the result is "b/w 1st Ave and 2nd Ave".
            // An unrecognised type yields an empty string.
            if (referenceType.Equals(validReferenceTypes["Between"], StringComparison.OrdinalIgnoreCase))
            {
                return "b/w " + reference1 + " and " + reference2;
            }
            else if (referenceType.Equals(validReferenceTypes["Corner"], StringComparison.OrdinalIgnoreCase))
            {
                return "Corner of " + reference1 + " and " + reference2;
            }

            return string.Empty;
        }


        /**
         * The geocoder has interpreted the address as:
            400 1st Avenue, New York, NY, USA
         * Remove this trailing junk, return 400 1st Avenue, New York, NY
         */

        public static string CleanUpAddress(string longAddress, bool includeState = true)
        {
            // Regex.Split puts the empty text before the match at index 0 and the captured groups
            // after it, so index 1 is group 1. A null longAddress throws ArgumentNullException
            // here.
            if (UsaRegex.IsMatch(longAddress))
            {
                longAddress = UsaRegex.Split(longAddress)[1];
            }

            if (StateRegex.IsMatch(longAddress))
            {
                // For "10 Main St, Boston, MA 02110", parts[1] is "10 Main St, Boston" and
                // parts[2] is "MA". The ZIP in group 3 is dropped, and includeState false yields
                // "10 Main St, Boston".
                string[] parts = StateRegex.Split(longAddress);
                longAddress = parts[1];
                if (includeState)
                {
                    longAddress += ", " + parts[2];
                }

            }
            // Five-digit runs followed by a comma are removed first, then any remaining five-digit
            // run, wherever it appears in the string.
            longAddress = Regex.Replace(longAddress, "\\d{5},", string.Empty);
            longAddress = Regex.Replace(longAddress, "\\d{5}", string.Empty);

            return longAddress;
        }

    }
}
