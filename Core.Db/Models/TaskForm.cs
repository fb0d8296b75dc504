/*
 * A form filled in on a task, with its values; saving form data replaces these rows whole.
 */
using System.Collections.Generic;

namespace Core.Db.Models
{
    public class TaskForm
    {
        public long Id { get; set; }
        public long TaskId { get; set; }
        public long FormId { get; set; }
        public ICollection<TaskFormValue> FormValues { get; set; }
    }
}
