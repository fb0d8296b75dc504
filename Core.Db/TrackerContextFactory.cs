using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Core.Db
{
    /// <summary>
    /// Makes the context for the dotnet ef tools. The connection string comes from the
    /// TRACKER_CONNECTION_STRING environment variable, else a local SQL Server. Generating a
    /// script connects to nothing.
    /// </summary>
    public class TrackerContextFactory : IDesignTimeDbContextFactory<TrackerContext>
    {
        public const string ConnectionStringVariable = "TRACKER_CONNECTION_STRING";
        public const string DefaultConnectionString = "Server=localhost;Database=Tracker;Trusted_Connection=True;TrustServerCertificate=True";

        public TrackerContext CreateDbContext(string[] args)
        {
            var connectionString = Environment.GetEnvironmentVariable(ConnectionStringVariable) ?? DefaultConnectionString;
            var options = new DbContextOptionsBuilder<TrackerContext>()
                .UseSqlServer(connectionString)
                // The migrations here are one part of a larger schema and ship no model snapshot,
                // so the model always differs from it; that must not stop database update.
                .ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning))
                .Options;
            return new TrackerContext(options);
        }
    }
}
