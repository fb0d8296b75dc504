/*
 * Runs the task flow end to end in a throwaway folder. It creates a fresh SQLite database seeded
 * with one organization, three users and one group, then performs a checked save, an update and a
 * reassignment, each on its own context. Finally it prints the stored task, its notes and the mail
 * files written along the way.
 */
using AutoMapper;
using Core.Db;
using Core.Db.Helpers;
using Core.Db.Models;
using Core.Db.Models.Enums;
using Core.Helpers.AutoDispo;
using Core.Helpers.Email;
using Core.Helpers.Formatting;
using Core.Helpers.Helpers;
using Core.Helpers.Permissions;
using Core.Helpers.Tasks;
using Core.Helpers.Translations;
using Core.Helpers.Users;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Does a caller's part: builds the task helpers on TrackerContext, then checks and saves a new
    /// task, updates it and reassigns it. A SQLite file stands in for SQL Server, and a pickup
    /// folder for the SMTP host.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Fixed ids that Seed writes and every later step passes, so nothing needs to be looked
        /// up.
        /// </summary>
        private const long Org = 1, Office = 1, Lang = 1, Ann = 1, Bob = 2, Cy = 3, Team = 1;

        public static async Task Main()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tracker-example");
            // Removes an earlier run. Seed inserts rows with fixed ids, so a database left behind
            // would fail on duplicate keys, and old mails would show up in the printout.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            var pickup = Directory.CreateDirectory(Path.Combine(folder, "mails")).FullName;
            // The database file sits in the same folder, so deleting the folder resets it too.
            var options = new DbContextOptionsBuilder<TrackerContext>().UseSqlite($"Data Source={Path.Combine(folder, "tracker.db")}").Options;
            // Each call gives a new context on the same options; every helper opens its own
            // contexts through it.
            Func<TrackerContext> factory = () => new TrackerContext(options);
            using (var db = factory())
            {
                // EnsureCreated builds the schema straight from the model, without migrations.
                db.Database.EnsureCreated();
                Seed(db);
            }

            // A pickup directory makes SmtpClient write each mail as a file there instead of
            // sending it.
            var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = pickup };
            var (helper, _) = BuildHelpers(factory, smtp);

            // Midnight UTC seven days ahead. The zero offset matches the UTC kind of the date,
            // which the DateTimeOffset constructor requires.
            var dueDate = new DateTimeOffset(DateTimeOffset.UtcNow.Date.AddDays(7), TimeSpan.Zero);
            // Task type 1 is the seeded AssignedUsersOnly type.
            var newTask = new NewTaskBasicInfo
            {
                Title = "Inventory shelf B", Message = "Count every item", DueDate = dueDate, TaskTypeId = 1,
                AssignedUserIds = new List<long> { Bob }, UserGroupIds = new List<long> { Team }, TaskAttachments = new List<TaskAttachment>()
            };
            long taskId;
            using (var db = factory())
            {
                // Seed gives Ann Create access in this office. The resolved users and groups are
                // handed on to SaveNewTask on the same context.
                var (error, users, groups) = await helper.PrecheckNewTask(newTask, db, Ann, Org, Office, false, Lang);
                if (error != string.Empty)
                {
                    Console.WriteLine($"Check failed: {error}");
                    return;
                }
                // sendTaskCreationEmail keeps its default of true.
                taskId = await helper.SaveNewTask(newTask, db, Ann, Org, Office, Lang, users, groups);
                Report("Save", string.Empty);
            }

            using (var db = factory())
            {
                // Adds Cy, renames the task and moves the due date three days later.
                var update = new EditedTaskBasicInfo
                {
                    Id = taskId, Title = "Inventory shelves B and C", AssignedUserIds = new List<long> { Bob, Cy }, UserGroupIds = new List<long> { Team },
                    DueDate = dueDate.AddDays(3), TaskTypeId = 1
                };
                // The task is loaded on the same context as the update, with its assigned users
                // and groups included. The flags after it are isMassUpdate, updateTaskMessage,
                // hasAdminAccess and restrictCasesToOwner, all false.
                Report("Update", await helper.PerformUpdateTask(db, update, await Load(db, taskId), false, false, Org, Office, Ann, false, false, Lang));
            }

            using (var db = factory())
            {
                // Leaves only Cy, drops every group and sets the due date five days after the
                // original.
                var reassign = new ReassignTaskModel { Id = taskId, AssignedUserIds = new List<long> { Cy }, UserGroupIds = new List<long>(), DueDate = dueDate.AddDays(5), ReassignReason = "Bob is on leave" };
                Report("Reassign", await helper.TaskReassign(db, reassign, await Load(db, taskId), Org, Office, Ann, Lang));
            }

            using (var db = factory())
            {
                // A new context reads what was stored rather than entities tracked by the earlier
                // steps.
                var task = await Load(db, taskId);
                Console.WriteLine($"Task {task.TaskNumber}: {task.Title} ({task.Status}), due {task.DueDate:yyyy-MM-dd}, assigned to {string.Join(", ", task.AssignedUsers.Select(u => u.User.Name))}");
                // Ordering by Id gives the notes a stable order.
                foreach (var note in db.NoteTasks.Where(n => n.TaskId == taskId).OrderBy(n => n.Id))
                {
                    Console.WriteLine($"{Environment.NewLine}Note:{Environment.NewLine}{note.Text.Trim()}");
                }
            }
            // Pickup file names carry no order, so mails are listed by write time.
            foreach (var mail in Directory.GetFiles(pickup).OrderBy(File.GetLastWriteTimeUtc))
            {
                Console.WriteLine($"{Environment.NewLine}Mail {Path.GetFileName(mail)}:{Environment.NewLine}{File.ReadAllText(mail).Trim()}");
            }
        }

        /// <summary>
        /// Joins the task helpers with their collaborators, all on contexts from the factory.
        /// </summary>
        public static (CreateUpdateTaskHelper, TasksLogHelper) BuildHelpers(Func<TrackerContext> factory, SmtpClient smtp)
        {
            // One translations helper and one permissions object serve every helper that needs
            // them.
            var translations = new TranslationsHelperBase(factory);
            var tasksPermissions = new TasksPermissions(factory);
            var tasksHelper = new TasksHelper(factory, tasksPermissions);
            var formHelper = new FormHelper();
            // The mail service and the task helper both receive this same log helper instance.
            var logHelper = new TasksLogHelper(translations, new DateFormattingHelper(factory), new NoteTaskHelper(factory), factory, tasksHelper);
            var helper = new CreateUpdateTaskHelper(new GeneralEmailService(factory, logHelper, smtp, "tracker@example.com"), new PermissionsHelper(factory),
                tasksHelper, new TasksAttachments(factory, translations), translations, tasksPermissions, logHelper, formHelper,
                new FormTaskHelper(translations, formHelper), new UserHelper(), new AutoDispoHelper(factory, translations),
                new MapperConfiguration(c => c.AddProfile<TasksMappingProfile>()).CreateMapper());
            // The log helper is returned as well, for callers that need it; Main discards it.
            return (helper, logHelper);
        }

        /// <summary>
        /// Includes the User and UserGroup rows behind each assignment, so names can be printed.
        /// SingleAsync throws if the id is missing.
        /// </summary>
        private static Task<Tsk> Load(TrackerContext db, long taskId)
        {
            return db.Tsks.Include(t => t.AssignedUsers).ThenInclude(u => u.User).Include(t => t.UserGroups).ThenInclude(g => g.UserGroup).SingleAsync(t => t.Id == taskId);
        }

        /// <summary>
        /// An empty error string counts as success, matching what the helpers return.
        /// </summary>
        private static void Report(string job, string error)
        {
            Console.WriteLine(error == string.Empty ? $"{job}: done" : $"{job} failed: {error}");
        }

        /// <summary>
        /// Seeds only what the flow reads: organization, office, users, group, one task type, Ann's
        /// Create access and the log strings for template Lang.
        /// </summary>
        private static void Seed(TrackerContext db)
        {
            db.Organizations.Add(new Organization { Id = Org });
            db.Add(new Office { Id = Office, OrganizationId = Org });
            // Only Bob has his own DateTimeFormat.
            db.Users.AddRange(
                new User { Id = Ann, OrganizationId = Org, Name = "Ann", Email = "ann@example.com" },
                new User { Id = Bob, OrganizationId = Org, Name = "Bob", Email = "bob@example.com", DateTimeFormat = "yyyy-MM-dd HH:mm" },
                new User { Id = Cy, OrganizationId = Org, Name = "Cy", Email = "cy@example.com" });
            db.UserGroups.Add(new UserGroup { Id = Team, OrganizationId = Org, Name = "Stock team" });
            db.TaskTypes.Add(new TaskType { Id = 1, OrganizationId = Org, Name = "Inventory", TaskDeliveryOption = TaskDeliveryOption.AssignedUsersOnly });
            db.ACLOrganizations.Add(new ACLOrganizations { UserId = Ann, OrganizationId = Org, OfficeId = Office, AccessType = AccessType.Create });
            // The {0} and {1} slots take the values the log fills in. Keys absent here, or asked
            // for in another template, fall back to empty or to the key.
            var strings = new Dictionary<string, string>
            {
                ["TASKS.LOG.TITLE"] = "Title changed from '{0}' to '{1}'",
                ["TASK.LOG.DUE.DATE"] = "Due date changed from {0} to {1}",
                ["TASKS.LOG.USERS"] = "Assigned users changed from {0} to {1}",
                ["TASKS.LOG.USER_GROUPS"] = "Assigned groups changed from {0} to {1}",
                ["TASKS.CHANGE.LOG.REASSIGN"] = "Task reassigned.",
                ["TASKS.CHANGE.LOG.REASSIGN_REASON"] = "Reason: {0}",
            };
            // Each value gets its own new CustomStringName row, linked through the navigation.
            db.CustomStringValues.AddRange(strings.Select(s => new CustomStringValue { CustomStringName = new CustomStringName { Name = s.Key }, Value = s.Value, LanguageTemplateId = Lang }));
            // One save covers the whole seed.
            db.SaveChanges();
        }
    }
}
