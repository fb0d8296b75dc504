/*
 * Holds one form's submitted values, keyed by field name, for a task.
 */
using System.Collections.Generic;

namespace Core.Db.Helpers
{
    public class FormDatumTask
    {
        public long Id { get; set; }
        public long FormId { get; set; }
        public Dictionary<string, string> Data { get; set; }
    }
}
