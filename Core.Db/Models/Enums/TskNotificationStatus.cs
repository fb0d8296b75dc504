/*
 * A task notification status; its name starts the notification email's subject.
 */
namespace Core.Db.Models.Enums
{
    public enum TskNotificationStatus
    {
        New
    }
}
