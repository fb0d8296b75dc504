/*
 * EF Core migration that links each disposition to an optional task: Up adds a nullable
 * SupervisorTaskId column to DISPOSITIONS and a foreign key from it to TASKS.Id, and Down removes
 * both in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Core.Db.Migrations
{
    [DbContext(typeof(TrackerContext))]
    [Migration("20221020120000_DispositionAuthTaskSupervisor")]
    public partial class DispositionAuthTaskSupervisor : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist get null and the migration needs no default
            // value.
            migrationBuilder.AddColumn<int>(
                name: "SupervisorTaskId",
                table: "DISPOSITIONS",
                type: "int",
                nullable: true);

            migrationBuilder.AddForeignKey(
                name: "FK_DISPOSITIONS_TASKS_SupervisorTaskId",
                table: "DISPOSITIONS",
                column: "SupervisorTaskId",
                principalTable: "TASKS",
                principalColumn: "Id");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key depends on the column, so it is dropped before the column.
            migrationBuilder.DropForeignKey(
                name: "FK_DISPOSITIONS_TASKS_SupervisorTaskId",
                table: "DISPOSITIONS");

            migrationBuilder.DropColumn(
                name: "SupervisorTaskId",
                table: "DISPOSITIONS");
        }
    }
}
