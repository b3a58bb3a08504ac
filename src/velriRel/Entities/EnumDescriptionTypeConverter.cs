/*
 * Turns enum values into display text for component-model type conversion. It uses the localized
 * description from a LocalizableDescriptionAttribute on the matching enum field, and falls back to
 * the field name.
 */
namespace velriRel.Entities
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // An undefined numeric value or a combined flags value has no field of that
                    // name, so fi is null.
                    var fi = value.GetType().GetField(value.ToString());

                    if (fi != null)
                    {
                        var attributes = (LocalizableDescriptionAttribute[])fi.GetCustomAttributes(
                                typeof(LocalizableDescriptionAttribute),
                                false);

                        // Only the first attribute counts when several are applied.
                        return (attributes.Length > 0) ? attributes[0].Description : value.ToString();
                    }
                }
                // Null values and values without a matching field become an empty string.
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
