using Core.Db;
using Core.Db.Models;
using Core.Helpers.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public class TasksHelper : ITasksHelper
    {
        private readonly Func<TrackerContext> _dbFactory;
        private readonly ITasksPermissions _tasksPermissions;

        public TasksHelper(Func<TrackerContext> dbFactory, ITasksPermissions tasksPermissions)
        {
            _dbFactory = dbFactory;
            _tasksPermissions = tasksPermissions;
        }

        /// <summary>
        /// Task numbers count up per organization: the next one follows the highest it has used.
        /// </summary>
        public long GenerateTaskNumber(long userId, long officeId, long organizationId)
        {
            using var db = _dbFactory.Invoke();
            return (db.Tsks.Where(t => t.OrganizationId == organizationId).Max(t => (long?)t.TaskNumber) ?? 0) + 1;
        }

        /// <summary>
        /// True when any attachment is a case of the organization under case-level permissions.
        /// </summary>
        public Task<bool> AnyAttachmentsRestricted(ICollection<TaskAttachment> attachments, long userId, long organizationId)
        {
            return _tasksPermissions.IsTaskToBeRestricted(attachments, userId, organizationId);
        }
    }
}
