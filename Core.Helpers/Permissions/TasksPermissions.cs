/*
 * Each check opens its own context from the factory and disposes it. RestrictedCases turns
 * attachments into a query over the organization's restricted cases. The create and update checks
 * need a matching grant on each such case unless the caller is an admin. The restriction checks
 * only ask whether any such case exists.
 */
using Core.Db;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Permissions
{
    /// <summary>
    /// Case-level permissions (CLP) on tasks: a restricted case may be attached only by a user
    /// who holds a grant on that case, and a task with such an attachment is restricted.
    /// </summary>
    public class TasksPermissions : ITasksPermissions
    {
        private readonly Func<TrackerContext> _dbFactory;

        public TasksPermissions(Func<TrackerContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public bool CanCreateTask(ICollection<TaskAttachment> attachments, bool hasAdminAccess, long userId, long organizationId)
        {
            // Admin access short-circuits the check, so no query runs.
            return hasAdminAccess || HasGrantOnRestrictedCases(attachments, userId, organizationId, AccessType.Create);
        }

        /// <summary>
        /// A Create grant does not satisfy this check; each restricted case needs its own Update
        /// grant.
        /// </summary>
        public bool CanUpdateTask(ICollection<TaskAttachment> attachments, bool hasAdminAccess, long userId, long organizationId)
        {
            return hasAdminAccess || HasGrantOnRestrictedCases(attachments, userId, organizationId, AccessType.Update);
        }

        /// <summary>
        /// A non-case attachment, or a case of another organization, yields false.
        /// </summary>
        public async Task<bool> IsCLPEntity(TaskAttachment attachment, long organizationId)
        {
            using var db = _dbFactory.Invoke();
            return await RestrictedCases(db, new[] { attachment }, organizationId).AnyAsync();
        }

        /// <summary>
        /// An empty list, or one without case attachments, yields false.
        /// </summary>
        public async Task<bool> IsTaskToBeRestricted(ICollection<TaskAttachment> attachments, long userId, long organizationId)
        {
            using var db = _dbFactory.Invoke();
            return await RestrictedCases(db, attachments, organizationId).AnyAsync();
        }

        public async Task<bool> IsTaskRestricted(long taskId, long userId, long organizationId)
        {
            using var db = _dbFactory.Invoke();
            // An unknown task, or one of another organization, yields the default false.
            return await db.Tsks.Where(t => t.Id == taskId && t.OrganizationId == organizationId).Select(t => t.IsRestricted).SingleOrDefaultAsync();
        }

        public Task<bool> IsTaskCreator(Tsk task, long userId)
        {
            // This compares the passed task's UserId only and does not reload the task.
            return Task.FromResult(task.UserId == userId);
        }

        private bool HasGrantOnRestrictedCases(ICollection<TaskAttachment> attachments, long userId, long organizationId, AccessType accessType)
        {
            using var db = _dbFactory.Invoke();
            // All over an empty set is true, so with no restricted case attached anyone passes.
            // Example: two restricted cases with a grant on one only give false.
            return RestrictedCases(db, attachments, organizationId)
                .All(c => db.CasePermissions.Any(p => p.CaseId == c.Id && p.UserId == userId && p.AccessType == accessType));
        }

        /// <summary>
        /// The attached cases of the organization that are under case-level permissions.
        /// </summary>
        private static IQueryable<Case> RestrictedCases(TrackerContext db, IEnumerable<TaskAttachment> attachments, long organizationId)
        {
            // Only Case attachments count. The ids are listed in memory so that Contains becomes
            // an IN list in SQL.
            var caseIds = attachments.Where(a => a.EntityType == EntityType.Case).Select(a => a.EntityId).ToList();
            // The query is returned unexecuted, so callers must run Any or All on it before their
            // context is disposed.
            return db.Cases.Where(c => caseIds.Contains(c.Id) && c.OrganizationId == organizationId && c.IsRestricted);
        }
    }
}
