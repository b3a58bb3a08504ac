/*
 * User task progress states Open 1, InProcess 2, Done 3, with TaskUserState_ description keys and
 * EnumDescriptionTypeConverter.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TimeLineEntryUserTaskState
    {
        /// <summary>
        /// No member is 0, so the default value is unnamed.
        /// </summary>
        [LocalizableDescription("TaskUserState_Open", typeof(Strings))]
        Open = 1,
        [LocalizableDescription("TaskUserState_InProcess", typeof(Strings))]
        InProcess = 2,
        [LocalizableDescription("TaskUserState_Done", typeof(Strings))]
        Done = 3
    }
}
