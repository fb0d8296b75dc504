/*
 * Grants one user one access type on one case.
 */
using Core.Db.Models.Enums;

namespace Core.Db.Models
{
    public class CasePermission
    {
        public long Id { get; set; }
        public long CaseId { get; set; }
        public long UserId { get; set; }
        public AccessType AccessType { get; set; }
    }
}
