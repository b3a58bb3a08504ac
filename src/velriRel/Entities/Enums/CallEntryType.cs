/*
 * Call entry kinds numbered 0 to 4, each with a Strings description key, with
 * EnumDescriptionTypeConverter registered as the type's converter.
 */
namespace velriRel.Entities.Enums {
	/// <summary>
	/// Different Types of Call Entries possible.
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
	public enum CallEntryType {
		/// <summary>
		/// Unknown is 0, so a default or uninitialized value reads as Unknown.
		/// </summary>
		[LocalizableDescription("CallEntryType_Unknown", typeof(Strings))]
		Unknown = 0,
		[LocalizableDescription("CallEntryType_Inbound", typeof(Strings))]
		Inbound = 1,
		[LocalizableDescription("CallEntryType_Outbound", typeof(Strings))]
		Outbound = 2,
		[LocalizableDescription("CallEntryType_Missed", typeof(Strings))]
		Missed = 3,
		[LocalizableDescription("CallEntryType_Notanswered", typeof(Strings))]
		Notanswered = 4,
	}
}
