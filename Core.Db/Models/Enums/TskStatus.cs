/*
 * A task's workflow status: pending or reassigned.
 */
namespace Core.Db.Models.Enums
{
    public enum TskStatus
    {
        Pending,
        Reassigned
    }
}
