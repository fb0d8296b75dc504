using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Core.Db.Migrations
{
    [DbContext(typeof(TrackerContext))]
    [Migration("20230703064313_UpdateNavSearchPlaceHolder")]
    public partial class UpdateNavSearchPlaceHolder : Migration
    {
        /// <summary>
        /// The target model holds just the table this migration updates, so that the SQL generator
        /// knows the column types of its UpdateData.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.15")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            modelBuilder.Entity("Core.Db.Models.Navigation", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("SearchPlaceHolder")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id");

                    b.ToTable("Navigations");
                });
#pragma warning restore 612, 618
        }
    }
}    
