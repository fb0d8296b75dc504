/*
 * A join row assigning a user group to a task, keyed by both ids.
 */
namespace Core.Db.Models
{
    public class UserGroupTsk
    {
        public long Tsk_Id { get; set; }
        public long UserGroup_Id { get; set; }
        public UserGroup UserGroup { get; set; }
    }
}
