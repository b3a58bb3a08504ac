/*
 * Salutation titles Herr 1, Frau 2, Familie 3 with Strings keys; no type converter is attached.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    public enum Title
    {
        [LocalizableDescription("Title_Herr", typeof(Strings))]
        Herr = 1,
        [LocalizableDescription("Title_Frau", typeof(Strings))]
        Frau = 2,
        [LocalizableDescription("Title_Familie", typeof(Strings))]
        Familie = 3
    }
}
