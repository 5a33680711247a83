/*
 * Adds the is_locked flag to the Segmenter table, which holds SessionEntity rows, as migration
 * version 7.
 */
using System;
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(7)]
    public class M0007_Session_AddColumn_IsLocked : Migration
    {
        public override void Up()
        {
            Alter.Table(@"Segmenter")
                .AddColumn(@"is_locked")
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
        }

        public override void Down()
        {
            // Rolling back is not possible, and asking the runner to go below version 7 throws
            // here.
            throw new NotSupportedException(@"Migrating down not supported");
        }
    }
}
