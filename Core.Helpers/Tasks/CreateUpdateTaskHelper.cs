/*
 * Validates, creates, edits and reassigns tasks (Tsk entities) within one organization, using a
 * TrackerContext that the caller passes in. PrecheckNewTask checks attachment restriction and
 * office permission, and resolves assignee ids into the User and UserGroup lists that SaveNewTask
 * takes. SaveNewTask may add supervisors to those same lists before saving. PerformUpdateTask
 * takes a snapshot of the stored values, validates the request and logs the differences. It then
 * rewrites assignments inside a transaction and syncs attachments after commit. Validation
 * failures come back as a translated message, where an empty string means success.
 */
using AutoMapper;
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.AutoDispo;
using Core.Helpers.Email;
using Core.Helpers.Exceptions;
using Core.Helpers.Helpers;
using Core.Helpers.Permissions;
using Microsoft.EntityFrameworkCore;
using Core.Helpers.Translations;
using Core.Helpers.Users;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    /// <summary>
    /// Holds no state of its own beyond the injected collaborators. Every method works on the
    /// TrackerContext and entities the caller supplies, so change tracking and the context lifetime
    /// belong to the caller.
    /// </summary>
    public class CreateUpdateTaskHelper : ICreateUpdateTaskHelper
    {
        private readonly IGeneralEmailService _emailService;
        private readonly IPermissionsHelper _permissionsHelper;
        private readonly ITasksHelper _tasksHelper;
        private readonly ITasksAttachments _tasksAttachments;
        private readonly ITranslationsHelperBase _translationsHelperBase;
        private readonly ITasksPermissions _tasksPermissions;
        private readonly ITasksLogHelper _tasksLogHelper;
        private readonly IFormHelper _formHelper;
        private readonly IFormTaskHelper _formTaskHelper;
        private readonly IUserHelper _userHelper;
        private readonly IAutoDispoHelper _autoDispoHelper;
        private readonly IMapper _mapper;

        public CreateUpdateTaskHelper(
            IGeneralEmailService emailService,
            IPermissionsHelper permissionsHelper,
            ITasksHelper tasksHelper,
            ITasksAttachments tasksAttachments,
            ITranslationsHelperBase translationsHelperBase,
            ITasksPermissions tasksPermissions,
            ITasksLogHelper tasksLogHelper,
            IFormHelper formsHelper,
            IFormTaskHelper formTaskHelper,
            IUserHelper userHelper,
            IAutoDispoHelper autoDispoHelper,
            IMapper mapper)
        {
            _emailService = emailService;
            _permissionsHelper = permissionsHelper;
            _tasksHelper = tasksHelper;
            _tasksAttachments = tasksAttachments;
            _translationsHelperBase = translationsHelperBase;
            _tasksPermissions = tasksPermissions;
            _tasksLogHelper = tasksLogHelper;
            _formHelper = formsHelper;
            _formTaskHelper = formTaskHelper;
            _userHelper = userHelper;
            _autoDispoHelper = autoDispoHelper;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns a tuple of error message, resolved users and resolved groups. The checks run in
        /// a fixed order: attachment restriction, office permission, users, groups, then task
        /// actions. The first failure returns at once with whatever was resolved so far. For
        /// example, with AssignedUserIds [5, 9] where only 5 exists, the tuple holds the formatted
        /// TASK.USER_NOT_FOUND message for 9 plus a users list containing user 5.
        /// </summary>
        public async Task<Tuple<string, List<User>, List<UserGroup>>> PrecheckNewTask(NewTaskBasicInfo newTask, TrackerContext db, long userId, long organizationId, long officeId, bool hasAdminAccess, long languageTemplateId)
        {
            var users = new List<User>();
            var userGroups = new List<UserGroup>();

            var anyAttachmentsCLPRestricted = false;
            if (newTask.TaskAttachments.Count > 0)
            {
                // The restriction lookup runs only when attachments exist. With no attachments the
                // flag stays false, and the office-permission branch below applies.
                anyAttachmentsCLPRestricted = await _tasksHelper.AnyAttachmentsRestricted(newTask.TaskAttachments, userId, organizationId);
                if (anyAttachmentsCLPRestricted)
                {
                    // A restricted attachment must be the only attachment. Two attachments, either
                    // of them restricted, are rejected before any permission check.
                    if (newTask.TaskAttachments.Count > 1)
                    {
                        var error = _translationsHelperBase.GetTranslationOrEmpty("TASK.CLP.ERROR.MULTIPLE_ATTACHMENTS",languageTemplateId);
                        return Tuple.Create(error, users, userGroups);
                    }

                    // For a single restricted attachment, CanCreateTask takes the place of the
                    // office-level permission check below. That office check is skipped when this
                    // branch passes.
                    var canCreateTask = _tasksPermissions.CanCreateTask(newTask.TaskAttachments, hasAdminAccess, userId, organizationId);
                    if(!canCreateTask)
                    {
                        var error = _translationsHelperBase.GetTranslationOrEmpty("TASK.CLP.ERROR.NO_PERMISSION", languageTemplateId);
                        return Tuple.Create(error, users, userGroups);
                    }
                }
            }

            // Runs when nothing restricted is attached. Non-admins then need Create access on the
            // organization for the current office.
            if (!newTask.TaskAttachments.Any() || !anyAttachmentsCLPRestricted)
            {
                if (!hasAdminAccess && !_permissionsHelper.HasAccess<ACLOrganizations, Organization>(ModelType.Organization, AccessType.Create, organizationId, officeId, userId, true))
                {
                    var error = _translationsHelperBase.GetTranslationOrEmpty("GENERAL.NO_PERMISSION_CURRENT_OFFICE", languageTemplateId);
                    return Tuple.Create(error, users, userGroups);
                }
            }

            foreach (var uid in newTask.AssignedUserIds)
            {
                // Tries the organization's own users first. When no match is found, it falls back
                // to GetExternalUser, so an id resolves either way or produces a USER_NOT_FOUND
                // error formatted with that id.
                var user = await db.Users.SingleOrDefaultAsync(u => u.Id == uid && u.OrganizationId == organizationId);
                if (user != null)
                {
                    users.Add(user);
                }
                else
                {
                    var externalUser = await _userHelper.GetExternalUser(db, uid, organizationId);
                    if (externalUser != null)
                    {
                        users.Add(externalUser);
                    }
                    else
                    {
                        var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USER_NOT_FOUND", languageTemplateId);
                        // The translated text is used as a format string with the id as argument
                        // 0. If the translation is empty, the message is empty too, and the caller
                        // cannot tell it from success.
                        var error = string.Format(errorTranslation, uid);
                        return Tuple.Create(error, users, userGroups);
                    }
                }
            }

            foreach (var ugid in newTask.UserGroupIds)
            {
                // Groups must belong to the organization. There is no external fallback for
                // groups.
                var userGroup = await db.UserGroups.SingleOrDefaultAsync(ug => ug.Id == ugid && ug.OrganizationId == organizationId);
                if (userGroup != null)
                {
                    userGroups.Add(userGroup);
                }
                else
                {
                    var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USERGROUP_NOT_FOUND", languageTemplateId);
                    var error = string.Format(errorTranslation, ugid);
                    return Tuple.Create(error, users, userGroups);
                }
            }

            // Runs after assignee resolution, so a missing user or group is reported before a
            // missing task action.
            if (!await DoAllActionsExist(newTask.TaskAttachments, newTask.TaskTypeId, db, organizationId))
            {
                var error = _translationsHelperBase.GetTranslationOrEmpty("TASK.TASK_ACTION_NOT_FOUND", languageTemplateId);
                return Tuple.Create(error, users, userGroups);
            }

            return Tuple.Create(string.Empty, users, userGroups);
        }

        /* Method exist because of this issue in Entity Framework: https://github.com/dotnet/efcore/issues/23704. */
        private async Task<bool> DoAllActionsExist(ICollection<TaskAttachment> taskAttachments, long taskTypeId, TrackerContext db, long organizationId)
        {
            // Returns true for an empty attachment list or when no attachment carries a
            // TaskActionId. Otherwise the distinct action ids are counted in the organization and
            // compared. For example, ids [3, 3, 7, null] reduce to {3, 7}. If only action 3 exists
            // in the organization, 1 ≠ 2 and the result is false.
            var doAllActionsExist = true;
            if (taskAttachments.Any())
            {
                var taskActionIds = taskAttachments.Select(a => a.TaskActionId).Where(a => a.HasValue).ToList();
                if (taskActionIds.Any())
                {
                    //Verify that all actions are present in TaskActions
                    var taskType = await db.TaskTypes.SingleAsync(t => t.Id == taskTypeId && t.OrganizationId == organizationId);
                    // Counts only actions whose OrganizationId matches. An action id from another
                    // organization is treated as missing.
                    var foundActionsCount = await db.TaskActions.Where(a => a.OrganizationId == organizationId && taskActionIds.Distinct().Contains(a.Id)).CountAsync();


                    // Both sides use Distinct, so a repeated action id does not make the counts
                    // disagree.
                    doAllActionsExist = foundActionsCount == taskActionIds.Distinct().Count();
                }
            }
            return doAllActionsExist;
        }

        /// <summary>
        /// Expects users and userGroups already resolved, as PrecheckNewTask returns them. The
        /// lists are changed in place: supervisors are appended and stay visible to the caller.
        /// Sets newTask.CreatorId on the input object. Saves the task before creating attachments
        /// because those need the generated task id. Returns the new task's id.
        /// </summary>
        public async Task<long> SaveNewTask(NewTaskBasicInfo newTask, TrackerContext db, long userId, long organizationId, long officeId, long languageTemplateId, List<User> users, List<UserGroup> userGroups, bool sendTaskCreationEmail = true)
        {
            //Create new Task
            newTask.CreatorId = userId;
            // New tasks always start as Pending with source ECMS and no update date. TaskNumber
            // comes from the tasks helper based on user, office and organization.
            Tsk task = new Tsk
            {
                TaskNumber = _tasksHelper.GenerateTaskNumber(userId, officeId, organizationId),
                Title = newTask.Title,
                Message = newTask.Message,
                DateCreated = DateTimeOffset.UtcNow,
                DateUpdated = null,
                Status = TskStatus.Pending,
                AssignedUsers = new List<TskUser>(),
                UserGroups = new List<UserGroupTsk>(),
                AssignedGroups = new List<TskGroup>(),
                TaskAttachments = new List<TaskAttachment>(),
                Notes = new List<NoteTask>(),
                Items = new List<ItemViewModel>(),
                OrganizationId = organizationId,
                OfficeId = officeId,
                Source = TskSource.ECMS,
                DueDate = newTask.DueDate,
                TaskTypeId = newTask.TaskTypeId,
                TaskSubTypeId = newTask.TaskSubTypeId
            };

            // SingleOrDefaultAsync on a bool projection gives false when the organization row is
            // missing, so supervisor delivery is then off.
            bool isSupervisorEnabled = await db.Organizations.Where(x => x.Id == organizationId).Select(x => x.AddUserSupervisor).SingleOrDefaultAsync();
            // With supervisors disabled, the option is forced to AssignedUsersOnly. With
            // supervisors enabled, it comes from the task type. Any other value, including null
            // when the task type is not found, leads into the supervisor branch.
            TaskDeliveryOption? taskDeliveryOption = isSupervisorEnabled ? (await db.TaskTypes.Where(t => t.OrganizationId == organizationId && t.Id == newTask.TaskTypeId).FirstOrDefaultAsync())?.TaskDeliveryOption : TaskDeliveryOption.AssignedUsersOnly;
            if (taskDeliveryOption != TaskDeliveryOption.AssignedUsersOnly)
            {
                List<long> userIds = users.Select(x => x.Id).ToList();
                // Loads supervisor links for all assigned users in one query, including the
                // supervisor user and the supervisor group, so both can be attached without
                // further queries.
                var usersSupervisors = await db.UserSupervisors
                                                .Include(x => x.SupervisorUser)
                                                .Include(x => x.SupervisorUserGroup)
                                                .Where(x => userIds.Contains(x.UserId) && x.OrganizationId == organizationId)
                                                .ToListAsync();

                // A link can point to a user, a group or both. Each part is filtered by its own
                // id, so a link contributes only what it actually sets.
                List<User> supervisorUsers = usersSupervisors.Where(x => x.SupervisorUserId.HasValue).Select(x => x.SupervisorUser).ToList();
                foreach (var user in supervisorUsers)
                {
                    users.Add(user);
                }
                List<UserGroup> supervisorGroups = usersSupervisors.Where(x => x.SupervisorUserGroupId.HasValue).Select(x => x.SupervisorUserGroup).ToList();
                foreach (var group in supervisorGroups)
                {
                    userGroups.Add(group);
                }
            }

            // Deduplicates by user id while building the join rows. This matters once supervisors
            // are appended. For example, if users are [1, 2] and user 1's supervisor is user 2,
            // the list becomes [1, 2, 2] but only rows for 1 and 2 are created.
            foreach (var user in users)
            {
                if (task.AssignedUsers.Any(x => x.User_Id == user.Id)) continue;
                task.AssignedUsers.Add(new TskUser
                {
                    User_Id = user.Id,
                    User = user
                });
            }
            // Same deduplication for groups, keyed by UserGroup_Id.
            foreach (var userGroup in userGroups)
            {
                if (task.UserGroups.Any(x => x.UserGroup_Id == userGroup.Id)) continue;
                task.UserGroups.Add(new UserGroupTsk
                {
                    UserGroup_Id = userGroup.Id,
                    UserGroup = userGroup
                });
            }
            // Single throws if the creator id is not a user in the context.
            task.User = db.Users.Single(u => u.Id == newTask.CreatorId);
            // Loads the subtype navigation only when an id is set. Single throws if that id does
            // not exist.
            task.TaskSubType = task.TaskSubTypeId.HasValue ? db.TaskSubTypes.Single(x => x.Id == task.TaskSubTypeId) : null;

            db.Tsks.Add(task);
            // This first save assigns task.Id, which the attachment rows and SetTaskAttachments
            // below depend on.
            await db.SaveChangesAsync();

            //Creating TaskAttachments
            var taskAttachments = new List<TaskAttachment>();
            // Copies only entity id, entity type and action id from each requested attachment onto
            // fresh rows tied to the saved task.
            foreach (var attachment in newTask.TaskAttachments)
            {
                var taskAttachment = new TaskAttachment
                {
                    TaskId = task.Id,
                    Task = task,
                    EntityId = attachment.EntityId,
                    EntityType = attachment.EntityType,
                    TaskActionId = attachment.TaskActionId
                };

                taskAttachments.Add(taskAttachment);
            }

            string postNoteAttachmentsContext = string.Empty;

            if (taskAttachments.Count > 0)
            {
                // The restriction flag is computed from the new attachment rows just before the
                // call. The returned text becomes the attachments section of the creation email.
                postNoteAttachmentsContext = await _tasksAttachments.SetTaskAttachments(
                                                                                    task.Id,
                                                                                    AttachmentsMode.Add,
                                                                                    taskAttachments,
                                                                                    false,
                                                                                    await _tasksPermissions.IsTaskToBeRestricted(taskAttachments, userId, organizationId),
                                                                                    userId,
                                                                                    organizationId,
                                                                                    officeId,
                                                                                    languageTemplateId, 
                                                                                    false);
            }

            // Callers can pass false to skip the email. The task and attachments are saved either
            // way.
            if (sendTaskCreationEmail)
            {
                await _emailService.SendTaskEmailNotifications(task, userId, string.Empty, postNoteAttachmentsContext, TskNotificationStatus.New);
            }

            return task.Id;
        }

        /// <summary>
        /// Returns an empty string on success, or a translated error. Validation (review date,
        /// assignees, actions, restriction) finishes before anything is written. After logging,
        /// assignment rows are rewritten in a transaction, form data is saved unless isMassUpdate,
        /// and attachments are synced after commit. Mass updates skip restriction checks, form data
        /// and attachments.
        /// </summary>
        public async Task<string> PerformUpdateTask(TrackerContext db, EditedTaskBasicInfo taskUpdate, Tsk taskFromDb, bool isMassUpdate, bool updateTaskMessage, long organizationId, long officeId, long userId, bool hasAdminAccess, bool restrictCasesToOwner, long languageTemplateId)
        {
            string errorMessage = string.Empty;

            DateTimeOffset updateDate = DateTimeOffset.UtcNow;
            // Read before any change, so SetTaskAttachments later gets the restriction state the
            // task had before this edit.
            bool isPrimaryTaskRestricted = await _tasksPermissions.IsTaskRestricted(taskFromDb.Id, userId, organizationId);
            bool isEditedTaskToBeRestricted = false;

            // After this call, the four request collections are non-null, so the Any, foreach and
            // ToList calls below cannot fail on a missing list.
            InitializeTaskUpdateFields(taskUpdate);

            // Takes a snapshot of the stored values before anything is changed. LogChanges and the
            // email compare this snapshot against the edited values.
            var oldTaskValues = new EditedTaskBasicInfo
            {
                Title = taskFromDb.Title,
                Message = taskFromDb.Message,
                AssignedUserIds = taskFromDb.AssignedUsers.Select(u => u.User_Id).ToList(),
                UserGroupIds = taskFromDb.UserGroups.Select(g => g.UserGroup_Id).ToList(),
                FormData = taskFromDb.Forms == null ? new List<FormDatumTask>() : taskFromDb.Forms.Select(f => new FormDatumTask { Id = f.Id, FormId = f.FormId, Data = f.FormValues.ToDictionary(v => v.FieldName, v => _formHelper.GetFormFieldValue(v)) }).ToList(),
                DueDate = taskFromDb.DueDate,
                TaskTypeId = taskFromDb.TaskTypeId,
                TaskSubTypeId = taskFromDb.TaskSubTypeId
            };

            bool isAutoDispositionOn = await _autoDispoHelper.IsAutoDispositionOn(organizationId);
            // Review dates apply only when auto disposition is on for the organization and the
            // request carries a date. Otherwise the date is ignored here.
            if (taskUpdate.ReviewDate.HasValue && isAutoDispositionOn)
            {
                var casesFromDb = await _tasksAttachments.GetTaskCases(taskUpdate.Id, organizationId, userId, restrictCasesToOwner);
                // Acts only when the task has exactly one case. With zero or several cases, the
                // review date is not verified and the snapshot gets no review values.
                if (casesFromDb.Any() && casesFromDb.Count == 1)
                {
                    var caseFromDb = casesFromDb.FirstOrDefault();
                    var oldCaseDate = caseFromDb.ReviewDate;
                    // The case is given the new date before VerifyCase, so the check sees the
                    // proposed value. The old date is kept in oldCaseDate for the snapshot.
                    caseFromDb.ReviewDate = taskUpdate.ReviewDate;
                    var autoDispoErrors = await _autoDispoHelper.VerifyCase(caseFromDb, organizationId, languageTemplateId, isForReviewDate: true);
                    if (autoDispoErrors.Any())
                    {
                        // Only the first auto-disposition error is returned, even when several are
                        // reported.
                        errorMessage = autoDispoErrors.FirstOrDefault();
                        return errorMessage;
                    }
                    oldTaskValues.ReviewDate = oldCaseDate;
                    oldTaskValues.ReviewDateNotes = caseFromDb.ReviewDateNotes;
                }
            }           

            //Create new Task with attributes that are editable
            var editedTask = new Tsk
            {
                Title = taskUpdate.Title,
                Message = updateTaskMessage ? taskUpdate.Message : taskFromDb.Message,
                DateUpdated = updateDate,
                AssignedUsers = new List<TskUser>(),
                UserGroups = new List<UserGroupTsk>(),
                DueDate = taskFromDb.DueDate,
                TaskTypeId = taskFromDb.TaskTypeId,
                TaskSubTypeId = taskFromDb.TaskSubTypeId
            };

            // Only admins and the task creator can change due date, type and subtype. For anyone
            // else, the stored values are kept in editedTask whatever the request says.
            if (hasAdminAccess || await _tasksPermissions.IsTaskCreator(taskFromDb, userId))
            {
                if (taskUpdate.DueDate != taskFromDb.DueDate)
                {
                    editedTask.DueDate = taskUpdate.DueDate;
                }
                // A type change clears the subtype, and the next check sets it only if the
                // request's subtype differs from the stored one. For example, stored type
                // 1/subtype 4 with request type 2/subtype 4 gives type 2 with no subtype. Request
                // type 2/subtype 8 gives type 2/subtype 8.
                if (taskUpdate.TaskTypeId != taskFromDb.TaskTypeId)
                {
                    editedTask.TaskTypeId = taskUpdate.TaskTypeId;
                    editedTask.TaskSubTypeId = null;
                }
                if (taskUpdate.TaskSubTypeId != taskFromDb.TaskSubTypeId)
                {
                    editedTask.TaskSubTypeId = taskUpdate.TaskSubTypeId;
                }
            }

            foreach (var uid in taskUpdate.AssignedUserIds)
            {
                // Accepts a wider set of users than PrecheckNewTask does. A user qualifies by
                // belonging to the organization, holding permissions on one of its offices, being
                // one of its org admins, or having IsAdmin set.
                var user = await db.Users
                    .Include(u => u.UserOfficePermissions)
                        .ThenInclude(uop => uop.Office)
                    .Include(u => u.OrgAdmins)
                    .SingleOrDefaultAsync(u => u.Id == uid && (u.OrganizationId == organizationId || u.UserOfficePermissions.Any(uop => uop.Office.OrganizationId == organizationId) || u.OrgAdmins.Any(oa => oa.OrganizationId == organizationId) || u.IsAdmin));
                if (user == null)
                {
                    var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USER_NOT_FOUND", languageTemplateId);
                    var error = string.Format(errorTranslation, uid);
                    errorMessage += error;
                    return errorMessage;
                }

                // These rows go into editedTask, which is never saved. They serve only as the new
                // state passed to LogChanges.
                editedTask.AssignedUsers.Add(new TskUser
                {
                    Tsk_Id = editedTask.Id,
                    User_Id = uid,
                    User = user
                });
            }

            foreach (var ugid in taskUpdate.UserGroupIds)
            {
                var userGroup = await db.UserGroups.SingleOrDefaultAsync(ug => ug.Id == ugid && ug.OrganizationId == organizationId);
                if (userGroup == null)
                {
                    var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USERGROUP_NOT_FOUND", languageTemplateId);
                    var error = string.Format(errorTranslation, ugid);
                    errorMessage += error;
                    return errorMessage;
                }
                editedTask.UserGroups.Add(new UserGroupTsk
                {
                    Tsk_Id = editedTask.Id,
                    UserGroup_Id = ugid,
                    UserGroup = userGroup
                });
            }

            // Runs after all assignees resolved, so user and group errors are reported first.
            if (!await DoAllActionsExist(taskUpdate.TaskAttachments, taskUpdate.TaskTypeId, db, organizationId))
            {
                var error = _translationsHelperBase.GetTranslationOrEmpty("TASK.TASK_ACTION_NOT_FOUND", languageTemplateId);
                errorMessage += error;
                return errorMessage;
            }

            // Assignee ids are copied into new lists, while attachments share the request's list.
            // Due date and type come from editedTask, so they reflect the permission check above.
            EditedTaskBasicInfo editedTaskValues = new EditedTaskBasicInfo
            {
                Title = taskUpdate.Title,
                Message = updateTaskMessage ? taskUpdate.Message : taskFromDb.Message,
                AssignedUserIds = taskUpdate.AssignedUserIds.ToList(),
                UserGroupIds = taskUpdate.UserGroupIds.ToList(),
                TaskAttachments = taskUpdate.TaskAttachments,
                ReviewDate = taskUpdate.ReviewDate,
                ReviewDateNotes = taskUpdate.ReviewDateNotes,
                DueDate = editedTask.DueDate,
                TaskTypeId = editedTask.TaskTypeId,
                TaskSubTypeId = editedTask.TaskSubTypeId
            };

            if (!isMassUpdate)
            {
                // A restricted attachment must be the only one. Non-admins must then pass
                // CanUpdateTask. Without restricted attachments, the task is still marked
                // restricted when its single attachment is a CLP entity. Two unrestricted
                // attachments leave it unrestricted.
                if (editedTaskValues.TaskAttachments.Any())
                {
                    var anyAttachmentsCLPRestricted = await _tasksHelper.AnyAttachmentsRestricted(editedTaskValues.TaskAttachments, userId, organizationId);
                    if (anyAttachmentsCLPRestricted)
                    {
                        if (editedTaskValues.TaskAttachments.Count > 1)
                        {
                            var error = _translationsHelperBase.GetTranslationOrEmpty("TASK.CLP.ERROR.MULTIPLE_ATTACHMENTS", languageTemplateId);
                            errorMessage += error;
                            return errorMessage;
                        }

                        isEditedTaskToBeRestricted = true;

                        if (!hasAdminAccess)
                        {
                            var hasAccessForTaskAttachments = _tasksPermissions.CanUpdateTask(editedTaskValues.TaskAttachments, hasAdminAccess, userId, organizationId);
                            if (!hasAccessForTaskAttachments)
                            {
                                var error = _translationsHelperBase.GetTranslationOrEmpty("TASKS.TASK_CANNOT_BE_DISPLAYED_NO_ACCESS", languageTemplateId);
                                errorMessage += error;
                                return errorMessage;
                            }
                        }
                    }
                    else
                        isEditedTaskToBeRestricted = editedTaskValues.TaskAttachments.Count == 1 ? await _tasksPermissions.IsCLPEntity(editedTaskValues.TaskAttachments.First(), organizationId) : false;
                }
            }

            // Changes are logged after the restriction checks above, so a rejected attachment
            // leaves no log entry.
            var postNoteFormattedContext = await _tasksLogHelper.LogChanges(oldTaskValues, editedTaskValues, taskFromDb, editedTask, userId, organizationId, officeId, languageTemplateId, isAutoDispositionOn);

            //Update the original task with the new details only if the checks are passed
            taskFromDb.Title = editedTaskValues.Title;
            // The tracked entity is changed only after every check and the log have succeeded.
            // Earlier returns leave these fields as they were loaded.
            taskFromDb.Message = editedTaskValues.Message;
            taskFromDb.DueDate = editedTaskValues.DueDate;
            taskFromDb.TaskTypeId = editedTaskValues.TaskTypeId;
            // The subtype navigation is reloaded only when the id actually changes. SingleAsync
            // throws if the new id does not exist.
            if (taskFromDb.TaskSubTypeId != editedTaskValues.TaskSubTypeId)
            {
                taskFromDb.TaskSubTypeId = editedTaskValues.TaskSubTypeId;
                taskFromDb.TaskSubType = taskFromDb.TaskSubTypeId.HasValue ? await db.TaskSubTypes.SingleAsync(x => x.Id == taskFromDb.TaskSubTypeId) : null;
            }
            taskFromDb.DateUpdated = DateTimeOffset.UtcNow;
            // Replacing the collections and saving here removes the old join rows before the new
            // ones are added. The rows added below are saved by the second SaveChangesAsync. Both
            // saves share one transaction, so a form-data error between them commits neither.
            taskFromDb.AssignedUsers = new List<TskUser>();
            taskFromDb.UserGroups = new List<UserGroupTsk>();
            using var transaction = await db.Database.BeginTransactionAsync();
            await db.SaveChangesAsync();

            // The new join rows carry only the foreign ids. They are added to the tracked task's
            // collections, so the second save links them to this task.
            foreach (var uid in editedTaskValues.AssignedUserIds)
            {
                taskFromDb.AssignedUsers.Add(new TskUser
                {
                    User_Id = uid
                });
            }
            foreach (var ugid in editedTaskValues.UserGroupIds)
            {
                taskFromDb.UserGroups.Add(new UserGroupTsk
                {
                    UserGroup_Id = ugid
                });
            }

            if (!isMassUpdate)
            {
                try
                {
                    // Receives the request itself, so the form data it saves comes from
                    // taskUpdate.FormData. That list was set to empty earlier if it was missing.
                    // Any returned text is appended to the change note for the email.
                    var postNoteContextForms = await _formTaskHelper.SaveTaskFormData(db, taskFromDb, taskUpdate, userId, organizationId, officeId, languageTemplateId);
                    if (!string.IsNullOrWhiteSpace(postNoteContextForms))
                    {
                        postNoteFormattedContext += postNoteContextForms;
                    }
                }
                catch (FormDataInvalidException err)
                {
                    // The transaction is not committed, so the first save is rolled back and the
                    // task keeps its stored values when this error is returned.
                    errorMessage += err.Message;
                    return errorMessage;
                }
            }

            // Saves the new join rows and any form data, then commits both saves together.
            await db.SaveChangesAsync();
            await transaction.CommitAsync();

            var postNoteContextAttachments = string.Empty;
            if (!isMassUpdate)
            {
                // Runs after commit, outside the transaction. A failure here leaves the committed
                // task changes in place. The old and new review values are passed so the
                // attachment helper can apply the review date alongside the attachments.
                postNoteContextAttachments = await _tasksAttachments.SetTaskAttachments(taskFromDb.Id, 
                                                                               AttachmentsMode.Add, 
                                                                               editedTaskValues.TaskAttachments, 
                                                                               isPrimaryTaskRestricted, 
                                                                               isEditedTaskToBeRestricted, 
                                                                               userId, 
                                                                               organizationId,
                                                                               officeId,
                                                                               languageTemplateId,
                                                                               isAutoDispositionOn, 
                                                                               taskUpdate.ReviewDate, 
                                                                               taskUpdate.ReviewDateNotes, 
                                                                               oldTaskValues.ReviewDate, 
                                                                               oldTaskValues.ReviewDateNotes);
            }

            // Sent for mass updates too. In that case the attachments context stays empty.
            await _emailService.SendTaskEmailFormattedNotifications(taskFromDb, userId, postNoteFormattedContext, postNoteContextAttachments, oldTaskValues, editedTaskValues, TskSource.ECMS);

            return errorMessage;
        }

        /// <summary>
        /// Replaces each missing collection on the request with an empty list, in place. It changes
        /// nothing that is already set.
        /// </summary>
        private void InitializeTaskUpdateFields(EditedTaskBasicInfo tasksUpdateRequest)
        {
            if (tasksUpdateRequest.AssignedUserIds == null)
            {
                tasksUpdateRequest.AssignedUserIds = new List<long>();
            }

            if (tasksUpdateRequest.UserGroupIds == null)
            {
                tasksUpdateRequest.UserGroupIds = new List<long>();
            }

            if (tasksUpdateRequest.TaskAttachments == null)
            {
                tasksUpdateRequest.TaskAttachments = new List<TaskAttachment>();
            }

            if (tasksUpdateRequest.FormData == null)
            {
                tasksUpdateRequest.FormData = new List<FormDatumTask>();
            }
        }

        /// <summary>
        /// Replaces all assignees with the requested ones, sets the due date, and marks the task
        /// Reassigned in a single save. Returns an empty string or a translated not-found error.
        /// The snapshot for the log and email is mapped before any change.
        /// </summary>
        public async Task<string> TaskReassign(TrackerContext db, ReassignTaskModel task, Tsk taskFromDb, long organizationId, long officeId, long userId, long languageTemplateId)
        {
            // Mapped before the collections below are cleared, so the snapshot still holds the old
            // assignees.
            var oldTaskValues = _mapper.Map<EditedTaskBasicInfo>(taskFromDb);

            DateTimeOffset updateDate = DateTimeOffset.UtcNow;

            string errorMessage = "";

            // Cleared before validation. With an empty AssignedUserIds and UserGroupIds, the task
            // ends up with no assignees at all.
            taskFromDb.AssignedUsers = new List<TskUser>();
            taskFromDb.UserGroups = new List<UserGroupTsk>();

            if (task.AssignedUserIds.Any())
            {
                // Uses the same wide user rule as PerformUpdateTask. Matching users are projected
                // straight into join rows in one query.
                var assignedUsers = await db.Users
                    .Include(u => u.UserOfficePermissions)
                        .ThenInclude(uop => uop.Office)
                    .Include(u => u.OrgAdmins)
                    .Where(u => task.AssignedUserIds.Contains(u.Id) && (u.OrganizationId == organizationId || u.IsAdmin || u.UserOfficePermissions.Any(uop => uop.Office.OrganizationId == organizationId) || u.OrgAdmins.Any(oa => oa.OrganizationId == organizationId)))
                    .Select(user => new TskUser
                    {
                        Tsk_Id = task.Id,
                        User_Id = user.Id,
                        User = user
                    }).ToListAsync();

                // Detects missing users by comparing counts, then reports the first requested id
                // with no row. For example, ids [4, 6] where only 4 qualifies give 1 ≠ 2, and the
                // error is formatted with 6.
                if (assignedUsers.Count() != task.AssignedUserIds.Count())
                {
                    var uid = task.AssignedUserIds.Where(x => !assignedUsers.Any(y => y.User_Id == x)).FirstOrDefault();
                    var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USER_NOT_FOUND", languageTemplateId);
                    var error = string.Format(errorTranslation, uid);
                    errorMessage += error;
                    return errorMessage;
                }

                foreach (var user in assignedUsers)
                {
                    taskFromDb.AssignedUsers.Add(user);
                }
            }

            if (task.UserGroupIds.Any())
            {
                // Groups must belong to the organization. The same count comparison and
                // first-missing-id report apply.
                var userGroups = await db.UserGroups
                    .Where(ug => task.UserGroupIds.Contains(ug.Id) && ug.OrganizationId == organizationId)
                    .Select(userGroup => new UserGroupTsk
                    {
                        Tsk_Id = task.Id,
                        UserGroup_Id = userGroup.Id,
                        UserGroup = userGroup
                    }).ToListAsync();

                if (userGroups.Count() != task.UserGroupIds.Count())
                {
                    var ugid = task.UserGroupIds.Where(x => !userGroups.Any(y => y.UserGroup_Id == x)).FirstOrDefault();
                    var errorTranslation = _translationsHelperBase.GetTranslationOrEmpty("TASK.USERGROUP_NOT_FOUND", languageTemplateId);
                    var error = string.Format(errorTranslation, ugid);
                    errorMessage += error;
                    return errorMessage;
                }

                foreach (var group in userGroups)
                {
                    taskFromDb.UserGroups.Add(group);
                }
            }

            // The due date is taken from the request as given, with no creator or admin check on
            // this path.
            taskFromDb.DueDate = task.DueDate;
            taskFromDb.DateUpdated = updateDate;
            taskFromDb.Status = TskStatus.Reassigned;

            // The only save on this path. The mapping, log and email that follow all see the saved
            // state.
            await db.SaveChangesAsync();
            var editedTaskValues = _mapper.Map<EditedTaskBasicInfo>(taskFromDb);
            // The reassign reason goes into the log entry, and the returned note context is used
            // as the email body section. No attachments context is sent.
            var postNoteFormattedContext = await _tasksLogHelper.LogEscalatedTaskReassignment(taskFromDb, oldTaskValues, task.ReassignReason, userId, organizationId, officeId, languageTemplateId);
            await _emailService.SendTaskEmailFormattedNotifications(taskFromDb, userId, postNoteFormattedContext, "", oldTaskValues, editedTaskValues, TskSource.ECMS);

            return errorMessage;
        }
    }
}
