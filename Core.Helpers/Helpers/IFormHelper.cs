/*
 * Contract for the text of a stored task form value.
 */
using Core.Db.Models;

namespace Core.Helpers.Helpers
{
    public interface IFormHelper
    {
        string GetFormFieldValue(TaskFormValue formValue);
    }
}
