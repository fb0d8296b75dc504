/*
 * A named user group of an organization, assignable to tasks through UserGroupTsk.
 */
namespace Core.Db.Models
{
    public class UserGroup
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
        public string Name { get; set; }
    }
}
