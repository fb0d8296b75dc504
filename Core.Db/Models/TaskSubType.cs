/*
 * A named subtype that a task may optionally carry.
 */
namespace Core.Db.Models
{
    public class TaskSubType
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }
}
