/*
 * Returns the text of a task form value, which here is the stored value unchanged.
 */
using Core.Db.Models;

namespace Core.Helpers.Helpers
{
    public class FormHelper : IFormHelper
    {
        public string GetFormFieldValue(TaskFormValue formValue)
        {
            return formValue.Value;
        }
    }
}
