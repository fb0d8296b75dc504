/*
 * Tests creating a task through the check-then-save pair on TestDb. It covers a full save with its
 * stored fields and mails, shows that a task type for assigned users only adds no supervisors, and
 * checks which message the precheck gives for each failing input. Every context comes from
 * t.Create.
 */
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Core.Tests.TestDb;

namespace Core.Tests
{
    public class CreateTaskTests
    {
        /// <summary>
        /// Builds a task of the supervisor-adding type with Bob, Cy and Team. Every call makes new
        /// lists, so a test can change one task without touching others.
        /// </summary>
        private static NewTaskBasicInfo NewTask(params TaskAttachment[] attachments)
        {
            return new NewTaskBasicInfo
            {
                Title = "Count the shelf", Message = "Before Friday", DueDate = NewDue, TaskTypeId = ToSupervisors,
                AssignedUserIds = new List<long> { Bob, Cy }, UserGroupIds = new List<long> { Team }, TaskAttachments = attachments.ToList()
            };
        }

        /// <summary>
        /// A case attachment with an optional task action id.
        /// </summary>
        private static TaskAttachment CaseAttachment(long caseId, long? actionId = null)
        {
            return new TaskAttachment { EntityType = EntityType.Case, EntityId = caseId, TaskActionId = actionId };
        }

        [Fact]
        public async Task CheckedTaskIsSavedWithNumberCreatorAssigneesSupervisorsAttachmentAndMails()
        {
            using var t = new TestDb();
            // The expected task number depends on what SeedTask stores.
            t.SeedTask();
            var newTask = NewTask(CaseAttachment(OpenCase, ActionId));
            using var db = t.Create();

            // Precheck and save share one context, as callers do.
            var (error, users, groups) = await t.TaskHelper.PrecheckNewTask(newTask, db, Ann, Org, OfficeId, false, Lang);
            Assert.Equal("", error);
            var id = await t.TaskHelper.SaveNewTask(newTask, db, Ann, Org, OfficeId, Lang, users, groups);

            // Checks read through a second context, so they see stored rows rather than tracked
            // objects.
            using var check = t.Create();
            var task = await LoadTask(check, id);
            Assert.Equal(8, task.TaskNumber);
            Assert.Equal(Ann, task.UserId);
            Assert.Equal(TskStatus.Pending, task.Status);
            // Sup and Leads were never requested: this task type adds them on save. The
            // AssignedOnly test below shows that type adds nothing.
            Assert.Equal(new[] { Bob, Cy, Sup }, task.AssignedUsers.Select(u => u.User_Id).OrderBy(u => u));
            Assert.Equal(new[] { Team, Leads }, task.UserGroups.Select(g => g.UserGroup_Id).OrderBy(g => g));
            var attachment = Assert.Single(task.TaskAttachments);
            Assert.Equal((EntityType.Case, OpenCase, (long?)ActionId), (attachment.EntityType, attachment.EntityId, attachment.TaskActionId));
            Assert.False(task.IsRestricted);
            // t.Mails() maps each recipient address to its mail text. The added supervisor gets a
            // mail just like the requested assignees.
            Assert.Equal(new[] { "bob@example.com", "cy@example.com", "sup@example.com" }, t.Mails().Keys.OrderBy(k => k));
            Assert.Contains("Subject: New: Task 8: Count the shelf", t.Mails()["bob@example.com"]);
            Assert.Contains("Before Friday", t.Mails()["bob@example.com"]);
        }

        [Fact]
        public async Task TaskTypeForAssignedUsersOnlyAddsNoSupervisors()
        {
            using var t = new TestDb();
            var newTask = NewTask();
            // Only the task type differs from NewTask, so any change in assignees comes from the
            // type.
            newTask.TaskTypeId = AssignedOnly;
            using var db = t.Create();

            // The precheck error is ignored here; only the saved assignees are checked.
            var (_, users, groups) = await t.TaskHelper.PrecheckNewTask(newTask, db, Ann, Org, OfficeId, false, Lang);
            var id = await t.TaskHelper.SaveNewTask(newTask, db, Ann, Org, OfficeId, Lang, users, groups);

            using var check = t.Create();
            var task = await LoadTask(check, id);
            // Exactly the requested users and group, with nothing added.
            Assert.Equal(new[] { Bob, Cy }, task.AssignedUsers.Select(u => u.User_Id).OrderBy(u => u));
            Assert.Equal(new[] { Team }, task.UserGroups.Select(g => g.UserGroup_Id));
        }

        [Fact]
        public async Task PrecheckReturnsTheFirstFailedCheck()
        {
            using var t = new TestDb();

            // Each call takes its own context, so entities loaded by one check are not tracked in
            // the next.
            async Task<(string Error, List<User> Users)> Precheck(NewTaskBasicInfo newTask, long userId = Ann)
            {
                using var db = t.Create();
                var result = await t.TaskHelper.PrecheckNewTask(newTask, db, userId, Org, OfficeId, false, Lang);
                return (result.Item1, result.Item2);
            }
            // Applies one change to a fresh NewTask, so changes never pile up across checks.
            NewTaskBasicInfo With(Action<NewTaskBasicInfo> change)
            {
                var newTask = NewTask();
                change(newTask);
                return newTask;
            }

            // Each check changes one thing from a task that otherwise passes. This first line
            // swaps the acting user for Bob, who lacks office permission.
            Assert.Equal("No permission in this office", (await Precheck(NewTask(), Bob)).Error);
            Assert.Equal("User 6 not found", (await Precheck(With(n => n.AssignedUserIds.Add(Fay)))).Error);
            Assert.Equal("Group 3 not found", (await Precheck(With(n => n.UserGroupIds.Add(OtherOrgGroup)))).Error);
            // Eve passes, and the users come back in the order of AssignedUserIds.
            var external = await Precheck(With(n => n.AssignedUserIds.Add(Eve)));
            Assert.Equal("", external.Error);
            Assert.Equal(new[] { Bob, Cy, Eve }, external.Users.Select(u => u.Id));
            // Ann also lacks permission on the restricted case, as the next line shows. Still,
            // this input fails on the only-attachment rule, so that check comes first.
            Assert.Equal("A restricted case must be the only attachment", (await Precheck(NewTask(CaseAttachment(OpenCase), CaseAttachment(RestrictedCase)))).Error);
            Assert.Equal("No permission on the restricted case", (await Precheck(NewTask(CaseAttachment(RestrictedCase)))).Error);
            // A grant on the restricted case stands in for the office permission that Cy lacks.
            Assert.Equal("", (await Precheck(NewTask(CaseAttachment(RestrictedCase)), Cy)).Error);
            // An action id that does not exist fails even on an open case.
            Assert.Equal("Task action not found", (await Precheck(NewTask(CaseAttachment(OpenCase, 99)))).Error);
        }
    }
}
