/*
 * EF Core context that opens a project's SQLite file directly from its summary. It exposes the
 * project, capture, capture label value and knowledge pack tables through summary entity types.
 */
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Local.Summary;
using Microsoft.EntityFrameworkCore;

namespace DataStudio.DataAccess.Local
{
    public class SummaryDatabaseContext : DbContext
    {
        private string connection;

        public SummaryDatabaseContext(ProjectSummary projectSummary)
        {
            connection = "Data Source=" + projectSummary.ProjectSummaryDto.LocalProjectPath;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(connection);
        }


        /// <summary>
        /// Adds no mappings beyond the base, so the schema comes from the entity types and EF Core
        /// conventions alone.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
        }

        public virtual DbSet<SummaryProjectEntity> Project { get; set; }
        public virtual DbSet<SummaryCaptureEntity> Capture { get; set; }
        public virtual DbSet<SummaryCaptureLabelValueEntity> CaptureLabelValue { get; set; }
        public virtual DbSet<SummaryKnowledgePackEntity> KnowledgePack { get; set; }
    }
}
