/*
 * Builds a fresh test fixture around one in-memory SQLite connection. The constructor opens the
 * connection, creates the schema and seeds two organizations with their users, groups,
 * supervisors, task types, cases, permissions, a custom form and localized strings. It then wires
 * the task helpers through Example.Program.BuildHelpers, using an SmtpClient that writes each mail
 * as a file into a temporary pickup folder. Every context from Create shares that open connection,
 * so data saved in one context is seen by the next. Tests call SeedTask, load the task with
 * LoadTask, run a helper, then read results with NoteTexts and Mails; Dispose drops the database
 * and the folder.
 */
using Core.Db;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Core.Tests
{
    /// <summary>
    /// One organization on an in-memory SQLite database, with the helpers joined as the example
    /// program joins them, and mails written to a pickup folder.
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        /// <summary>
        /// These ids serve both as seed keys and as arguments in the tests; Lang is the language
        /// template id under which every custom string is stored.
        /// </summary>
        public const long Org = 1, OtherOrg = 2, OfficeId = 10, Lang = 1;
        // Ann creates tasks (office create permission). Bob has his own date format and Sup as
        // supervisor; Cy has the group Leads as supervisor and a create grant on the restricted
        // case. Eve is of the other organization with an office permission here; Fay has none.
        public const long Ann = 1, Bob = 2, Cy = 3, Sup = 4, Eve = 5, Fay = 6;
        public const long Team = 1, Leads = 2, OtherOrgGroup = 3;
        /// <summary>
        /// ToSupervisors and AssignedOnly are task type ids, seeded with the delivery options their
        /// names match.
        /// </summary>
        public const long ToSupervisors = 1, AssignedOnly = 2, ActionId = 1, FormId = 1;
        public const long OpenCase = 1, RestrictedCase = 2;
        public const string BobFormat = "yyyy-MM-dd HH:mm";
        /// <summary>
        /// Both dates lie far in the future, so a review date taken from them is not in the past,
        /// unlike the yesterday's date that one test uses to get the past-date error.
        /// </summary>
        public static readonly DateTimeOffset OldDue = new DateTimeOffset(2097, 3, 1, 9, 30, 0, TimeSpan.Zero);
        public static readonly DateTimeOffset NewDue = new DateTimeOffset(2097, 4, 2, 15, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// An in-memory SQLite database exists only while its connection stays open, so this one
        /// connection is shared by every context, and closing it discards all data.
        /// </summary>
        private readonly SqliteConnection _connection = new SqliteConnection("Data Source=:memory:");
        /// <summary>
        /// Each fixture gets its own new temporary directory, so mails from one test never show up
        /// in another.
        /// </summary>
        public readonly string Pickup = Directory.CreateTempSubdirectory().FullName;
        public readonly TasksLogHelper LogHelper;
        public readonly CreateUpdateTaskHelper TaskHelper;

        public TestDb()
        {
            // The connection is opened before the first context, so EF Core finds it open and
            // leaves it open between contexts instead of dropping the in-memory database.
            _connection.Open();
            using (var db = Create())
            {
                // EnsureCreated builds the schema straight from the model, without migrations.
                db.Database.EnsureCreated();
                Seed(db);
            }
            // SpecifiedPickupDirectory makes SmtpClient write each message as a file in Pickup
            // instead of sending it, and Mails reads those files back.
            var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Pickup };
            (TaskHelper, LogHelper) = Example.Program.BuildHelpers(Create, smtp);
        }

        /// <summary>
        /// Each call returns a new context over the shared connection, and the caller disposes it;
        /// checking results in a separate context reads what was saved rather than what a context
        /// still tracks.
        /// </summary>
        public TrackerContext Create() => new TrackerContext(new DbContextOptionsBuilder<TrackerContext>().UseSqlite(_connection).Options);

        private static void Seed(TrackerContext db)
        {
            // Only Org has AddUserSupervisor and IsAutoDispositionOn set; OtherOrg keeps the
            // defaults.
            db.Organizations.AddRange(new Organization { Id = Org, AddUserSupervisor = true, IsAutoDispositionOn = true }, new Organization { Id = OtherOrg });
            db.AddRange(new Office { Id = OfficeId, OrganizationId = Org }, new Office { Id = 20, OrganizationId = OtherOrg });
            // Eve and Fay have no email address, and both belong to OtherOrg, so neither can be a
            // valid assignee in Org.
            db.Users.AddRange(
                new User { Id = Ann, OrganizationId = Org, Name = "Ann", Email = "ann@example.com" },
                new User { Id = Bob, OrganizationId = Org, Name = "Bob", Email = "bob@example.com", DateTimeFormat = BobFormat },
                new User { Id = Cy, OrganizationId = Org, Name = "Cy", Email = "cy@example.com" },
                new User { Id = Sup, OrganizationId = Org, Name = "Sup", Email = "sup@example.com" },
                new User { Id = Eve, OrganizationId = OtherOrg, Name = "Eve", UserOfficePermissions = new List<UserOfficePermission> { new UserOfficePermission { OfficeId = OfficeId } } },
                new User { Id = Fay, OrganizationId = OtherOrg, Name = "Fay" });
            // OtherOrgGroup belongs to OtherOrg, so it is not one of Org's groups.
            db.UserGroups.AddRange(new UserGroup { Id = Team, OrganizationId = Org, Name = "Team" }, new UserGroup { Id = Leads, OrganizationId = Org, Name = "Leads" },
                new UserGroup { Id = OtherOrgGroup, OrganizationId = OtherOrg, Name = "Elsewhere" });
            db.UserSupervisors.AddRange(new UserSupervisor { UserId = Bob, OrganizationId = Org, SupervisorUserId = Sup },
                new UserSupervisor { UserId = Cy, OrganizationId = Org, SupervisorUserGroupId = Leads });
            db.TaskTypes.AddRange(new TaskType { Id = ToSupervisors, OrganizationId = Org, Name = "Review", TaskDeliveryOption = TaskDeliveryOption.AssignedUsersAndSupervisors },
                new TaskType { Id = AssignedOnly, OrganizationId = Org, Name = "Audit", TaskDeliveryOption = TaskDeliveryOption.AssignedUsersOnly });
            db.TaskActions.Add(new TaskAction { Id = ActionId, OrganizationId = Org });
            db.Cases.AddRange(new Case { Id = OpenCase, OrganizationId = Org, ReviewDate = OldDue }, new Case { Id = RestrictedCase, OrganizationId = Org, IsRestricted = true });
            // Only Cy holds a grant on the restricted case, so an update by Bob that attaches it
            // is expected to be refused.
            db.CasePermissions.Add(new CasePermission { CaseId = RestrictedCase, UserId = Cy, AccessType = AccessType.Create });
            db.ACLOrganizations.Add(new ACLOrganizations { UserId = Ann, OrganizationId = Org, OfficeId = OfficeId, AccessType = AccessType.Create });
            // The form has the single column Shelf; a form value for any other name gives "Field
            // {0} not found".
            db.CustomForms.Add(new CustomForm { Id = FormId, OrganizationId = Org, Columns = new List<CustomFormsColumn> { new CustomFormsColumn { Name = "Shelf" } } });
            // The helpers look up these keys, and the {0}, {1}, {2} placeholders are filled in
            // positionally; for example "User {0} not found" with Fay's id reads "User 6 not
            // found".
            var strings = new Dictionary<string, string>
            {
                ["GENERAL.NO_PERMISSION_CURRENT_OFFICE"] = "No permission in this office",
                ["TASK.USER_NOT_FOUND"] = "User {0} not found",
                ["TASK.USERGROUP_NOT_FOUND"] = "Group {0} not found",
                ["TASK.TASK_ACTION_NOT_FOUND"] = "Task action not found",
                ["TASK.CLP.ERROR.MULTIPLE_ATTACHMENTS"] = "A restricted case must be the only attachment",
                ["TASK.CLP.ERROR.NO_PERMISSION"] = "No permission on the restricted case",
                ["TASKS.TASK_CANNOT_BE_DISPLAYED_NO_ACCESS"] = "No access to the attachment",
                ["TASK.FORM_FIELD_NOT_FOUND"] = "Field {0} not found",
                ["AUTO_DISPO.ERROR.REVIEW_DATE_IN_PAST"] = "The review date is in the past",
                ["TASKS.LOG.TITLE"] = "Title: {0} -> {1}",
                ["TASK.LOG.DUE.DATE"] = "Due date: {0} -> {1}",
                ["TASK.LOG.CASE.REVIEW.DATE"] = "Review date: {0} -> {1}",
                ["TASKS.LOG.USERS"] = "Users: {0} -> {1}",
                ["TASKS.LOG.USER_GROUPS"] = "Groups: {0} -> {1}",
                ["TASKS.LOG.FORM_FIELD"] = "{0}: {1} -> {2}",
                ["TASKS.CHANGE.LOG.REASSIGN"] = "Task reassigned",
                ["TASKS.CHANGE.LOG.REASSIGNED_USERS"] = "Users: {0}",
                ["TASKS.CHANGE.LOG.REASSIGNED_USER_GROUPS"] = "Groups: {0}",
                ["TASKS.CHANGE.LOG.REASSIGN_REASON"] = "Reason: {0}",
            };
            // Each key gets its own new CustomStringName row, and every value is stored under
            // template Lang.
            db.CustomStringValues.AddRange(strings.Select(s => new CustomStringValue { CustomStringName = new CustomStringName { Name = s.Key }, Value = s.Value, LanguageTemplateId = Lang }));
            // One SaveChanges writes the whole seed at once.
            db.SaveChanges();
        }

        /// <summary>
        /// Saves task number 7 of Ann, assigned to Bob and Team, due OldDue, with the open case
        /// attached and the form's Shelf at A1.
        /// </summary>
        public long SeedTask()
        {
            // A context of its own keeps the new task untracked by the context the test later
            // loads it in.
            using var db = Create();
            // The title and due date are what the updates change, while Message is expected to
            // survive an update that sends a different one.
            var task = new Tsk
            {
                TaskNumber = 7, Title = "Old title", Message = "Count the shelf", OrganizationId = Org, OfficeId = OfficeId, UserId = Ann,
                TaskTypeId = ToSupervisors, DueDate = OldDue, DateCreated = OldDue,
                AssignedUsers = new List<TskUser> { new TskUser { User_Id = Bob } },
                UserGroups = new List<UserGroupTsk> { new UserGroupTsk { UserGroup_Id = Team } },
                TaskAttachments = new List<TaskAttachment> { new TaskAttachment { EntityType = EntityType.Case, EntityId = OpenCase } },
                Forms = new List<TaskForm> { new TaskForm { FormId = FormId, FormValues = new List<TaskFormValue> { new TaskFormValue { FieldName = "Shelf", Value = "A1" } } } }
            };
            db.Tsks.Add(task);
            db.SaveChanges();
            // The database assigns Id during SaveChanges.
            return task.Id;
        }

        /// <summary>
        /// The task with what the helpers read of it, as a caller loads it.
        /// </summary>
        public static Task<Tsk> LoadTask(TrackerContext db, long id)
        {
            // ThenInclude loads the User and UserGroup entities, so names such as Bob and Team are
            // at hand for notes and mails; SingleAsync throws if no task has the id.
            return db.Tsks.Include(t => t.AssignedUsers).ThenInclude(u => u.User).Include(t => t.UserGroups).ThenInclude(g => g.UserGroup)
                .Include(t => t.Forms).ThenInclude(f => f.FormValues).Include(t => t.TaskAttachments).SingleAsync(t => t.Id == id);
        }

        /// <summary>
        /// Returns the task's note texts in no set order; the tests expect exactly one.
        /// </summary>
        public List<string> NoteTexts(long taskId)
        {
            using var db = Create();
            return db.NoteTasks.Where(n => n.TaskId == taskId).Select(n => n.Text).ToList();
        }

        /// <summary>
        /// The mails in the pickup folder, by recipient address, with their quoted-printable line
        /// breaks joined.
        /// </summary>
        public Dictionary<string, string> Mails()
        {
            return Directory.GetFiles(Pickup).Select(f => File.ReadAllText(f).Replace("=\r\n", "")).ToDictionary(m => Regex.Match(m, @"^To: (\S+)", RegexOptions.Multiline).Groups[1].Value);
        }

        public void Dispose()
        {
            // Disposing the connection drops the in-memory database; the pickup folder is then
            // deleted recursively with its mail files.
            _connection.Dispose();
            Directory.Delete(Pickup, true);
        }
    }
}
