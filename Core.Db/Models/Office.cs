/*
 * An office of an organization, loaded through a user's office permissions.
 */
namespace Core.Db.Models
{
    public class Office
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
    }
}
