/*
 * Tag names for clip entries, each string equal to its identifier; Type and Location also recur
 * with identical text in CameraXmlTag and ClipArchiveXmlTag.
 */
namespace _calnoTo.Xml.Clip
{
    public static class ClipXmlTag
    {
        public const string Type      = "Type";
        public const string Location  = "Location";
        public const string TimeStamp = "TimeStamp";
        public const string Comment   = "Comment";
        /// <summary>
        /// Group tags sit beside the per-clip Comment, so one clip carries both comments.
        /// </summary>
        public const string GroupId    = "GroupId";
        public const string GroupComment = "GroupComment";
        public const string FolderId  = "FolderId";
        public const string New       = "New";
    }
}
