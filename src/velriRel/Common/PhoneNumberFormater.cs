/*
 * Strips everything but digits and '+', then spaces out ten-digit numbers and +41 numbers with
 * nine digits; any other input is returned stripped.
 */
using System;
using System.Text.RegularExpressions;

namespace velriRel.Common
{
    public static class PhoneNumberFormater
    {
        public static string Format(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            value = new Regex("[^+\\d]").Replace(value, string.Empty);

            // Convert.ToInt64 drops the leading zero, so it is added back: 0123456789 → "0" + "12
            // 345 67 89".
            if (value.Length == 10)
                return "0" + Convert.ToInt64(value).ToString("### ### ## ##");

            if (Regex.IsMatch(value, @"^\+41(\d){9}$"))
                return Convert.ToInt64(value).ToString("+## ## ### ## ##");

            return value;
        }
    }
}
