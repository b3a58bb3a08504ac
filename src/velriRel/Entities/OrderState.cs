using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Values 5 and 6 are absent, so stored states jump from 4 to 7; new states should not reuse
    /// them without checking stored data.
    /// </summary>
    [Serializable]
    public enum OrderState
    {
        /// <summary>
        /// Angebot in Bearbeitung
        /// </summary>
        [LocalizableDescription("OrderState_OfferInProcess", typeof(Strings))]
        OfferInProcess = 0, // Angebot in Bearbeitung
        /// <summary>
        /// Angebot pendent
        /// </summary>
        [LocalizableDescription("OrderState_OfferAwaiting", typeof(Strings))]
        OfferAwaiting = 1, // Angebot pendent
        /// <summary>
        /// Angebot Abgelehnt 
        /// </summary>
        [LocalizableDescription("OrderState_OfferDenied", typeof(Strings))]
        OfferDenied = 2, // Angebot Abgelehnt
        /// <summary>
        /// In Bearbeitung (Auftragsbestätigung ist zugewiesen)      
        /// </summary>
        [LocalizableDescription("OrderState_OrderInProcess", typeof(Strings))]
        OrderInProcess = 3, // In Bearbeitung (Auftragsbestätigung ist zugewiesen)
        /// <summary>
        /// Abgeschlossen. Auftrag nicht archiviert      
        /// </summary>
        [LocalizableDescription("OrderState_OrderCompleted", typeof(Strings))]
        OrderCompleted = 4, // Abgeschlossen Auftragsbestätigung ist zugewiesen
		/// <summary>
		/// Value 7 matches SystemTimelineEntryType.OfferRequestDeclined, and OfferDenied and
		/// OrderCompleted do not share numbers across the two enums.
		/// </summary>
		[LocalizableDescription("OrderState_OfferRequestDeclined", typeof(Strings))]
		OfferRequestDeclined = 7 // Anfrage Abgelehnt
    }
}
