/*
 * Builds readable change logs for edited tasks and posts each one as a note through the note
 * helper. LogChanges compares two EditedTaskBasicInfo snapshots field by field, appending
 * translated old/new fragments and looking up type, subtype, user and group names in the database.
 * Dates go in as ~token~ placeholders, which GetFormattedTaskLogMessage later swaps for formatted
 * values. LogEscalatedTaskReassignment builds a multi-line log for a reassignment instead. The
 * date formatting helper holds state, so SetUserId is always called just before
 * GetDateTimeFormatString.
 */
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Helpers.Formatting;
using Core.Helpers.Translations;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public class TasksLogHelper : ITasksLogHelper
    {
        private readonly ITranslationsHelperBase _translationsHelperBase;
        private readonly IDateFormattingHelper _dateFormattingHelper;
        private readonly INoteTaskHelper _noteTaskHelper;
        /// <summary>
        /// Each call produces a new context, which is disposed at the end of the block that created
        /// it.
        /// </summary>
        private readonly Func<TrackerContext> _dbFactory;
        private readonly ITasksHelper _tasksHelper;
        /// <summary>
        /// Month/day/year with 12-hour time and an AM/PM marker. LogChanges uses it for the note it
        /// posts.
        /// </summary>
        public const string DateFormat = "MM/dd/yyyy hh:mm tt";

        public TasksLogHelper(ITranslationsHelperBase translationsHelperBase, IDateFormattingHelper dateFormattingHelper, INoteTaskHelper noteTaskHelper, Func<TrackerContext> dbFactory, ITasksHelper tasksHelper)
        {
            _translationsHelperBase = translationsHelperBase;
            _dateFormattingHelper = dateFormattingHelper;
            _noteTaskHelper = noteTaskHelper;
            _dbFactory = dbFactory;
            _tasksHelper = tasksHelper;
        }

        /// <summary>
        /// Returns the raw log with the date placeholders still in it, while the posted note has
        /// them replaced using DateFormat. If nothing changed, it returns an empty string and posts
        /// no note.
        /// </summary>
        public async Task<string> LogChanges(EditedTaskBasicInfo oldTask, EditedTaskBasicInfo newTask, Tsk oldTaskObject, Tsk newTaskObject, long userId, long organizationId, long officeId, long languageTemplateId, bool isAutoDispositionOn)
        {
            var log = string.Empty;
            if (newTask.TaskTypeId != oldTask.TaskTypeId)
            {
                using var db = _dbFactory.Invoke();
                var taskTypeIds = new[] { newTask.TaskTypeId, oldTask.TaskTypeId };
                // Only the two ids involved are loaded. First then throws if either type id has no
                // row.
                var taskTypes = await db.TaskTypes.Where(x => taskTypeIds.Contains(x.Id)).ToListAsync();
                var oldTaskTypeName = taskTypes.First(x => x.Id == oldTask.TaskTypeId).Name;
                var newTaskTypeName = taskTypes.First(x => x.Id == newTask.TaskTypeId).Name;
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.TASK_TYPE", languageTemplateId), oldTaskTypeName, newTaskTypeName) + ". ";
            }

            if (newTask.TaskSubTypeId != oldTask.TaskSubTypeId)
            {
                using var db = _dbFactory.Invoke();
                var taskSubTypeIds = new[] { newTask.TaskSubTypeId, oldTask.TaskSubTypeId };
                // Subtype ids are nullable, so x.Id is cast to long? to match the nullable id
                // array.
                var taskSubTypes = await db.TaskSubTypes.Where(x => taskSubTypeIds.Contains((long?)x.Id)).ToListAsync();
                // SingleOrDefault gives a null name when the subtype id is null or has no row, and
                // string.Format prints a null argument as empty text. Clearing a subtype therefore
                // logs an empty new name.
                var oldTaskSubTypeName = taskSubTypes.SingleOrDefault(x => x.Id == oldTask.TaskSubTypeId)?.Name;
                var newTaskSubTypeName = taskSubTypes.SingleOrDefault(x => x.Id == newTask.TaskSubTypeId)?.Name;
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.TASK_SUB_TYPE", languageTemplateId), oldTaskSubTypeName, newTaskSubTypeName) + ". ";
            }

            if (newTask.Title != oldTask.Title)
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.TITLE", languageTemplateId), oldTask.Title, newTask.Title) + ". ";
            if (newTask.Message != oldTask.Message)
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.MESSAGE", languageTemplateId), oldTask.Message, newTask.Message) + ". ";
            if (newTask.DueDate != oldTask.DueDate)
                log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.DUE.DATE", languageTemplateId), "~oldTask.dueDate~", "~newTask.dueDate~") + ". ";
            // Review fields are checked only when the new snapshot has a review date, so clearing
            // the review date logs nothing.
            if (newTask.ReviewDate.HasValue)
            {
                if (newTask.ReviewDate != oldTask.ReviewDate)
                    log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.CASE.REVIEW.DATE", languageTemplateId), "~oldTask.reviewDate~", "~newTask.reviewDate~") + ". ";
                // Notes are logged only if the new notes are non-null, differ from the old ones,
                // and at least one side has visible text. For example, old null and new "" differ
                // but are both blank, so nothing is logged.
                if (newTask.ReviewDateNotes != null && newTask.ReviewDateNotes != oldTask.ReviewDateNotes && (!string.IsNullOrWhiteSpace(newTask.ReviewDateNotes) || !string.IsNullOrWhiteSpace(oldTask.ReviewDateNotes)))
                    log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.CASE.REVIEW.NOTE", languageTemplateId), oldTask.ReviewDateNotes, newTask.ReviewDateNotes) + ". ";
            }

            using (var db = _dbFactory.Invoke())
            {
                // A null list versus a non-null list counts as a change even if the non-null list
                // is empty. Two lists are compared as sets, so [1,2] and [2,1,1] are equal.
                if ((newTask.AssignedUserIds == null && oldTask.AssignedUserIds != null) ||
                    (newTask.AssignedUserIds != null && oldTask.AssignedUserIds == null) ||
                    (newTask.AssignedUserIds != null && oldTask.AssignedUserIds != null && !new HashSet<long>(newTask.AssignedUserIds).SetEquals(oldTask.AssignedUserIds)))
                {
                    var oldUsers = string.Empty;
                    var newUsersList = string.Empty;

                    if (oldTask.AssignedUserIds != null)
                    {
                        // Old names come from oldTaskObject's loaded assignments, which must have
                        // User populated. Ids with no matching assignment are dropped.
                        oldUsers = string.Join(", ", oldTask.AssignedUserIds.Select(user => oldTaskObject.AssignedUsers.SingleOrDefault(u => u.User_Id == user)).Where(user => user != null).Select(user => user.User.Name));
                    }

                    if (newTask.AssignedUserIds != null)
                    {
                        // Loads users for every assignment on newTaskObject without tracking, then
                        // sets each assignment's User. This changes the passed entity so the names
                        // below can be read from it.
                        var newUsers = db.Users.AsNoTracking().Where(u => newTaskObject.AssignedUsers.Select(x => x.User_Id).ToList().Contains(u.Id)).ToList();
                        foreach (var user in newTaskObject.AssignedUsers)
                        {
                            user.User = newUsers.SingleOrDefault(u => u.Id == user.User_Id);
                        }
                        // The order follows newTask.AssignedUserIds. Ids whose assignment or user
                        // was not found are left out.
                        newUsersList = string.Join(", ", newTask.AssignedUserIds.Select(user => newTaskObject.AssignedUsers.SingleOrDefault(u => u.User_Id == user)).Where(user => user?.User != null).Select(user => user.User.Name));
                    }

                    log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.USERS", languageTemplateId), oldUsers, newUsersList) + ". ";
                }

                if ((newTask.UserGroupIds == null && oldTask.UserGroupIds != null) ||
                    (newTask.UserGroupIds != null && oldTask.UserGroupIds == null) ||
                    (newTask.UserGroupIds != null && oldTask.UserGroupIds != null && !new HashSet<long>(newTask.UserGroupIds).SetEquals(oldTask.UserGroupIds)))
                {
                    var oldUserGroups = string.Empty;
                    var newUserGroupsList = string.Empty;

                    if (oldTask.UserGroupIds != null)
                    {
                        // Needs each matching group assignment on oldTaskObject to have UserGroup
                        // loaded. Unmatched ids are skipped.
                        oldUserGroups = string.Join(", ", oldTask.UserGroupIds.Select(userGroup => oldTaskObject.UserGroups.SingleOrDefault(u => u.UserGroup_Id == userGroup)).Where(userGroup => userGroup != null).Select(userGroup => userGroup.UserGroup.Name));
                    }

                    if (newTask.UserGroupIds != null)
                    {
                        // Works like the user lookup above: it fills the UserGroup of each group
                        // on newTaskObject from an untracked query.
                        var newUserGroups = db.UserGroups.AsNoTracking().Where(u => newTaskObject.UserGroups.Select(x => x.UserGroup_Id).ToList().Contains(u.Id)).ToList();
                        foreach (var group in newTaskObject.UserGroups)
                        {
                            group.UserGroup = newUserGroups.SingleOrDefault(u => u.Id == group.UserGroup_Id);
                        }

                        newUserGroupsList = string.Join(", ", newTask.UserGroupIds.Select(userGroup => newTaskObject.UserGroups.SingleOrDefault(u => u.UserGroup_Id == userGroup)).Where(userGroup => userGroup?.UserGroup != null).Select(userGroup => userGroup.UserGroup.Name));
                    }

                    log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.USER_GROUPS", languageTemplateId), oldUserGroups, newUserGroupsList) + ". ";
                }
            }

            // Each fragment ends in ". ", so the log is non-blank once any change has been
            // appended.
            if (!string.IsNullOrWhiteSpace(log))
            {
                var formattedLog = GetFormattedTaskLogMessage(log, oldTask, newTask, DateFormat);
                // The note is attached to the task's id and timestamped with the current UTC time.
                await _noteTaskHelper.PostNoteTask(userId, organizationId, new[] { oldTaskObject.Id }, formattedLog, DateTimeOffset.UtcNow, officeId);
            }

            return log;
        }

        /// <summary>
        /// Always posts a note, even when only the header line is present. Unlike LogChanges, it
        /// returns exactly the text it posted. The header uses GetTranslationOrKey, so the key
        /// itself appears if no translation exists.
        /// </summary>
        public async Task<string> LogEscalatedTaskReassignment(Tsk task, EditedTaskBasicInfo oldTaskValues, string reassignReason, long userId, long organizationId, long officeId, long languageTemplateId)
        {
            var log = new StringBuilder("");
            log.AppendLine(_translationsHelperBase.GetTranslationOrKey("TASKS.CHANGE.LOG.REASSIGN", languageTemplateId));

            if (task.DueDate != oldTaskValues.DueDate)
            {
                // The due date is rendered here in the acting user's format, so no placeholders
                // remain in this log.
                log.AppendLine(FormatEscalatedDueDateLogMessage(task, oldTaskValues, userId, languageTemplateId) + ". ");
            }

            using (var db = _dbFactory.Invoke())
            {
                var usersNew = string.Empty;
                var newUserIds = new List<long>();

                if (task.AssignedUsers.Any())
                {
                    // New names come from task.AssignedUsers, which must have User loaded.
                    usersNew = string.Join(", ", task.AssignedUsers.Select(x => x.User.Name));
                    newUserIds = task.AssignedUsers.Select(k => k.User_Id).ToList();
                }

                // AssignedUserIds must be non-null here. If there were old users, an old-to-new
                // line is written even when the new list is empty. If there were none, a separate
                // "reassigned users" line is used only when new users exist.
                if (oldTaskValues.AssignedUserIds.Any())
                {
                    // Old names come from the database in query order, not in the order of the old
                    // id list.
                    var oldUsersList = db.Users.AsNoTracking().Where(u => oldTaskValues.AssignedUserIds.Contains(u.Id)).Select(k => k.Name).ToList();
                    log.AppendLine(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.USERS", languageTemplateId), string.Join(", ", oldUsersList), usersNew) + ". ");
                }
                else if (newUserIds.Any())
                {
                    log.AppendLine(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.CHANGE.LOG.REASSIGNED_USERS", languageTemplateId), usersNew));
                }

                var newUserGroupsList = string.Empty;
                var newGroupIds = new List<long>();

                if (task.UserGroups.Any())
                {
                    newUserGroupsList = string.Join(", ", task.UserGroups.Select(x => x.UserGroup.Name));
                    // Group ids are read from the loaded UserGroup navigation, not from the
                    // UserGroup_Id foreign key.
                    newGroupIds = task.UserGroups.Select(k => k.UserGroup.Id).ToList();
                }

                if (oldTaskValues.UserGroupIds.Any())
                {
                    // As with users, UserGroupIds must be non-null. Names are read fresh from the
                    // database.
                    var oldUserGroups = db.UserGroups.AsNoTracking().Where(u => oldTaskValues.UserGroupIds.Contains(u.Id)).Select(k => k.Name).ToList();
                    log.AppendLine(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.USER_GROUPS", languageTemplateId), string.Join(", ", oldUserGroups), newUserGroupsList) + ". ");
                }
                else if (newGroupIds.Any())
                {
                    log.AppendLine(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.CHANGE.LOG.REASSIGNED_USER_GROUPS", languageTemplateId), newUserGroupsList));
                }
            }

            // A reason made only of whitespace is still appended, because only null or empty
            // reasons are skipped.
            if (!string.IsNullOrEmpty(reassignReason))
            {
                log.AppendLine(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.CHANGE.LOG.REASSIGN_REASON", languageTemplateId), reassignReason));
            }

            await _noteTaskHelper.PostNoteTask(userId, organizationId, new[] { task.Id }, log.ToString(), DateTimeOffset.UtcNow, officeId);
            return log.ToString();
        }

        /// <summary>
        /// Formats the translated template with placeholders and then replaces them, the same way
        /// GetFormattedTaskLogMessage works but for due dates only. String.Replace with a null
        /// value removes the token, so a missing date leaves blank text.
        /// </summary>
        private string FormatEscalatedDueDateLogMessage(Tsk task, EditedTaskBasicInfo oldTaskValues, long userId, long languageTemplateId)
        {
            _dateFormattingHelper.SetUserId(userId);
            var dateFormat = _dateFormattingHelper.GetDateTimeFormatString();
            var messageTemplate = string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.LOG.DUE.DATE", languageTemplateId), "~oldTask.dueDate~", "~newTask.dueDate~");
            return messageTemplate
                .Replace("~oldTask.dueDate~", oldTaskValues.DueDate?.ToString(dateFormat))
                .Replace("~newTask.dueDate~", task.DueDate?.ToString(dateFormat));
        }

        /// <summary>
        /// Renders a raw log from LogChanges in the given user's date format instead of the fixed
        /// DateFormat.
        /// </summary>
        public string GetUserFormattedTaskLogMessage(long userId, string log, EditedTaskBasicInfo oldTaskValues, EditedTaskBasicInfo newTaskValues)
        {
            _dateFormattingHelper.SetUserId(userId);
            return GetFormattedTaskLogMessage(log, oldTaskValues, newTaskValues, _dateFormattingHelper.GetDateTimeFormatString());
        }

        private static string GetFormattedTaskLogMessage(string log, EditedTaskBasicInfo oldTaskValues, EditedTaskBasicInfo newTaskValues, string dateTimeFormat)
        {
            // A null date removes its token rather than printing a value. Trim drops the trailing
            // space left by the last ". " fragment.
            return log.Replace("~oldTask.dueDate~", oldTaskValues.DueDate?.ToString(dateTimeFormat))
                .Replace("~newTask.dueDate~", newTaskValues.DueDate?.ToString(dateTimeFormat))
                .Replace("~oldTask.reviewDate~", oldTaskValues.ReviewDate?.ToString(dateTimeFormat))
                .Replace("~newTask.reviewDate~", newTaskValues.ReviewDate?.ToString(dateTimeFormat))
                .Trim();
        }
    }
}
