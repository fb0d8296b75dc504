/*
 * A task type's delivery choice: assigned users only, or with supervisors too.
 */
namespace Core.Db.Models.Enums
{
    public enum TaskDeliveryOption
    {
        AssignedUsersOnly,
        AssignedUsersAndSupervisors
    }
}
