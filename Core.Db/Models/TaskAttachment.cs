/*
 * Links a task to an entity by id and type; a Case attachment's EntityId is a case id.
 */
using Core.Db.Models.Enums;

namespace Core.Db.Models
{
    public class TaskAttachment
    {
        public long Id { get; set; }
        public long TaskId { get; set; }
        public Tsk Task { get; set; }
        public long EntityId { get; set; }
        public EntityType EntityType { get; set; }
        public long? TaskActionId { get; set; }
    }
}
