/*
 * Kinds of access that access rows and case grants carry.
 */
namespace Core.Db.Models.Enums
{
    public enum AccessType
    {
        Create,
        Update
    }
}
