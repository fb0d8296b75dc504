/*
 * Tests TasksLogHelper on a seeded task. It checks the text LogChanges returns against the note it
 * posts, that no note is posted without a change, and the reassignment note in the acting user's
 * date format. It also covers per-user filling of date placeholders and the fallbacks for an
 * unseeded language template.
 */
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Helpers.Tasks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;
using static Core.Tests.TestDb;

namespace Core.Tests
{
    public class TasksLogHelperTests
    {
        /// <summary>
        /// Values that differ only where a test chooses: the title, one assigned user and the due
        /// date. The group and task type stay fixed.
        /// </summary>
        private static EditedTaskBasicInfo Values(string title, long userId, DateTimeOffset dueDate)
        {
            return new EditedTaskBasicInfo { Title = title, AssignedUserIds = new List<long> { userId }, UserGroupIds = new List<long> { Team }, DueDate = dueDate, TaskTypeId = ToSupervisors };
        }

        [Fact]
        public async Task LogChangesPostsOneNoteInTheFixedFormatAndReturnsTheRawLog()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);
            // User 99 has no row, as a deleted user: the log leaves it out.
            var edited = new Tsk { AssignedUsers = new List<TskUser> { new TskUser { User_Id = Cy }, new TskUser { User_Id = 99 } }, UserGroups = new List<UserGroupTsk>() };
            var newValues = Values("New title", Cy, NewDue);
            // The new values list user 99 too, matching the edited task.
            newValues.AssignedUserIds.Add(99);

            // The old values hold Bob and OldDue; the new ones hold Cy, 99 and NewDue. Ann acts,
            // with auto disposition off.
            var log = await t.LogHelper.LogChanges(Values("Old title", Bob, OldDue), newValues, task, edited, Ann, Org, OfficeId, Lang, false);

            // The returned log keeps its date placeholders. Only title, due date and users differ,
            // giving three sentences.
            Assert.Equal("Title: Old title -> New title. Due date: ~oldTask.dueDate~ -> ~newTask.dueDate~. Users: Bob -> Cy. ", log);
            var note = Assert.Single(t.NoteTexts(taskId));
            // The note fills the placeholders with the fixed DateFormat and has no trailing space.
            Assert.Equal($"Title: Old title -> New title. Due date: {OldDue.ToString(TasksLogHelper.DateFormat)} -> {NewDue.ToString(TasksLogHelper.DateFormat)}. Users: Bob -> Cy.", note);
        }

        [Fact]
        public async Task LogChangesWithoutAChangePostsNothing()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);

            // Same values on both sides and the same task object.
            var log = await t.LogHelper.LogChanges(Values("Old title", Bob, OldDue), Values("Old title", Bob, OldDue), task, task, Ann, Org, OfficeId, Lang, false);

            Assert.Equal("", log);
            Assert.Empty(t.NoteTexts(taskId));
        }

        [Fact]
        public async Task ReassignmentNoteHoldsTheNewAssigneesTheReasonAndTheDueDateInTheActingUsersFormat()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);
            // Old assignments and groups are empty; only the due date differs from the task.
            var oldValues = new EditedTaskBasicInfo { AssignedUserIds = new List<long>(), UserGroupIds = new List<long>(), DueDate = OldDue };
            // Changed in memory only; this is the new due date the note reports.
            task.DueDate = NewDue;

            // Bob acts, so the dates use his format.
            var log = await t.LogHelper.LogEscalatedTaskReassignment(task, oldValues, "Bob is away", Bob, Org, OfficeId, Lang);

            var n = Environment.NewLine;
            // Here the returned log and the note are the same text, with dates already filled.
            var expected = $"Task reassigned{n}Due date: {OldDue.ToString(BobFormat)} -> {NewDue.ToString(BobFormat)}. {n}Users: Bob{n}Groups: Team{n}Reason: Bob is away{n}";
            Assert.Equal(expected, log);
            Assert.Equal(expected, Assert.Single(t.NoteTexts(taskId)));
        }

        [Fact]
        public void UserFormattedLogUsesEachUsersOwnFormatElseTheFixedOne()
        {
            using var t = new TestDb();
            // The same raw log is filled for two users.
            var log = "Due date: ~oldTask.dueDate~ -> ~newTask.dueDate~. ";
            var oldValues = new EditedTaskBasicInfo { DueDate = OldDue };
            var newValues = new EditedTaskBasicInfo { DueDate = NewDue };

            // Bob has his own format, while Ann has none and gets DateFormat. Both results lose
            // the trailing space.
            Assert.Equal($"Due date: {OldDue.ToString(BobFormat)} -> {NewDue.ToString(BobFormat)}.", t.LogHelper.GetUserFormattedTaskLogMessage(Bob, log, oldValues, newValues));
            Assert.Equal($"Due date: {OldDue.ToString(TasksLogHelper.DateFormat)} -> {NewDue.ToString(TasksLogHelper.DateFormat)}.", t.LogHelper.GetUserFormattedTaskLogMessage(Ann, log, oldValues, newValues));
        }

        [Fact]
        public async Task AMissingTranslationGivesTheKeyOrNothing()
        {
            using var t = new TestDb();
            var taskId = t.SeedTask();
            using var db = t.Create();
            var task = await LoadTask(db, taskId);
            var oldValues = new EditedTaskBasicInfo { AssignedUserIds = new List<long> { Bob }, UserGroupIds = new List<long> { Team }, DueDate = OldDue };

            // The strings are seeded for language template 1 only.
            var log = await t.LogHelper.LogEscalatedTaskReassignment(task, oldValues, "Bob is away", Ann, Org, OfficeId, 2);

            var n = Environment.NewLine;
            // The header falls back to its key. The other strings come back empty, leaving only
            // separators and line breaks.
            Assert.Equal($"TASKS.CHANGE.LOG.REASSIGN{n}. {n}. {n}{n}", log);
        }
    }
}
