#nullable disable
namespace Core.Db.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    [DbContext(typeof(TrackerContext))]
    [Migration("20230419210529_UpdateTaskTypeTooltip")]
    public partial class UpdateTaskTypeTooltip: Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }
    }
}
