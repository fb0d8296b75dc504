/*
 * Contract for task permission checks: create and update rights over attached restricted cases,
 * whether attachments restrict a task, the task's stored restriction flag, and creatorship.
 */
using Core.Db.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Permissions
{
    public interface ITasksPermissions
    {
        bool CanCreateTask(ICollection<TaskAttachment> attachments, bool hasAdminAccess, long userId, long organizationId);
        bool CanUpdateTask(ICollection<TaskAttachment> attachments, bool hasAdminAccess, long userId, long organizationId);
        Task<bool> IsCLPEntity(TaskAttachment attachment, long organizationId);
        Task<bool> IsTaskToBeRestricted(ICollection<TaskAttachment> attachments, long userId, long organizationId);
        Task<bool> IsTaskRestricted(long taskId, long userId, long organizationId);
        Task<bool> IsTaskCreator(Tsk task, long userId);
    }
}
