/*
 * Search categories with implicit values Offer 0 to Contact 3, each carrying a Strings description
 * key, with EnumDescriptionTypeConverter as converter.
 */
namespace velriRel.Entities
{
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SearchCategory
    {

        /// <summary>
        /// Inserting a member above another shifts every value below it.
        /// </summary>
        [LocalizableDescription("SearchCategory_Offer", typeof(Strings))]
        Offer, // Angebot
        [LocalizableDescription("SearchCategory_Order", typeof(Strings))]
        Order, // Auftrag
        [LocalizableDescription("SearchCategory_Customer", typeof(Strings))]
        Customer, // Kunde
        [LocalizableDescription("SearchCategory_Contact", typeof(Strings))]
        Contact, // Ansprechpartner
    }
}
