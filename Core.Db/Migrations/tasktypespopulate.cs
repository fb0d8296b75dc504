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
            // Each statement runs against the rows left by the ones before it, so the highest
            // code is moved first: no row is moved twice, and 0, 1, 3 and 4 become 1, 2, 4 and 8.
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 8 WHERE [TaskType] = 4");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 4 WHERE [TaskType] = 3");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 2 WHERE [TaskType] = 1");
            migrationBuilder.Sql("UPDATE [Tasks] SET [TaskType] = 1 WHERE [TaskType] = 0");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
