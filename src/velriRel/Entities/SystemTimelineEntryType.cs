/*
 * System timeline event kinds with Strings description keys and EnumDescriptionTypeConverter;
 * values are explicit and not contiguous.
 */
namespace velriRel.Entities
{
    using System;

    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SystemTimelineEntryType
    {
        [LocalizableDescription("SystemTimelineEntryType_OfferCreated", typeof(Strings))]
        OfferCreated = 1,
        /// <summary>
        /// No member has value 2 or 6, so casting those integers yields an unnamed value that
        /// Enum.IsDefined rejects.
        /// </summary>
        [LocalizableDescription("SystemTimelineEntryType_OfferDenied", typeof(Strings))]
        OfferDenied = 3,
        [LocalizableDescription("SystemTimelineEntryType_OrderCreated", typeof(Strings))]
        OrderCreated = 4,
        [LocalizableDescription("SystemTimelineEntryType_OrderCompleted", typeof(Strings))]
        OrderCompleted = 5,
		[LocalizableDescription("SystemTimelineEntryType_OfferRequestDeclined", typeof(Strings))]
		OfferRequestDeclined = 7
    }
}
