/*
 * Adds a table of error-correction codes, each paired with display text, and fills it with a fixed
 * set of rows. Up first creates the table with Code as its primary key and then inserts seventeen
 * code and text pairs, so the rows depend on the table already existing. Down drops the whole
 * table, which removes the seeded rows along with it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

namespace Core.Db.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(TrackerContext))]
    [Migration("20230117150018_AddTaskErrorCorrectionTypes")]
    public partial class AddTaskErrorCorrectionTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both columns are non-null and capped at 255 characters, so a seeded or later
            // inserted value that is null or longer than 255 characters is rejected by the
            // database rather than stored.
            migrationBuilder.CreateTable(
                name: "TaskErrorCorrections",
                columns: table => new
                {
                    Code = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false),
                    DisplayText = table.Column<string>(type: "nvarchar(255)", maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    // Keying on Code makes each code unique, so a repeated code in the seed data
                    // below would make this insert, and the migration, fail.
                    table.PrimaryKey("PK_TaskErrorCorrections", x => x.Code);
                });

            // This must follow CreateTable, because the inserts target the table created above;
            // each inner pair maps to the column order Code, DisplayText.
            migrationBuilder.InsertData(
                table: "TaskErrorCorrections",
                columns: new[] { "Code", "DisplayText" },
                values: new object[,]
                {
                    { "ALL_RESULTS", "Applies to all (results, applications); correct results; other error corrections that impact results" },
                    { "CERT_APP_RESULT_CORRECTION", "Certain Applications impacted; certain results impacted; correct results; other error corrections that impact results" },
                    { "CERT_RESULT_CORRECTION", "Correcting Wrong Results for Certain tags/groups" },
                    { "DIACRITICS", "Adding Diacritics/Special Characters" },
                    { "DIACRITICS_CORRECTION", "Fix diacritic casing, AdTracker Fix or Typo Fix" },
                    { "MISSING_DATA", "Missing Data Fix" },
                    { "NO_ERROR", "No Error - Note taking, Research, etc." },
                    { "NO_ERROR_TSK", "No Error - Custom Solution/Other/Change Task status" },
                    { "NO_RESULT", "Applies to all (no results, applications); correct results; other error corrections that impact results" },
                    { "NO_RESULT_CORRECTION", "Fixing Didn’t Crawled" },
                    { "RECRAWL", "Just Recrawl" },
                    { "STANDARD_FEED", "Standard Feed changes; one-off collector fixes" },
                    { "TASK_REASSIGN", "Reassign Task" },
                    { "TRANSLATION", "Translations" },
                    { "WRONG_APPLICATION", "Adding in incorrect Applications for certain tags" },
                    { "WRONG_COUNT", "Wrong Count Fix" },
                    { "WRONG_RESULT", "Handling Wrong Results" }
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every seeded row and any rows added later, so
            // reverting this migration loses that data.
            migrationBuilder.DropTable(
                name: "TaskErrorCorrections");
        }
    }
}
