/*
 * The EF Core context over the tracker tables. OnModelCreating gives some entities explicit table
 * names and wires the underscore-named join rows and the task's notes and forms by hand. The
 * helpers open one per operation from a Func factory and dispose it, except the form helper, which
 * works in a context the caller passes in.
 */
using Core.Db.Models;
using Microsoft.EntityFrameworkCore;

namespace Core.Db
{
    public class TrackerContext : DbContext
    {
        /// <summary>
        /// The options come from the caller; the design-time factory supplies SQL Server options.
        /// </summary>
        public TrackerContext(DbContextOptions<TrackerContext> options) : base(options)
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<UserGroup> UserGroups { get; set; }
        public DbSet<TaskType> TaskTypes { get; set; }
        public DbSet<TaskSubType> TaskSubTypes { get; set; }
        public DbSet<TaskAction> TaskActions { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<UserSupervisor> UserSupervisors { get; set; }
        public DbSet<Tsk> Tsks { get; set; }
        public DbSet<TaskAttachment> TaskAttachments { get; set; }
        public DbSet<NoteTask> NoteTasks { get; set; }
        public DbSet<TaskForm> TaskForms { get; set; }
        public DbSet<CustomForm> CustomForms { get; set; }
        public DbSet<CustomStringValue> CustomStringValues { get; set; }
        public DbSet<Case> Cases { get; set; }
        public DbSet<CasePermission> CasePermissions { get; set; }
        public DbSet<ACLOrganizations> ACLOrganizations { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Without this line, convention would name the table after the DbSet property, Tsks.
            modelBuilder.Entity<Tsk>().ToTable("Tasks");
            // These two have no DbSet, so their table names are given here explicitly.
            modelBuilder.Entity<CustomStringName>().ToTable("CustomStringNames");
            modelBuilder.Entity<CustomFormsColumn>().ToTable("CustomFormsColumns");

            // The join rows are keyed by both ids and named with underscores, so their keys and
            // foreign keys are set here rather than found by convention.
            modelBuilder.Entity<TskUser>().HasKey(x => new { x.Tsk_Id, x.User_Id });
            // Each join row can load its User, while User keeps no collection of them.
            modelBuilder.Entity<TskUser>().HasOne(x => x.User).WithMany().HasForeignKey(x => x.User_Id);
            modelBuilder.Entity<Tsk>().HasMany(x => x.AssignedUsers).WithOne().HasForeignKey(x => x.Tsk_Id);

            modelBuilder.Entity<UserGroupTsk>().HasKey(x => new { x.Tsk_Id, x.UserGroup_Id });
            modelBuilder.Entity<UserGroupTsk>().HasOne(x => x.UserGroup).WithMany().HasForeignKey(x => x.UserGroup_Id);
            modelBuilder.Entity<Tsk>().HasMany(x => x.UserGroups).WithOne().HasForeignKey(x => x.Tsk_Id);

            // Neither child has a navigation back to Tsk, and convention would look for a TskId
            // key, so TaskId is named explicitly here.
            modelBuilder.Entity<Tsk>().HasMany(x => x.Notes).WithOne().HasForeignKey(x => x.TaskId);
            modelBuilder.Entity<Tsk>().HasMany(x => x.Forms).WithOne().HasForeignKey(x => x.TaskId);
        }
    }
}
