/*
 * Rewrites the SearchPlaceHolder column of four Navigations rows, picking each row by its Id GUID.
 * Up writes new placeholder texts and Down writes the earlier texts back into the same four rows,
 * so applying and then reverting the migration leaves those cells as they were. Each UpdateData
 * call changes one column of one row and leaves other rows and columns alone.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Core.Db.Migrations
{
    /// <inheritdoc />
    public partial class UpdateNavSearchPlaceHolder : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key GUIDs must equal the Id values already stored in Navigations, because
            // UpdateData finds the row to change by matching keyColumn to keyValue.
            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("3c035cb4-3550-4416-8657-30b872400bb2"),
                column: "SearchPlaceHolder",
                value: "indeed, I want to see every programmer job ever rn");

            // Same pattern as above with a different key, so each statement changes exactly the
            // row that has this Id.
            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("d77b503f-c6f3-4695-87b9-f6c5eaa3c03c"),
                column: "SearchPlaceHolder",
                value: "Wait, I Want to see every city all over the world?");

            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("e989b7d4-2a6c-4340-a277-af43a308e13f"),
                column: "SearchPlaceHolder",
                value: "Siiiikeee I don't want to see all skills of all professions all over the world (srsly...)");

            // Changes to these four texts need a matching edit in Down, or reverting will not
            // restore the prior value.
            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("fc4698ec-09ae-4e0e-b33f-91b9c09774d6"),
                column: "SearchPlaceHolder",
                value: "Mhmm, I wanna see all pro-tools brands bladiebla");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down uses the same four keys as Up in the same order, with the earlier text for each
            // row.
            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("3c035cb4-3550-4416-8657-30b872400bb2"),
                column: "SearchPlaceHolder",
                value: "hebben we hier een programmeur?");

            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("d77b503f-c6f3-4695-87b9-f6c5eaa3c03c"),
                column: "SearchPlaceHolder",
                value: "Ben je een beroep aan het zoeken?");

            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("e989b7d4-2a6c-4340-a277-af43a308e13f"),
                column: "SearchPlaceHolder",
                value: "Hebben we hier web development ergens?");

            // Last reverse step; after it, all four rows hold the values they had before Up ran.
            migrationBuilder.UpdateData(
                table: "Navigations",
                keyColumn: "Id",
                keyValue: new Guid("fc4698ec-09ae-4e0e-b33f-91b9c09774d6"),
                column: "SearchPlaceHolder",
                value: "Welke pro-tools soorten wens je te zien?");
        }
    }
}
