using System;

namespace velriRel.Entities
{
	[Serializable]
	public enum OrderType
	{
		/// <summary>
		/// The order type selects the application profile named in each member's comment.
		/// </summary>
		[LocalizableDescription("OrderType_Offer", typeof(Strings))]
		Offer = 0, // Angebot -> velriRel<ApplicationProfile WorkContext="Projects" UserHabit="Offer"> 

		[LocalizableDescription("OrderType_Order", typeof(Strings))]
		Order = 1, // Order -> velriRel[ApplicationProfile WorkContext="Projects" UserHabit="Project"]

		[LocalizableDescription("OrderType_Internal", typeof(Strings))]
		Internal = 2 // Intern  -> velriRel[ApplicationProfile WorkContext="Projects" UserHabit="Internal"]
	}
}
