/*
 * Attachment kinds for a user task, File 1, Folder 2, Url 3, each with a Strings description key
 * and EnumDescriptionTypeConverter.
 */
using System;

namespace velriRel.Entities
{
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum TimeLineEntryUserTaskAttachmentType
    {
        /// <summary>
        /// Default 0 matches no member.
        /// </summary>
        [LocalizableDescription("TimeLineEntryUserTaskAttachmentType_File", typeof(Strings))]
        File = 1,
        [LocalizableDescription("TimeLineEntryUserTaskAttachmentType_Folder", typeof(Strings))]
        Folder = 2,
        [LocalizableDescription("TimeLineEntryUserTaskAttachmentType_Url", typeof(Strings))]
        Url = 3
    }
}
