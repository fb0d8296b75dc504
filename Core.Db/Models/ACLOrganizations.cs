/*
 * An access row granting one access type to a user in an organization's office, queried by
 * HasAccess.
 */
using Core.Db.Models.Enums;

namespace Core.Db.Models
{
    public class ACLOrganizations
    {
        public long Id { get; set; }
        public long UserId { get; set; }
        public long OrganizationId { get; set; }
        public long OfficeId { get; set; }
        public AccessType AccessType { get; set; }
    }
}
