/*
 * A named task type of an organization, with its delivery option.
 */
using Core.Db.Models.Enums;

namespace Core.Db.Models
{
    public class TaskType
    {
        public long Id { get; set; }
        public long OrganizationId { get; set; }
        public string Name { get; set; }
        public TaskDeliveryOption TaskDeliveryOption { get; set; }
    }
}
