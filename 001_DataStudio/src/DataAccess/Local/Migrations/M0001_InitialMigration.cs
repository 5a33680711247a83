/*
 * Creates the initial local database schema as migration version 1. Project is built with the
 * fluent table builder. The six other tables are created with raw SQL, each after the tables its
 * foreign keys reference. Every other table points to Project with cascade delete, so removing a
 * project removes its configurations, captures, segmenters, labels, label values (through their
 * labels) and all capture label and metadata rows. Names are unique per project rather than across
 * the table, except Project names, which are unique across the table. Rolling back is refused.
 */
using FluentMigrator;

namespace DataStudio.DataAccess.Local.Migrations
{
    [Migration(1)]
    public class M0001_InitialMigration : Migration
    {
        public override void Up()
        {
            // The project name is capped at 200 characters and must be unique; uuid is unique but
            // may be null.
            Create.Table("Project")
                    .WithColumn("id").AsInt32().Identity().PrimaryKey()
                    .WithColumn("uuid").AsGuid().Unique().Nullable()
                    .WithColumn("name").AsString(200).Unique()
                    .WithColumn("capture_sample_schema").AsString().Nullable()
                    .WithColumn("import_settings").AsString().Nullable()
                    .WithColumn("track_configuration").AsString().Nullable()
                    .WithColumn("paired_capture_metadata").AsString().Nullable()
                    .WithColumn("local_status").AsInt32().Nullable()
                    .WithColumn("created_at").AsDateTime().Nullable()
                    .WithColumn("last_modified").AsDateTime().Nullable();

            // Specify raw SQL for node auto increment, unless we transition to EFCore which supports multi platform auto increment
            string captureConfigurationSql = "CREATE TABLE \"CaptureConfiguration\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"name\" TEXT NOT NULL, \"configuration\" TEXT, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, CONSTRAINT \"FK_CaptureConfiguration_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, UNIQUE(name, project))";
            Execute.Sql(captureConfigurationSql);

            // Capture references a configuration optionally: deleting a CaptureConfiguration sets
            // capture_configuration to NULL and keeps the capture, while deleting its Project
            // removes it. The version column is required and has no default, so every insert must
            // supply it.
            string captureSql = "CREATE TABLE \"Capture\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"name\" TEXT NOT NULL, \"file_size\" INTEGER, \"number_samples\" INTEGER, \"calculated_sample_rate\" NUMERIC, \"set_sample_rate\" INTEGER, \"trim_sensor_start\" NUMERIC, \"trim_sensor_end\" NUMERIC, \"video_configurations\" TEXT, \"local_status\" INTEGER, \"version\" INTEGER NOT NULL, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, \"capture_configuration\" INTEGER, CONSTRAINT \"FK_Capture_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_Capture_capture_configuration_CaptureConfiguration_id\" FOREIGN KEY (\"capture_configuration\") REFERENCES \"CaptureConfiguration\" (\"id\") ON DELETE SET NULL, UNIQUE(name, project))";
            Execute.Sql(captureSql);

            // The parent column is a self-reference with cascade delete, so removing a segmenter
            // also removes every segmenter below it and the CaptureLabelValue rows pointing at
            // them.
            string segmenterSql = "CREATE TABLE \"Segmenter\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"server_id\" INTEGER, \"name\" TEXT NOT NULL, \"parameters\" TEXT, \"custom\" INTEGER NOT NULL, \"preprocess\" TEXT, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, \"parent\" INTEGER, CONSTRAINT \"FK_Segmenter_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_Segmenter_parent_Segmenter_id\" FOREIGN KEY (\"parent\") REFERENCES \"Segmenter\" (\"id\") ON DELETE CASCADE, UNIQUE(name, project))";
            Execute.Sql(segmenterSql);

            // A label is unique both by uuid and by name within a project; metadata and
            // is_dropdown are required integer columns.
            string labelSql = "CREATE TABLE \"Label\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"name\" TEXT NOT NULL, \"type\" TEXT NOT NULL, \"metadata\" INTEGER NOT NULL, \"is_dropdown\" INTEGER NOT NULL, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, CONSTRAINT \"FK_Label_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, UNIQUE(uuid, project), UNIQUE(name, project))";
            Execute.Sql(labelSql);

            // LabelValue has no project column; it belongs to a project only through its label,
            // and a value text may occur once per label.
            string labelValueSql = "CREATE TABLE \"LabelValue\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"value\" TEXT NOT NULL, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"label\" INTEGER NOT NULL, CONSTRAINT \"FK_LabelValue_label_Label_id\" FOREIGN KEY (\"label\") REFERENCES \"Label\" (\"id\") ON DELETE CASCADE, UNIQUE(value, label))";
            Execute.Sql(labelValueSql);

            // A capture label value marks a sample range from start to end with one label value
            // under one segmenter. The six-column unique constraint allows the same range twice
            // only when some column differs, for example the same capture, label, value and range
            // under a second segmenter.
            string captureLabelValueSql = "CREATE TABLE \"CaptureLabelValue\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"capture_sample_sequence_start\" INTEGER NOT NULL, \"capture_sample_sequence_end\" INTEGER NOT NULL, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, \"capture\" INTEGER NOT NULL, \"label\" INTEGER NOT NULL, \"label_value\" INTEGER NOT NULL, \"segmenter\" INTEGER NOT NULL, CONSTRAINT \"FK_CaptureLabelValue_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureLabelValue_capture_Capture_id\" FOREIGN KEY (\"capture\") REFERENCES \"Capture\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureLabelValue_label_Label_id\" FOREIGN KEY (\"label\") REFERENCES \"Label\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureLabelValue_label_value_LabelValue_id\" FOREIGN KEY (\"label_value\") REFERENCES \"LabelValue\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureLabelValue_segmenter_Segmenter_id\" FOREIGN KEY (\"segmenter\") REFERENCES \"Segmenter\" (\"id\") ON DELETE CASCADE, UNIQUE(capture, segmenter, label, label_value, capture_sample_sequence_start, capture_sample_sequence_end))";
            Execute.Sql(captureLabelValueSql);

            // Metadata values carry no sample range, so each capture can hold a given label and
            // label value only once.
            string captureMetadataValueSql = "CREATE TABLE \"CaptureMetadataValue\" (\"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, \"uuid\" UNIQUEIDENTIFIER, \"local_status\" INTEGER, \"created_at\" DATETIME, \"last_modified\" DATETIME, \"project\" INTEGER NOT NULL, \"capture\" INTEGER NOT NULL, \"label\" INTEGER NOT NULL, \"label_value\" INTEGER NOT NULL, CONSTRAINT \"FK_CaptureMetadataValue_project_Project_id\" FOREIGN KEY (\"project\") REFERENCES \"Project\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureMetadataValue_capture_Capture_id\" FOREIGN KEY (\"capture\") REFERENCES \"Capture\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureMetadataValue_label_Label_id\" FOREIGN KEY (\"label\") REFERENCES \"Label\" (\"id\") ON DELETE CASCADE, CONSTRAINT \"FK_CaptureMetadataValue_label_value_LabelValue_id\" FOREIGN KEY (\"label_value\") REFERENCES \"LabelValue\" (\"id\") ON DELETE CASCADE, UNIQUE(capture, label, label_value))";
            Execute.Sql(captureMetadataValueSql);
        }
        /// <summary>
        /// Down always throws NotSupportedException, so this version cannot be rolled back.
        /// </summary>
        public override void Down()
        {
            throw new System.NotSupportedException("Migrating down not supported");
        }
    }
}
