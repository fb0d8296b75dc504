using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Core.Db.Migrations
{
    [DbContext(typeof(TrackerContext))]
    [Migration("20211231222112_CustomFormDataWarningTranslation")]
    public partial class CustomFormDataWarningTranslation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }
    }
}
