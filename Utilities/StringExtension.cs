using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utilities
{
    public static class StringExtension
    {
        /// <summary>
        /// Throws on a null string. Either pattern must match the whole string; spaces are rejected
        /// first because the non-strict ".+" would accept them.
        /// </summary>
        public static bool IsValidEmail(this string email, bool strict){
            if(email.Contains(" ")){return false;}
            const string strictModeSchema = @"^[A-Z0-9a-z\._%+-]+@([A-Za-z0-9-]+\.)+[A-Za-z]{2,4}$";
            const string nonStrictModeSchema = @"^.+@([A-Za-z0-9-]+\.)+[A-Za-z]{2}[A-Za-z]*$";
            return new Regex(strict ? strictModeSchema : nonStrictModeSchema).IsMatch(email);
        }
        /// <summary>
        /// Checks the 3-7-1 weighted checksum over nine digits, with d9 the leftmost. Example:
        /// 011000015 gives 3*(0+0+0)+7*(1+0+1)+(1+0+5)=20, and 20 % 10 == 0. Shorter numbers are
        /// treated as having leading zeros, and signs are accepted by int.TryParse; a tenth digit
        /// fails.
        /// </summary>
        public static bool IsValidABARoutingNumber(this string routingNumber) {
            if (string.IsNullOrWhiteSpace(routingNumber)) return false;
            int number;
            if (!int.TryParse(routingNumber, out number)) return false;
            int d1 = number % 10; number /= 10;
            int d2 = number % 10; number /= 10;
            int d3 = number % 10; number /= 10;
            int d4 = number % 10; number /= 10;
            int d5 = number % 10; number /= 10;
            int d6 = number % 10; number /= 10;
            int d7 = number % 10; number /= 10;
            int d8 = number % 10; number /= 10;
            int d9 = number % 10; number /= 10;
            return number == 0 && ((3 * (d9 + d6 + d3) + 7 * (d8 + d5 + d2) + (d7 + d4 + d1)) % 10 == 0);
        }
    }
}
