/*
 * User task priority from Low 1 to High 3; keys use the TaskUserPriority_ prefix rather than the
 * enum's name.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TimeLineEntryUserTaskPriority
    {
        /// <summary>
        /// Numeric comparison orders Low below Normal below High.
        /// </summary>
        [LocalizableDescription("TaskUserPriority_Low", typeof(Strings))]
        Low = 1,
        [LocalizableDescription("TaskUserPriority_Normal", typeof(Strings))]
        Normal = 2,
        [LocalizableDescription("TaskUserPriority_High", typeof(Strings))]
        High = 3

    }
}
