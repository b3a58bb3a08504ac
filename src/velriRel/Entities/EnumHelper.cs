/*
 * Extension methods that find an attribute on a single enum member through reflection, returning
 * null when the attribute is absent.
 */
namespace velriRel.Entities
{
    using System;

    public static class EnumHelper
    {
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            // Only members declared on the enum itself are searched, and only the first matching
            // attribute is returned.
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length > 0) ? (T)attributes[0] : null;
        }

        public static string GetLocalizableDescription(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<LocalizableDescriptionAttribute>();
            return attribute == null ? null : attribute.Description;
        }

        public static string GetLanguageKey(this Enum enumVal)
        {
            var attribute = enumVal.GetAttributeOfType<LocalizableDescriptionAttribute>();
            // This gives the attribute's LangKey.
            return attribute == null ? null : attribute.LangKey;
        }
    }
}
