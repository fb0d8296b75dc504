using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Core.Db.Migrations
{
    [DbContext(typeof(TrackerContext))]
    [Migration("20210928144511_ChangeCustomStringContainers")]
    public partial class ChangeCustomStringContainers : Migration
    {
	}
}
