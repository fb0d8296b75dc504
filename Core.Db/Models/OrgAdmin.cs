/*
 * Links a user as an administrator of an organization.
 */
namespace Core.Db.Models
{
    public class OrgAdmin
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long OrganizationId { get; set; }
    }
}
