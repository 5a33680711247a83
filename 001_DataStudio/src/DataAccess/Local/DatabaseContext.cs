/*
 * Gives the app's SQLite database an Entity Framework Core context. Each instance connects either
 * to the default database file or to a connection string supplied by the caller. Several
 * structured property types are stored as JSON text through one shared converter. The DbSet
 * properties expose the tables, and entity classes such as SessionEntity open a short-lived
 * context for each save.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects.CaptureConfigurationInfo;
using DataStudio.DataAccess.DataTransferObjects.Metadata;
using DataStudio.DataAccess.DataTransferObjects.Project;
using DataStudio.Support;

namespace DataStudio.DataAccess.Local
{
    public class DatabaseContext : DbContext
    {
        /// <summary>
        /// Connection string passed to UseSqlite whenever EF configures this context; it is fixed
        /// once the constructor runs.
        /// </summary>
        private string connection;

        public DatabaseContext()
        {
            // Builds a SQLite connection string with the "Data Source" key, so every parameterless
            // context opens the file at DatabaseSupport.DatabaseFileLocation.
            connection = $@"Data Source={DatabaseSupport.DatabaseFileLocation}";
        }

        public DatabaseContext(string connectionString)
        {
            // Used as given, with no check, so the caller must pass a complete SQLite connection
            // string.
            connection = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(connection);
        }

        /// <summary>
        /// Structured columns are stored as JSON text. They are configured by type before the
        /// model is built, so EF never searches the stored classes for entities of their own.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            JsonColumn<Dictionary<string, Dictionary<string, string>>>(configurationBuilder);
            JsonColumn<ImportSettings>(configurationBuilder);
            JsonColumn<List<TrackInfoDto>>(configurationBuilder);
            JsonColumn<List<PairedMetadata>>(configurationBuilder);
            JsonColumn<SettingsDto>(configurationBuilder);
            JsonColumn<List<VideoInfo>>(configurationBuilder);
            JsonColumn<CaptureDeviceInfo>(configurationBuilder);
        }

        /// <summary>
        /// Registers JsonValueConverter&lt;TProperty&gt; for model properties of type TProperty, so
        /// each call in ConfigureConventions covers one structured type.
        /// </summary>
        private static void JsonColumn<TProperty>(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder.Properties<TProperty>().HaveConversion<JsonValueConverter<TProperty>>();
        }

        private class JsonValueConverter<TProperty> : ValueConverter<TProperty, string>
        {
            /// <summary>
            /// Writes the value with JsonConvert.SerializeObject and reads it back with
            /// DeserializeObject&lt;TProperty&gt;; for example, a List&lt;VideoInfo&gt; holding two
            /// items is stored as a JSON array of two objects in a text column.
            /// </summary>
            public JsonValueConverter()
                : base(value => JsonConvert.SerializeObject(value), json => JsonConvert.DeserializeObject<TProperty>(json))
            {
            }
        }

        public virtual DbSet<ProjectEntity> Project { get; set; }
        public virtual DbSet<CaptureConfigurationEntity> CaptureConfiguration { get; set; }
        public virtual DbSet<CaptureEntity> Capture { get; set; }
        /// <summary>
        /// Under EF's naming convention the table takes the DbSet property name, so SessionEntity
        /// rows go to the Segmenter table, the table that migration 7 alters.
        /// </summary>
        public virtual DbSet<SessionEntity> Segmenter { get; set; }
        public virtual DbSet<LabelEntity> Label { get; set; }
        public virtual DbSet<LabelValueEntity> LabelValue { get; set; }
        public virtual DbSet<CaptureLabelValueEntity> CaptureLabelValue { get; set; }
        public virtual DbSet<CaptureMetadataValueEntity> CaptureMetadataValue { get; set; }
        public virtual DbSet<KnowledgePackEntity> KnowledgePack { get; set; }
        public virtual DbSet<TransformEntity> Transform { get; set; }
    }
}
