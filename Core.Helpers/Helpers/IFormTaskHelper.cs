/*
 * Contract for replacing a task's form data inside a caller-owned context and returning the change
 * note.
 */
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using System.Threading.Tasks;

namespace Core.Helpers.Helpers
{
    public interface IFormTaskHelper
    {
        Task<string> SaveTaskFormData(TrackerContext db, Tsk task, EditedTaskBasicInfo taskUpdate, long userId, long organizationId, long officeId, long languageTemplateId);
    }
}
