/*
 * Validates and replaces a task's custom form data in three steps. It first checks each submitted
 * form and field against the organization's forms. It then compares the submitted values with the
 * stored ones to build a translated note. Last, it queues removal of the old rows and addition of
 * the new ones.
 */
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Helpers.Exceptions;
using Core.Helpers.Translations;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Helpers.Helpers
{
    public class FormTaskHelper : IFormTaskHelper
    {
        private readonly ITranslationsHelperBase _translationsHelperBase;
        private readonly IFormHelper _formHelper;

        public FormTaskHelper(ITranslationsHelperBase translationsHelperBase, IFormHelper formHelper)
        {
            _translationsHelperBase = translationsHelperBase;
            _formHelper = formHelper;
        }

        /// <summary>
        /// Replaces the task's form data with the update's, in the context handed in and unsaved.
        /// Every form and field must exist first, else FormDataInvalidException is thrown and
        /// nothing is replaced. Returns the note text of the values that changed.
        /// </summary>
        public async Task<string> SaveTaskFormData(TrackerContext db, Tsk task, EditedTaskBasicInfo taskUpdate, long userId, long organizationId, long officeId, long languageTemplateId)
        {
            // Example: forms 5 and 9 are submitted and 9 is unknown. The loop throws at 9 before
            // any row of form 5 is touched.
            foreach (var formData in taskUpdate.FormData)
            {
                // The organization filter makes another organization's form id read as not found.
                var form = await db.CustomForms.Include(f => f.Columns).SingleOrDefaultAsync(f => f.Id == formData.FormId && f.OrganizationId == organizationId);
                if (form == null)
                {
                    throw new FormDataInvalidException(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.FORM_NOT_FOUND", languageTemplateId), formData.FormId));
                }
                // This is an in-memory, case-sensitive match. With columns "Age" and "Name", a key
                // "name" is reported.
                var unknownField = formData.Data.Keys.FirstOrDefault(field => !form.Columns.Any(c => c.Name == field));
                if (unknownField != null)
                {
                    throw new FormDataInvalidException(string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASK.FORM_FIELD_NOT_FOUND", languageTemplateId), unknownField));
                }
            }

            var log = string.Empty;
            // The values are loaded too, so the comparison and the removal below see the same
            // rows.
            var oldForms = await db.TaskForms.Include(f => f.FormValues).Where(f => f.TaskId == task.Id).ToListAsync();
            foreach (var formData in taskUpdate.FormData)
            {
                // A form the task lacked gives null here, so each of its fields logs an empty old
                // value.
                var oldValues = oldForms.FirstOrDefault(f => f.FormId == formData.FormId)?.FormValues;
                foreach (var field in formData.Data)
                {
                    var oldValue = oldValues?.FirstOrDefault(v => v.FieldName == field.Key);
                    var oldText = oldValue == null ? null : _formHelper.GetFormFieldValue(oldValue);
                    // A missing old value (null) differs from a new "", so even an empty new field
                    // is logged.
                    if (oldText != field.Value)
                    {
                        // Each change appends a translated line and ". ", so two changes give "A.
                        // B. ".
                        log += string.Format(_translationsHelperBase.GetTranslationOrEmpty("TASKS.LOG.FORM_FIELD", languageTemplateId), field.Key, oldText, field.Value) + ". ";
                    }
                }
            }

            // All of the task's old forms go, including forms and fields absent from the update,
            // and those drops never appear in the note.
            db.TaskForms.RemoveRange(oldForms);
            // These are only queued in the context; nothing is written until the caller saves.
            db.TaskForms.AddRange(taskUpdate.FormData.Select(formData => new TaskForm
            {
                TaskId = task.Id,
                FormId = formData.FormId,
                FormValues = formData.Data.Select(field => new TaskFormValue { FieldName = field.Key, Value = field.Value }).ToList()
            }));
            // This is empty when no submitted field changed.
            return log;
        }
    }
}
