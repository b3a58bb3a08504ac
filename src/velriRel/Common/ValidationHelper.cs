/*
 * Checks a contact channel value according to its type. Email types are checked by MailAddress
 * parsing, Web accepts any value, and every other type is checked as a phone number.
 */
using velriRel.Entities;
using System;
using System.Text.RegularExpressions;

namespace velriRel.Common
{
    public static class ContactChannelValidationProcessor
    {
        public static bool Validate(ContactChannelType type, string value)
        {
            // Any type not named here, including enum members added later, falls through to phone
            // number validation.
            return type == ContactChannelType.EmailWork ||
                type == ContactChannelType.EmailPrivate ||
                type == ContactChannelType.BillingEmail ?
                EmailValidator.Validate(value) :
                type == ContactChannelType.Web ?
                true :
                PhoneNumberValidator.Validate(value);
        }
    }

    public static class EmailValidator
    {
        /// <summary>
        /// Accepts a single address of the form name@domain, without a display name.
        /// </summary>
        public static bool Validate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Comparing the parsed address with the trimmed input rejects inputs that MailAddress
            // accepts but rewrites, such as an address wrapped in a display name.
            return System.Net.Mail.MailAddress.TryCreate(value, out var address) && address.Address == value.Trim();
        }
    }

    public static class PhoneNumberValidator
    {
        public static bool Validate(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // Whitespace is ignored when counting, so "012 345 67 89" counts as 10 characters and
            // passes.
            if (Regex.Replace(value, @"\s+", "").Length < 10)
                return false;

            // Digits, '+' and whitespace may appear anywhere, so a '+' in the middle is accepted.
            return Regex.IsMatch(value, @"^[0-9+\s]+$");
        }
    }
}
