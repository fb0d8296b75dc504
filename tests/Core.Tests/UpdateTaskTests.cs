/*
 * Tests PerformUpdateTask and TaskReassign of the task helper against a fresh TestDb each time. A
 * test seeds task 7, loads it in one context, runs the helper and checks the saved task from a
 * second context, together with the posted note and the mail files. Update builds a shared edit
 * (new title, Bob and Cy, NewDue, Shelf B2), which tests alter before running. The cases are a
 * successful update, a reassignment, a refused update that must leave the task as seeded, and the
 * error texts returned for a foreign user, a past review date and a restricted attachment.
 */
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Core.Tests.TestDb;

namespace Core.Tests
{
    public class UpdateTaskTests
    {
        /// <summary>
        /// Bob stays and Cy is added, so the users change reads "Bob -&gt; Bob, Cy"; the Message
        /// "Not kept" is expected not to replace the seeded message.
        /// </summary>
        private static EditedTaskBasicInfo Update(long taskId)
        {
            return new EditedTaskBasicInfo
            {
                Id = taskId, Title = "New title", Message = "Not kept", AssignedUserIds = new List<long> { Bob, Cy }, UserGroupIds = new List<long> { Team },
                DueDate = NewDue, TaskTypeId = ToSupervisors,
                FormData = new List<FormDatumTask> { new FormDatumTask { FormId = FormId, Data = new Dictionary<string, string> { ["Shelf"] = "B2" } } }
            };
        }

        /// <summary>
        /// Builds the expected phrase for a change from OldDue to NewDue; with BobFormat it reads
        /// "Due date: 2097-03-01 09:30 -&gt; 2097-04-02 15:00."
        /// </summary>
        private static string Dates(string format, string label = "Due date") => $"{label}: {OldDue.ToString(format)} -> {NewDue.ToString(format)}.";

        [Fact]
        public async Task UpdateSavesTheTaskPostsANoteAndMailsEachRecipientInTheirOwnFormat()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);
            var update = Update(taskId);
            update.ReviewDate = NewDue;

            // An empty string is the helper's success result; any other value is a localized error
            // text.
            var error = await t.TaskHelper.PerformUpdateTask(db, update, task, false, false, Org, OfficeId, Ann, false, false, Lang);

