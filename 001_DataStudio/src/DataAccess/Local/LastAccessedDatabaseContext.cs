/*
 * EF Core context over the SQLite file at a project's local path, exposing only the project table
 * mapped to SummaryProjectLastAccessedEntity.
 */
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Local.Summary;
using Microsoft.EntityFrameworkCore;

namespace DataStudio.DataAccess.Local
{
    public class LastAccessedDatabaseContext : DbContext
    {
        private string connection;

        public LastAccessedDatabaseContext(ProjectSummary projectSummary)
        {
            // The path is captured once here and applied in OnConfiguring, so each instance stays
            // bound to one project file.
            connection = "Data Source=" + projectSummary.ProjectSummaryDto.LocalProjectPath;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(connection);
        }


        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        public virtual DbSet<SummaryProjectLastAccessedEntity> Project { get; set; }
    }
}
