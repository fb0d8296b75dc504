/*
 * Holds the basic fields of a new task: its text, type and optional subtype, due date, assigned
 * users and groups, attachments and creator id.
 */
using Core.Db.Models;
using System;
using System.Collections.Generic;

namespace Core.Db.Helpers
{
    public class NewTaskBasicInfo
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTimeOffset? DueDate { get; set; }
        public long TaskTypeId { get; set; }
        public long? TaskSubTypeId { get; set; }
        public List<long> AssignedUserIds { get; set; }
        public List<long> UserGroupIds { get; set; }
        public ICollection<TaskAttachment> TaskAttachments { get; set; }
        public long CreatorId { get; set; }
    }
}
