/*
 * Stores attachments on a task and, when auto disposition is on, carries a new review date to the
 * task's single attached case. SetTaskAttachments loads the task with its attachments, adds the
 * new ones, sets the restricted flag, reads the attached cases on the same context and then saves
 * everything at once. Both case lookups run through one shared query.
 */
using Core.Db;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.Translations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public class TasksAttachments : ITasksAttachments
    {
        private readonly Func<TrackerContext> _dbFactory;
        private readonly ITranslationsHelperBase _translationsHelperBase;

        public TasksAttachments(Func<TrackerContext> dbFactory, ITranslationsHelperBase translationsHelperBase)
        {
            _dbFactory = dbFactory;
            _translationsHelperBase = translationsHelperBase;
        }

        /// <summary>
        /// Adds the attachments that the task does not hold yet and stores whether the task is
        /// restricted. With auto disposition on, a changed review date is stored on the task's case
        /// when it has exactly one. Returns the note text of the attachments added.
        /// </summary>
        public async Task<string> SetTaskAttachments(long taskId, AttachmentsMode mode, ICollection<TaskAttachment> attachments, bool isPrimaryTaskRestricted, bool isEditedTaskToBeRestricted, long userId, long organizationId, long officeId, long languageTemplateId, bool isAutoDispositionOn, DateTimeOffset? reviewDate = null, string reviewDateNotes = null, DateTimeOffset? oldReviewDate = null, string oldReviewDateNotes = null)
        {
            var log = string.Empty;
            using var db = _dbFactory.Invoke();
            // SingleAsync throws when no task has this id in the organization, so a task of
            // another organization is never changed.
            var task = await db.Tsks.Include(t => t.TaskAttachments).SingleAsync(t => t.Id == taskId && t.OrganizationId == organizationId);
            foreach (var attachment in attachments)
            {
                // Matches on entity type and id against the loaded collection, which also holds
                // attachments added earlier in this loop. So a case listed twice in the input is
                // added only once.
                if (task.TaskAttachments.Any(a => a.EntityType == attachment.EntityType && a.EntityId == attachment.EntityId))
                {
                    continue;
                }
                task.TaskAttachments.Add(new TaskAttachment
                {
                    EntityId = attachment.EntityId,
                    EntityType = attachment.EntityType,
                    TaskActionId = attachment.TaskActionId
                });
                // Each added attachment contributes one formatted sentence plus ". ". With no
                // translation the format is empty, leaving just ". " per attachment.
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.ATTACHMENT_ADDED", languageTemplateId), attachment.EntityType, attachment.EntityId) + ". ";
            }
            // The flag is stored even when no attachment was added.
            task.IsRestricted = isEditedTaskToBeRestricted;

            // Example: the same date with changed notes still writes. A null reviewDate leaves the
            // case as it is.
            if (isAutoDispositionOn && reviewDate.HasValue && (reviewDate != oldReviewDate || reviewDateNotes != oldReviewDateNotes))
            {
                // Uses this method's context rather than the public overload, whose context is
                // disposed before any save. That way the case edits are tracked and saved together
                // with the attachments; owner restriction is off so every attached case counts.
                var cases = await GetTaskCases(db, taskId, organizationId, userId, false);
                // With no attached case, or with several, nothing is written.
                if (cases.Count == 1)
                {
                    cases[0].ReviewDate = reviewDate;
                    cases[0].ReviewDateNotes = reviewDateNotes;
                }
            }

            await db.SaveChangesAsync();
            return log;
        }

        public async Task<List<Case>> GetTaskCases(long taskId, long organizationId, long userId, bool restrictCasesToOwner)
        {
            using var db = _dbFactory.Invoke();
            return await GetTaskCases(db, taskId, organizationId, userId, restrictCasesToOwner);
        }

        private static Task<List<Case>> GetTaskCases(TrackerContext db, long taskId, long organizationId, long userId, bool restrictCasesToOwner)
        {
            // caseIds stays a query, so Contains becomes a subquery and the cases come back in one
            // round trip.
            var caseIds = db.TaskAttachments.Where(a => a.TaskId == taskId && a.EntityType == EntityType.Case).Select(a => a.EntityId);
            return db.Cases.Where(c => caseIds.Contains(c.Id) && c.OrganizationId == organizationId && (!restrictCasesToOwner || c.OwnerId == userId)).ToListAsync();
        }
    }
}
