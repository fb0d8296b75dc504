/*
 * Names a user's supervisor in an organization, as an optional user and an optional user group.
 */
namespace Core.Db.Models
{
    public class UserSupervisor
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long OrganizationId { get; set; }
        public long? SupervisorUserId { get; set; }
        public User SupervisorUser { get; set; }
        public long? SupervisorUserGroupId { get; set; }
        public UserGroup SupervisorUserGroup { get; set; }
    }
}
