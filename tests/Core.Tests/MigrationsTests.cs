/*
 * Generates the full migration script for TrackerContext as SQL text and checks it by search. It
 * confirms that every migration appears in order and that specific schema, data and
 * stored-procedure changes appear in the order the data needs.
 */
using Core.Db;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System.Linq;
using Xunit;

namespace Core.Tests
{
    public class MigrationsTests
    {
        [Fact]
        public void ScriptHoldsEveryMigrationInOrderWithItsOperations()
        {
            // The design-time factory supplies the context; no arguments are passed.
            using var db = new TrackerContextFactory().CreateDbContext(new string[0]);
            // GenerateScript with no arguments covers every migration, starting from an empty
            // database.
            var script = db.GetService<IMigrator>().GenerateScript();

            var ids = db.Database.GetMigrations().ToList();
            // Adding a migration means raising this count.
            Assert.Equal(16, ids.Count);
            Assert.Contains("20221020120000_DispositionAuthTaskSupervisor", ids);
            // Finds the history-row insert of each migration; IndexOf gives -1 when one is
            // missing.
            var positions = ids.Select(id => script.IndexOf($"VALUES (N'{id}'")).ToList();
            Assert.DoesNotContain(-1, positions);
            // The positions must already be ascending, so the script follows GetMigrations order.
            Assert.Equal(positions.OrderBy(p => p), positions);

            Assert.Contains("CREATE TABLE [TaskErrorCorrections]", script);
            Assert.Contains("INSERT INTO [TaskErrorCorrections] ([Code], [DisplayText])", script);
            // Counts the codes that appear as the first value of an inserted row; 17 means none is
            // missing.
            Assert.Equal(17, new[] { "ALL_RESULTS", "CERT_APP_RESULT_CORRECTION", "CERT_RESULT_CORRECTION", "DIACRITICS", "DIACRITICS_CORRECTION", "MISSING_DATA",
                "NO_ERROR", "NO_ERROR_TSK", "NO_RESULT", "NO_RESULT_CORRECTION", "RECRAWL", "STANDARD_FEED", "TASK_REASSIGN", "TRANSLATION",
                "WRONG_APPLICATION", "WRONG_COUNT", "WRONG_RESULT" }.Count(code => script.Contains($"(N'{code}', N'")));
            Assert.Contains("ALTER TABLE [DISPOSITIONS] ADD [SupervisorTaskId] int NULL;", script);
            Assert.Contains("ADD CONSTRAINT [FK_DISPOSITIONS_TASKS_SupervisorTaskId] FOREIGN KEY ([SupervisorTaskId]) REFERENCES [TASKS] ([Id])", script);
            Assert.Contains("ALTER   PROCEDURE [dbo].[GetChainOfCustody]", script);
            Assert.Contains("ALTER   PROCEDURE [dbo].[GetLatestChainOfCustody]", script);
            // Split gives one more piece than there are matches, so two matches give three pieces.
            Assert.Equal(4, script.Split("UPDATE [Navigations] SET [SearchPlaceHolder] = N'").Length - 1);
            Assert.Contains("WHERE [Id] = 'fc4698ec-09ae-4e0e-b33f-91b9c09774d6'", script);
            // The highest task type moves first, so that no row moves twice.
            var tasksUpdates = new[] { "SET [TaskType] = 8 WHERE [TaskType] = 4", "SET [TaskType] = 4 WHERE [TaskType] = 3",
                "SET [TaskType] = 2 WHERE [TaskType] = 1", "SET [TaskType] = 1 WHERE [TaskType] = 0" }.Select(u => script.IndexOf("UPDATE [Tasks] " + u)).ToList();
            // Example: had 0 → 1 run before 1 → 2, a row starting at 0 would end at 2.
            Assert.DoesNotContain(-1, tasksUpdates);
            Assert.Equal(tasksUpdates.OrderBy(p => p), tasksUpdates);

            // NULLs are filled before a column becomes NOT NULL.
            Assert.InRange(script.IndexOf("UPDATE [MassImports] SET [DefaultValue] = N'' WHERE [DefaultValue] IS NULL"), 0, script.IndexOf("ALTER TABLE [MassImports] ALTER COLUMN [DefaultValue]"));
            // InRange from 0 fails both when the fill is missing, which gives -1, and when it
            // comes after the ALTER.
            Assert.InRange(script.IndexOf("UPDATE [CustomFormsColumns] SET [Rule] = N'' WHERE [Rule] IS NULL"), 0, script.IndexOf("ALTER TABLE [CustomFormsColumns] ALTER COLUMN [Rule]"));
            // The latest event of a check-in carries its location path, as the full history does.
            var latest = script.Substring(script.IndexOf("ALTER   PROCEDURE [dbo].[GetLatestChainOfCustody]"));
            // Only the part before the first UNION is searched.
            Assert.Contains("c.LocationFullPath as LocationFullPath", latest.Substring(0, latest.IndexOf("UNION")));
        }
    }
}
