using System;

namespace velriRel.Entities
{
    /// <summary>
    /// Numbers match the stored database values, so none may be renumbered.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum EN1090 //Werte wie in der Datenbank abgelegt
    {
        [LocalizableDescription("EN1090_EXC0", typeof(Strings))]
        EXC0 = 0,
        [LocalizableDescription("EN1090_EXC1", typeof(Strings))]
        EXC1 = 1,
        [LocalizableDescription("EN1090_EXC2", typeof(Strings))]
        EXC2 = 2,
        [LocalizableDescription("EN1090_EXC3", typeof(Strings))]
        EXC3 = 3,
        //03 und 3.2 und 3,2 oder 32 ergab ursprüngliches nicht eindeutiges Mapping in der Alten DB
        [LocalizableDescription("EN1090_EXC3_2", typeof(Strings))]
        EXC3_2 = 4,
        //2.1, 2,1 und 21 ergab ursprüngliches nicht eindeutiges Mapping in der Alten DB
        [LocalizableDescription("EN1090_EXC2_1", typeof(Strings))]
        EXC2_1 = 5,
        //1.0, 1,0 und 10 ergab ursprüngliches nicht eindeutiges Mapping in der Alten DB
        [LocalizableDescription("EN1090_EXC1_0", typeof(Strings))]
        EXC1_0 = 6
    }
}
