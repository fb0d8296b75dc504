/*
 * A dated note that one user left on a task from an office; Tsk.Notes links to it through TaskId.
 */
using System;

namespace Core.Db.Models
{
    public class NoteTask
    {
        public long Id { get; set; }
        public long TaskId { get; set; }
        public long UserId { get; set; }
        public long OfficeId { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Text { get; set; }
    }
}
