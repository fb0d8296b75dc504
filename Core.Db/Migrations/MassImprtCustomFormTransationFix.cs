using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Core.Db.Migrations
{
    [DbContext(typeof(TrackerContext))]
    [Migration("20220607190303_MassImprtCustomFormTransationFix")]
    public partial class MassImprtCustomFormTransationFix : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Changing to NOT NULL makes SQL Server fail the ALTER if any MassImports row still
            // holds a NULL DefaultValue, so such rows are filled first.
            migrationBuilder.Sql("UPDATE [MassImports] SET [DefaultValue] = N'' WHERE [DefaultValue] IS NULL");
            migrationBuilder.Sql("ALTER TABLE [MassImports] ALTER COLUMN [DefaultValue] nvarchar(max) NOT NULL");
            migrationBuilder.Sql("ALTER TABLE [CustomFormsColumns] ALTER COLUMN [DefaultValue] nvarchar(max)  NULL");
            // Rule becomes NOT NULL while DefaultValue above becomes NULL; NULL rules are filled first too.
            migrationBuilder.Sql("UPDATE [CustomFormsColumns] SET [Rule] = N'' WHERE [Rule] IS NULL");
            migrationBuilder.Sql("ALTER TABLE [CustomFormsColumns] ALTER COLUMN [Rule] nvarchar(max)  NOT NULL");
        }
    }
}
