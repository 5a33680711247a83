/*
 * Adds a nullable text column capture_settings to the Project table, so existing projects start
 * with NULL; migration version 3 sets where FluentMigrator runs it in the sequence.
 */
using System;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(3)]
    public class M0003_AddColumn_Project_CaptureSettings : Migration
    {
        public override void Up()
        {
            Alter.Table(@"Project")
                .AddColumn(@"capture_settings")
                .AsString()
                .Nullable();
        }
        
        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to step below version 3 ends
            // with this exception.
            throw new NotSupportedException(@"Migrating down not supported");
        }
    }
}
