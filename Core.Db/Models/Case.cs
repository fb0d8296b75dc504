/*
 * A case of an organization; IsRestricted puts it under the case grants that task permissions
 * check.
 */
using System;

namespace Core.Db.Models
{
    public class Case
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
        public long? OwnerId { get; set; }
        public bool IsRestricted { get; set; }
        public DateTimeOffset? ReviewDate { get; set; }
        public string ReviewDateNotes { get; set; }
    }
}
