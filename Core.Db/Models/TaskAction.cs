/*
 * A task action of an organization, which an attachment may reference.
 */
namespace Core.Db.Models
{
    public class TaskAction
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
    }
}
