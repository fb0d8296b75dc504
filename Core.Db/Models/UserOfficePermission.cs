/*
 * Links a user to an office, with the office loadable.
 */
namespace Core.Db.Models
{
    public class UserOfficePermission
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long OfficeId { get; set; }
        public Office Office { get; set; }
    }
}
