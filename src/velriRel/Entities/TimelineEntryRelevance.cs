/*
 * Timeline entry relevance by area, Planning 1, Correspondence 2, Production 3, each with a
 * Strings description key and EnumDescriptionTypeConverter.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TimelineEntryRelevance //Abteilung
    {
        /// <summary>
        /// Default 0 is not a member.
        /// </summary>
        [LocalizableDescription("TimelineEntryRelevance_Planning", typeof(Strings))]
        Planning = 1,
        [LocalizableDescription("TimelineEntryRelevance_Correspondence", typeof(Strings))]
        Correspondence = 2,
        [LocalizableDescription("TimelineEntryRelevance_Production", typeof(Strings))]
        Production = 3
    }
}
