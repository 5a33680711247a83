/*
 * Adds a nullable text column settings to the Project table as migration version 5, so existing
 * project rows start with NULL.
 */
using System;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(5)]
    public class M0005_AddColumn_Settings : Migration
    {
        public override void Up()
        {
            Alter.Table(@"Project")
                .AddColumn(@"settings")
                .AsString()
                .Nullable();
        }
        
        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to go below version 5 throws
            // here.
            throw new NotSupportedException(@"Migrating down not supported");
        }
    }
}
