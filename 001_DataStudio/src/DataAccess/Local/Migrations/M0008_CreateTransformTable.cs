/*
 * Creates the Transform table as migration version 8. Each row gets an auto-numbered integer key
 * and must reference a Project row, and most of its descriptive columns are nullable.
 */
using System.Data;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(8)]
    public class M0008_CreateTransformTable : Migration
    {
        public override void Up()
        {
            Create.Table(@"Transform")
                .WithColumn(@"id")
                .AsInt32()
                .Identity()
                .PrimaryKey()
                .WithColumn(@"uuid")
                .AsGuid()
                .Unique()
                .Nullable()
                .WithColumn(@"active")
                .AsBoolean()
                .WithColumn(@"name")
                .AsString(40)
                .Unique()
                .WithColumn(@"function_name")
                .AsString(120)
                .Nullable()
                .WithColumn(@"function_uuid")
                .AsGuid()
                .Nullable()
                .WithColumn(@"type")
                .AsString(60)
                .Nullable()
                .WithColumn(@"subtype")
                .AsString(60)
                .Nullable()
                .WithColumn(@"description")
                .AsString(1000)
                .Nullable()
                .WithColumn(@"module_type")
                .AsInt32()
                .Nullable()
                .WithColumn(@"transform_source")
                .AsInt32()
                .Nullable()
                .WithColumn(@"created_at")
                .AsDateTime()
                .Nullable()
                .WithColumn(@"last_modified")
                .AsDateTime()
                .Nullable()
                .WithColumn(@"project")
                .AsInt32()
                .NotNullable()
                .ForeignKey(@"Project", @"id")
                .OnDelete(Rule.Cascade);
        }

        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to go below version 8 throws
            // here.
            throw new System.NotSupportedException(@"Migrating down not supported");
        }
    }
}
