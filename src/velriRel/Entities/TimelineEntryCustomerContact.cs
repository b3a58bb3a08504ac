/*
 * Customer contact channel for a timeline entry, None 0 through Post 5, each with a Strings
 * description key and EnumDescriptionTypeConverter.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TimelineEntryCustomerContact //Kontaktkanal
    {
        /// <summary>
        /// Because None is 0, default(TimelineEntryCustomerContact) and an unset field both read as
        /// None rather than an unnamed value.
        /// </summary>
        [LocalizableDescription("TimelineEntryCustomerContact_None", typeof(Strings))]
        None = 0, //0 wird von DB als 0 zurückgegeben, Enum umbenennung
        [LocalizableDescription("TimelineEntryCustomerContact_Phone", typeof(Strings))]
        Phone = 1,
        [LocalizableDescription("TimelineEntryCustomerContact_Email", typeof(Strings))]
        Email = 2,
        [LocalizableDescription("TimelineEntryCustomerContact_Visit", typeof(Strings))]
        Visit = 3,
        [LocalizableDescription("TimelineEntryCustomerContact_Misc", typeof(Strings))]
        Misc = 4,
        [LocalizableDescription("TimelineEntryCustomerContact_Post", typeof(Strings))]
        Post = 5
    }
}
