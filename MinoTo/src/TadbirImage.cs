/*
 * Holds one stored image or file: its bytes in ImageData with a separate Thumbnail, the FileName
 * and Ext, and the place it belongs to, given by workspace, SysId, form, sub-form, object and the
 * object's fiscal period. It also keeps the user id and name, the date and time, a title and a
 * description.
 */
using System;

namespace MinoTo
{
    /// <summary>
    /// A stored image or file with its owner and place.
    /// </summary>
    public class TadbirImage
    {
        public int Id { get; set; }
        public Guid ImageGuid { get; set; }
        public byte[] ImageData { get; set; }
        public byte[] Thumbnail { get; set; }
        public string FileName { get; set; }
        public string Ext { get; set; }
        public int WsId { get; set; }
        public int SysId { get; set; }
        public int FormId { get; set; }
        public int SubFormId { get; set; }
        public int ObjectId { get; set; }
        public int ObjectFPId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public DateTime IDate { get; set; }
        public DateTime ITime { get; set; }
        public string Title { get; set; }
        public string IDesc { get; set; }
    }
}
