/*
 * Writes task change history. LogChanges posts a note of what differs and returns the text with
 * its date placeholders still in it. GetUserFormattedTaskLogMessage fills those placeholders in
 * one user's format, and LogEscalatedTaskReassignment posts and returns a reassignment note.
 */
using Core.Db.Helpers;
using Core.Db.Models;
using System.Threading.Tasks;

namespace Core.Helpers.Tasks
{
    public interface ITasksLogHelper
    {
        Task<string> LogChanges(EditedTaskBasicInfo oldTask, EditedTaskBasicInfo newTask, Tsk oldTaskObject, Tsk newTaskObject, long userId, long organizationId, long officeId, long languageTemplateId, bool isAutoDispositionOn);
        Task<string> LogEscalatedTaskReassignment(Tsk task, EditedTaskBasicInfo oldTaskValues, string reassignReason, long userId, long organizationId, long officeId, long languageTemplateId);
        string GetUserFormattedTaskLogMessage(long userId, string log, EditedTaskBasicInfo oldTaskValues, EditedTaskBasicInfo newTaskValues);
    }
}
