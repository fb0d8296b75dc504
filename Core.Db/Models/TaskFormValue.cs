/*
 * One field's value in a task form, keyed by field name.
 */
namespace Core.Db.Models
{
    public class TaskFormValue
    {
        public long Id { get; set; }
        public long TaskFormId { get; set; }
        public string FieldName { get; set; }
        public string Value { get; set; }
    }
}
