/*
 * A user of an organization. Notifications skip users with a null or empty Email, and an empty
 * DateTimeFormat falls back to the log default.
 */
using System.Collections.Generic;

namespace Core.Db.Models
{
    public class User
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string DateTimeFormat { get; set; }
        public bool IsAdmin { get; set; }
        public ICollection<UserOfficePermission> UserOfficePermissions { get; set; }
        public ICollection<OrgAdmin> OrgAdmins { get; set; }
    }
}
