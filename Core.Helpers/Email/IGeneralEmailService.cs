/*
 * Contract for mailing a task's assignees, either a plain notification carrying a status or one
 * whose body is the change log, formatted for each recipient from the old and new values.
 */
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using System.Threading.Tasks;

namespace Core.Helpers.Email
{
    public interface IGeneralEmailService
    {
        Task SendTaskEmailNotifications(Tsk task, long userId, string postNoteContext, string postNoteAttachmentsContext, TskNotificationStatus status);
        Task SendTaskEmailFormattedNotifications(Tsk task, long userId, string log, string postNoteAttachmentsContext, EditedTaskBasicInfo oldTaskValues, EditedTaskBasicInfo newTaskValues, TskSource source);
    }
}
