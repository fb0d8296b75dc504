/*
 * A join row assigning a user to a task, keyed by both ids.
 */
namespace Core.Db.Models
{
    public class TskUser
    {
        public long Tsk_Id { get; set; }
        public long User_Id { get; set; }
        public User User { get; set; }
    }
}
