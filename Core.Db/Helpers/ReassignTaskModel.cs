/*
 * Holds a task id with its new assigned users and groups, an optional due date and a reassignment
 * reason.
 */
using System;
using System.Collections.Generic;

namespace Core.Db.Helpers
{
    public class ReassignTaskModel
    {
        public long Id { get; set; }
        public List<long> AssignedUserIds { get; set; }
        public List<long> UserGroupIds { get; set; }
        public DateTimeOffset? DueDate { get; set; }
        public string ReassignReason { get; set; }
    }
}
