/*
 * Modes for attachments; Add is the only value defined.
 */
namespace Core.Db.Models.Enums
{
    public enum AttachmentsMode
    {
        Add
    }
}
