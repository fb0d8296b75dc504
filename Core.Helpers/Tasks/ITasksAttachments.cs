/*
 * Adds attachments to a task and returns a log text naming those added. Also lists the cases
 * attached to a task, optionally only those owned by the given user.
 */
using Core.Db.Models;
using Core.Db.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public interface ITasksAttachments
    {
        Task<string> SetTaskAttachments(long taskId, AttachmentsMode mode, ICollection<TaskAttachment> attachments, bool isPrimaryTaskRestricted, bool isEditedTaskToBeRestricted, long userId, long organizationId, long officeId, long languageTemplateId, bool isAutoDispositionOn, DateTimeOffset? reviewDate = null, string reviewDateNotes = null, DateTimeOffset? oldReviewDate = null, string oldReviewDateNotes = null);
        Task<List<Case>> GetTaskCases(long taskId, long organizationId, long userId, bool restrictCasesToOwner);
    }
}
