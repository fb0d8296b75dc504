/*
 * Numbers new tasks per organization and tells whether a set of attachments makes a task
 * restricted.
 */
using Core.Db.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public interface ITasksHelper
    {
        long GenerateTaskNumber(long userId, long officeId, long organizationId);
        Task<bool> AnyAttachmentsRestricted(ICollection<TaskAttachment> attachments, long userId, long organizationId);
    }
}
