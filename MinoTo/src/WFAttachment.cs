/*
 * Describes one attachment of an activity: its name, type, owning user, date, time and
 * description. It also holds the ids for each attachment kind side by side, and its arguments in
 * Arguments, which is null until assigned.
 */
using System;

namespace MinoTo
{
    public class WFAttachment
    {
        #region Properties
        public int ActivityId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public WFAttachmentType AttachmentType { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }

        // For workflow forms
        public int SysId { get; set; }
        public int FormId { get; set; }
        public int SubFormId { get; set; }
        public int ObjFPId { get; set; }

        // For KVStore attachment
        public int StoreId { get; set; }
        // For Image attachment
        public int ImageId { get; set; }

        /// <summary>
        /// Date and time are separate DateTime values.
        /// </summary>
        public DateTime ADate { get; set; }
        public DateTime ATime { get; set; }
        public string ADesc { get; set; }
        #endregion

        #region ReadOnlyProps
        public WFArgument[] Arguments { get; set; }
        #endregion

    }
}
