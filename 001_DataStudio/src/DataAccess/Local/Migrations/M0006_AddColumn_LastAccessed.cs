/*
 * Adds a nullable date-time column last_accessed to the Project table as migration version 6, so
 * existing projects start with no value.
 */
using System;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(6)]
    public class M0006_AddColumn_LastAccessed : Migration
    {
        public override void Up()
        {
            Alter.Table(@"Project")
                .AddColumn(@"last_accessed")
                .AsDateTime()
                .Nullable();
        }
        
        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to go below version 6 throws
            // here.
            throw new NotSupportedException(@"Migrating down not supported");
        }
    }
}
