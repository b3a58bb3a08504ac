/*
 * Four hour categories numbered 1 to 4, each with a Strings description key, using
 * EnumDescriptionTypeConverter as the registered type converter.
 */
namespace velriRel.Entities
{
    using System;

    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum MB_HoursDescription
    {
        /// <summary>
        /// No member is 0, so default(MB_HoursDescription) is unnamed.
        /// </summary>
        [LocalizableDescription("MB_HoursDescription_Avor", typeof(Strings))]
        Avor = 1,
        [LocalizableDescription("MB_HoursDescription_Werkstatt_Fraesen", typeof(Strings))]
        Werkstatt_Fraesen = 2,
        [LocalizableDescription("MB_HoursDescription_Werkstatt", typeof(Strings))]
        Werkstatt = 3,
        [LocalizableDescription("MB_HoursDescription_Montage", typeof(Strings))]
        Montage = 4
    }
}
