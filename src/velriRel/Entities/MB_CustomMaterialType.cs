/*
 * Six custom material choices, two each of Alu, Stahl and CNS, numbered 1 to 6, each tagged with a
 * Strings description key and using EnumDescriptionTypeConverter as the type converter.
 */
namespace velriRel.Entities
{
    using System;

    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum MB_CustomMaterialType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no member.
        /// </summary>
        [LocalizableDescription("MB_CustomMaterial_Alu1", typeof(Strings))]
        Alu1 = 1,
        [LocalizableDescription("MB_CustomMaterial_Alu2", typeof(Strings))]
        Alu2 = 2,
        [LocalizableDescription("MB_CustomMaterial_Stahl1", typeof(Strings))]
        Stahl1 = 3,
        [LocalizableDescription("MB_CustomMaterial_Stahl2", typeof(Strings))]
        Stahl2 = 4,
        [LocalizableDescription("MB_CustomMaterial_CNS1", typeof(Strings))]
        CNS1 = 5,
        [LocalizableDescription("MB_CustomMaterial_CNS2", typeof(Strings))]
        CNS2 = 6
    }
}