            Assert.Equal("", error);
            using var check = t.Create();
            var saved = await LoadTask(check, taskId);
            // Title and due date take the update's values while Message keeps the seeded "Count
            // the shelf".
            Assert.Equal(("New title", "Count the shelf", NewDue), (saved.Title, saved.Message, saved.DueDate));
            Assert.Equal(new[] { Bob, Cy }, saved.AssignedUsers.Select(u => u.User_Id).OrderBy(u => u));
            Assert.Equal("B2", Assert.Single(Assert.Single(saved.Forms).FormValues).Value);
            Assert.Equal(NewDue, (await check.Cases.FindAsync(OpenCase)).ReviewDate);
            var format = TasksLogHelper.DateFormat;
            // The note uses TasksLogHelper.DateFormat, not a user's format, and lists the title,
            // due date, review date and users; the Shelf change is expected only in the mail.
            Assert.Equal($"Title: Old title -> New title. {Dates(format)} {Dates(format, "Review date")} Users: Bob -> Bob, Cy.", Assert.Single(t.NoteTexts(taskId)));
            var mails = t.Mails();
            // Only the two assignees get mail; Sup, Bob's supervisor, gets none here.
            Assert.Equal(new[] { "bob@example.com", "cy@example.com" }, mails.Keys.OrderBy(k => k));
            // Bob's mail renders dates in his own BobFormat, while Cy, who has none, gets the
            // default format.
            Assert.Contains($"{Dates(BobFormat)} {Dates(BobFormat, "Review date")} Users: Bob -> Bob, Cy. Shelf: A1 -> B2.", mails["bob@example.com"]);
            Assert.Contains(Dates(TasksLogHelper.DateFormat), mails["cy@example.com"]);
        }

        [Fact]
        public async Task ReassignSetsTheStatusAndAssigneesAndPostsTheNoteWithTheReason()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);
            // Sup is added, Team is replaced by Leads, and the due date stays OldDue.
            var reassign = new ReassignTaskModel { Id = taskId, AssignedUserIds = new List<long> { Bob, Sup }, UserGroupIds = new List<long> { Leads }, DueDate = OldDue, ReassignReason = "Cover for Bob" };

            var error = await t.TaskHelper.TaskReassign(db, reassign, task, Org, OfficeId, Ann, Lang);

            Assert.Equal("", error);
            using var check = t.Create();
            var saved = await LoadTask(check, taskId);
            Assert.Equal(TskStatus.Reassigned, saved.Status);
            Assert.Equal(new[] { Bob, Sup }, saved.AssignedUsers.Select(u => u.User_Id).OrderBy(u => u));
            Assert.Equal(new[] { Leads }, saved.UserGroups.Select(g => g.UserGroup_Id));
            var n = Environment.NewLine;
            // Each part of the reassign note ends with Environment.NewLine, and the users and
            // groups lines keep a trailing space after their period.
            Assert.Equal($"Task reassigned{n}Users: Bob -> Bob, Sup. {n}Groups: Team -> Leads. {n}Reason: Cover for Bob{n}", Assert.Single(t.NoteTexts(taskId)));
            Assert.Equal(new[] { "bob@example.com", "sup@example.com" }, t.Mails().Keys.OrderBy(k => k));
        }

        [Fact]
        public async Task ARefusedUpdateChangesNothingAndOnlyTheCreatorOrAnAdminChangesTheType()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            // The update runs in one context and the result is read from a fresh one, so only what
            // was committed is returned.
            async Task<Tsk> UpdateAs(long userId, Action<EditedTaskBasicInfo> change, string expectedError)
            {
                using (var db = t.Create())
                {
                    var update = Update(taskId);
                    change(update);
                    Assert.Equal(expectedError, await t.TaskHelper.PerformUpdateTask(db, update, await LoadTask(db, taskId), false, false, Org, OfficeId, userId, false, false, Lang));
                }
                using var check = t.Create();
                return await LoadTask(check, taskId);
            }

            // An unknown form field fails the whole update, and the assertions check that the
            // assignees, groups and title are still as seeded.
            var refused = await UpdateAs(Ann, u => u.FormData[0].Data["Nope"] = "x", "Field Nope not found");
            Assert.Equal(new[] { Bob }, refused.AssignedUsers.Select(u => u.User_Id));
            Assert.Equal(new[] { Team }, refused.UserGroups.Select(g => g.UserGroup_Id));
            Assert.Equal("Old title", refused.Title);

            // Bob is not the creator: his update is accepted and sets the title, but the type
            // stays ToSupervisors and the due date stays OldDue.
            var byBob = await UpdateAs(Bob, u => u.TaskTypeId = AssignedOnly, "");
            Assert.Equal(("New title", ToSupervisors, OldDue), (byBob.Title, byBob.TaskTypeId, byBob.DueDate));
        }

        [Fact]
        public async Task UpdateAndReassignReturnTheirErrors()
        {
            // Each case builds its own TestDb, so one run leaves nothing behind for the next.
            async Task<string> Run(Func<TestDb, EditedTaskBasicInfo, long, Task<string>> perform, Action<EditedTaskBasicInfo> change = null)
            {
                using var t = new TestDb();
                var taskId = t.SeedTask();
                var update = Update(taskId);
                change?.Invoke(update);
                return await perform(t, update, taskId);
            }
            async Task<string> PerformUpdate(TestDb t, EditedTaskBasicInfo update, long taskId, long userId)
            {
                using var db = t.Create();
                return await t.TaskHelper.PerformUpdateTask(db, update, await LoadTask(db, taskId), false, false, Org, OfficeId, userId, false, false, Lang);
            }
            async Task<string> Reassign(TestDb t, EditedTaskBasicInfo update, long taskId)
            {
                using var db = t.Create();
                // Only the assigned users are taken from the edit; the group list is sent empty.
                var reassign = new ReassignTaskModel { Id = taskId, AssignedUserIds = update.AssignedUserIds, UserGroupIds = new List<long>() };
                return await t.TaskHelper.TaskReassign(db, reassign, await LoadTask(db, taskId), Org, OfficeId, Ann, Lang);
            }

            // Fay belongs to OtherOrg, and the error names her by her id, 6.
            Assert.Equal("User 6 not found", await Run((t, u, id) => PerformUpdate(t, u, id, Ann), u => u.AssignedUserIds.Add(Fay)));
            Assert.Equal("User 6 not found", await Run(Reassign, u => u.AssignedUserIds.Add(Fay)));
            // Yesterday's date as review date gives the past-date error of Org, which has auto
            // disposition on.
            Assert.Equal("The review date is in the past", await Run((t, u, id) => PerformUpdate(t, u, id, Ann), u => u.ReviewDate = DateTimeOffset.UtcNow.AddDays(-1)));
            var restricted = new TaskAttachment { EntityType = EntityType.Case, EntityId = RestrictedCase };
            // Bob holds no grant on the restricted case; only Cy does.
            Assert.Equal("No access to the attachment", await Run((t, u, id) => PerformUpdate(t, u, id, Bob), u => u.TaskAttachments = new List<TaskAttachment> { restricted }));
        }
    }
}
