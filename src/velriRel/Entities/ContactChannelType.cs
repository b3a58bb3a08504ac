/*
 * Contact channel kinds, split into private and work variants for phone, mobile and email, plus
 * web and billing email, each tagged with a Strings description key. Values are explicit and skip
 * 3 and 4, so reordering members keeps their numbers, while casting 0, 3 or 4 yields an unnamed
 * value.
 */
using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Typen von Kontaktkanälen. Reflektiert Organisationsstruktur mit Trennung zwischen Firmen- und Privat-Kontaktkanälen
    /// </summary>
    [Serializable]
    public enum ContactChannelType
    {
        [LocalizableDescription("ContactChannelType_PhonePrivate", typeof(Strings))]
        PhonePrivate = 1,
        [LocalizableDescription("ContactChannelType_PhoneWork", typeof(Strings))]
        PhoneWork = 2,
        [LocalizableDescription("ContactChannelType_MobilePrivate", typeof(Strings))]
        MobilePrivate = 5,
        [LocalizableDescription("ContactChannelType_MobileWork", typeof(Strings))]
        MobileWork = 6,
        [LocalizableDescription("ContactChannelType_EmailPrivate", typeof(Strings))]
        EmailPrivate = 7,
        [LocalizableDescription("ContactChannelType_EmailWork", typeof(Strings))]
        EmailWork = 8,
        [LocalizableDescription("ContactChannelType_Web", typeof(Strings))]
        Web = 9,
        [LocalizableDescription("ContactChannelType_BillingEmail", typeof(Strings))]
        BillingEmail = 10,
    }
}
