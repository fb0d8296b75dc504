/*
 * Declares the steps a caller runs to create, edit and reassign tasks. PrecheckNewTask runs first
 * and returns an error message, which is empty when every check passes, along with the users and
 * groups it resolved. Those lists go into SaveNewTask, which returns the id of the stored task.
 */
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public interface ICreateUpdateTaskHelper
    {
        Task<Tuple<string, List<User>, List<UserGroup>>> PrecheckNewTask(NewTaskBasicInfo newTask, TrackerContext db, long userId, long organizationId, long officeId, bool hasAdminAccess, long languageTemplateId);
        Task<long> SaveNewTask(NewTaskBasicInfo newTask, TrackerContext db, long userId, long organizationId, long officeId, long languageTemplateId, List<User> users, List<UserGroup> userGroups, bool sendTaskCreationEmail = true);
        Task<string> PerformUpdateTask(TrackerContext db, EditedTaskBasicInfo taskUpdate, Tsk taskFromDb, bool isMassUpdate, bool updateTaskMessage, long organizationId, long officeId, long userId, bool hasAdminAccess, bool restrictCasesToOwner, long languageTemplateId);
        Task<string> TaskReassign(TrackerContext db, ReassignTaskModel task, Tsk taskFromDb, long organizationId, long officeId, long userId, long languageTemplateId);
    }
}
