/*
 * Adds a nullable text column color to the LabelValue table as migration version 4, so each
 * existing label value starts with NULL.
 */
using System;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(4)]
    public class M0004_AddColumn_LabelValue_Color : Migration
    {
        public override void Up()
        {
            Alter.Table(@"LabelValue")
                .AddColumn(@"color")
                .AsString()
                .Nullable();
        }
        
        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to go below version 4 throws
            // here.
            throw new NotSupportedException(@"Migrating down not supported");
        }
    }
}
