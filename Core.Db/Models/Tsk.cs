/*
 * The task entity, stored in the Tasks table. Join rows keyed by both ids link it to its assigned
 * users and groups, and it holds attachments, notes and form rows.
 */
using Core.Db.Helpers;
using Core.Db.Models.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Core.Db.Models
{
    public class Tsk
    {
        public long Id { get; set; }
        public long TaskNumber { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset? DateUpdated { get; set; }
        public TskStatus Status { get; set; }
        public TskSource Source { get; set; }
        public DateTimeOffset? DueDate { get; set; }
        public long OrganizationId { get; set; }
        public long OfficeId { get; set; }
        public long TaskTypeId { get; set; }
        public long? TaskSubTypeId { get; set; }
        public TaskSubType TaskSubType { get; set; }
        /// <summary>
        /// IsTaskCreator compares a user id against this.
        /// </summary>
        public long UserId { get; set; }
        public User User { get; set; }
        /// <summary>
        /// IsTaskRestricted reads this stored flag rather than recomputing it from attachments.
        /// </summary>
        public bool IsRestricted { get; set; }
        public ICollection<TskUser> AssignedUsers { get; set; }
        public ICollection<UserGroupTsk> UserGroups { get; set; }
        /// <summary>
        /// Not mapped, so EF Core never loads or saves it; code must fill it.
        /// </summary>
        [NotMapped]
        public ICollection<TskGroup> AssignedGroups { get; set; }
        public ICollection<TaskAttachment> TaskAttachments { get; set; }
        public ICollection<NoteTask> Notes { get; set; }
        /// <summary>
        /// Also not mapped; EF Core leaves it empty.
        /// </summary>
        [NotMapped]
        public ICollection<ItemViewModel> Items { get; set; }
        public ICollection<TaskForm> Forms { get; set; }
    }
}
