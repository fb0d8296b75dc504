using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Core.Db.Migrations {
    /// <inheritdoc />
    public partial class tasktypespopulate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each statement runs against the rows left by the ones before it, so a row's final
            // code depends on this order. Reordering these statements changes which stored codes
            // end up where.
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 1 WHERE [TaskType] = 0");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 2 WHERE [TaskType] = 1");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 4 WHERE [TaskType] = 3");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 8 WHERE [TaskType] = 4");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
