/*
 * The kind of entity an attachment names; only Case attachments affect restriction.
 */
namespace Core.Db.Models.Enums
{
    public enum EntityType
    {
        Case,
        Item
    }
}
