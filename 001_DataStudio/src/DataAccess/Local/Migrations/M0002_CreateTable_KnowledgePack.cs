/*
 * Adds the KnowledgePack table as migration version 2, which runs after version 1, the migration
 * that creates the Project table it references. Each row belongs to one project through a non-null
 * foreign key with cascade delete, so removing a project removes its knowledge packs. Every column
 * apart from id and project is nullable, and only uuid is unique. Names are capped at 40
 * characters and need not be unique.
 */
using FluentMigrator;
using System.Data;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(2)]
    public class M0002_CreateTable_KnowledgePack : Migration
    {
        public override void Up()
        {
            Create.Table("KnowledgePack")
                    .WithColumn("id").AsInt32().Identity().PrimaryKey()
                    .WithColumn("uuid").AsGuid().Unique().Nullable()
                    .WithColumn("name").AsString(40).Nullable()
                    .WithColumn("sandbox_uuid").AsGuid().Nullable()
                    .WithColumn("sandbox_name").AsString(200).Nullable()
                    .WithColumn("accuracy").AsDouble().Nullable()
                    .WithColumn("features_count").AsInt32().Nullable()
                    .WithColumn("classifier_name").AsString(1000).Nullable()
                    .WithColumn("model_size").AsInt32().Nullable()
                    .WithColumn("local_status").AsInt32().Nullable()
                    .WithColumn("created_at").AsDateTime().Nullable()
                    .WithColumn("last_modified").AsDateTime().Nullable()
                    .WithColumn("project").AsInt32().NotNullable()
                        .ForeignKey("Project", "id").OnDelete(Rule.Cascade);
        }

        /// <summary>
        /// Rollback is refused here, as in migration 1.
        /// </summary>
        public override void Down()
        {
            throw new System.NotSupportedException("Migrating down not supported");
        }
    }
}
