/*
 * Holds a project's label, capture and model settings as one JSON object. The constructor runs the
 * three reset methods, so every new object starts from defaults, and so does every object
 * Newtonsoft.Json deserializes; matching JSON keys then overwrite those defaults.
 * InitializeCaptureSettings sets a separator and default text and then restores the capture
 * defaults. No reset touches the last-used values, the template items, the column headers or the
 * model-create prompt flag. They start at their type defaults: null lists and objects, 0 ids and
 * null nullable ids.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Capture;
using Newtonsoft.Json;
using SciChart.Data.Model;
using System.Collections.Generic;

namespace DataStudio.DataAccess.DataTransferObjects.Project
{
    public class SettingsDto
    {
        public SettingsDto()
        {
            // The three resets write separate groups of properties, so the order in which they run
            // does not change the result.
            ResetLabelSettings();
            ResetCaptureSettings();
            ResetModelSettings();
        }

        #region Label Settings
        /// <summary>
        /// No reset creates this list, so it stays null until it is assigned or read from JSON.
        /// </summary>
        [JsonProperty(PropertyName = "file_template_items")]
        public List<FileTemplateItemDto> FileTemplateItems { get; set; }

        /// <summary>
        /// Only InitializeCaptureSettings assigns a separator. A newly built object holds the
        /// enum's default member.
        /// </summary>
        [JsonProperty(PropertyName = "file_template_separator")]
        public FileTemplateSeparator FileTemplateSeparator { get; set; }

        [JsonProperty(PropertyName = "last_used_labels")]
        public List<int> LastUsedLabels { get; set; }

        [JsonProperty(PropertyName = "last_used_metadata")]
        public List<int> LastUsedMetadata { get; set; }

        [JsonProperty(PropertyName = "last_text_value")]
        public string LastTextValue { get; set; }

        [JsonProperty(PropertyName = "last_capture_configuration_id")]
        public int LastCaptureConfigurationId { get; set; }

        [JsonProperty(PropertyName = "last_knowledge_pack_id")]
        public int LastKnowledgePackId { get; set; }

        [JsonProperty(PropertyName = "last_used_device")]
        public LastUsedDevice LastUsedDevice { get; set; }

        [JsonProperty(PropertyName = "project_explorer_column_headers")]
        public List<ColumnHeaderDto> ProjectExplorerColumnHeaders { get; set; }

        /// <summary>
        /// Nullable, so a new object starts with no session id instead of 0, and JSON null reads
        /// back as no id.
        /// </summary>
        [JsonProperty(PropertyName = "last_label_mode_session_id")]
        public int? LastLabelModeSessionId { get; set; }

        [JsonProperty(PropertyName = "last_secondary_session_id")]
        public int? LastSecondarySessionId { get; set; }

        /// <summary>
        /// Sets the separator and placeholder text and then restores the capture defaults. Label
        /// and model settings and all last-used values stay as they are.
        /// </summary>
        public void InitializeCaptureSettings()
        {
            FileTemplateSeparator = FileTemplateSeparator.Underscore;
            LastTextValue = "Untitled";
            ResetCaptureSettings();
        }

        [JsonProperty(PropertyName = "window_size")]
        public int WindowSize { get; set; }

        /// <summary>
        /// The reset stores a DoubleRange from -32768 to 32768 here.
        /// </summary>
        [JsonProperty(PropertyName = "y_axis_range")]
        public Range<double> YAxisRange { get; set; }

        [JsonProperty(PropertyName = "live_label_transparency")]
        public int LiveLabelTransparency { get; set; }

        [JsonProperty(PropertyName = "is_max_record_time_enabled")]
        public bool IsMaxRecordTimeEnabled { get; set; }

        [JsonProperty(PropertyName = "max_record_time")]
        public int MaxRecordTime { get; set; }

        [JsonProperty(PropertyName = "is_max_live_label_length_enabled")]
        public bool IsMaxLiveLabelLengthEnabled { get; set; }

        [JsonProperty(PropertyName = "max_live_label_length")]
        public int MaxLiveLabelLength { get; set; }

        [JsonProperty(PropertyName = "is_countdown_timer_enabled")]
        public bool IsCountdownTimerEnabled { get; set; }

        [JsonProperty(PropertyName = "countdown_timer_length")]
        public int CountdownTimerLength { get; set; }

        [JsonProperty(PropertyName = "is_serial_logging_enabled")]
        public bool IsSerialLoggingEnabled { get; set; }

        [JsonProperty(PropertyName = "is_serial_utf_encoding_enabled")]
        public bool IsSerialUtfEncodingEnabled { get; set; }

        [JsonProperty(PropertyName = "is_mqtt_sn_settings_enabled")]
        public bool IsMqttSnSettingsEnabled { get; set; }

        [JsonProperty(PropertyName = "log_mqtt_sn_broker_debug_output")]
        public bool LogMqttSnBrokerDebugOutput { get; set; }

        [JsonProperty(PropertyName = "import_mqtt_sn_sd_files")]
        public bool ImportMqttSnSdFiles { get; set; }

        /// <summary>
        /// Called from the constructor and from InitializeCaptureSettings. It restores every
        /// capture property, and each call creates a new DoubleRange, so any earlier reference to
        /// the old range keeps its values.
        /// </summary>
        public void ResetCaptureSettings()
        {
            WindowSize = 10;
            LiveLabelTransparency = 50;
            YAxisRange = new DoubleRange(-32768, 32768);
            IsMaxRecordTimeEnabled = false;
            MaxRecordTime = 30;
            IsMaxLiveLabelLengthEnabled = false;
            MaxLiveLabelLength = 100;
            IsCountdownTimerEnabled = false;
            CountdownTimerLength = 5;
            IsMqttSnSettingsEnabled = false;
            LogMqttSnBrokerDebugOutput = false;
            // The only capture flag that defaults to true. Every other enable flag in this reset
            // starts false.
            ImportMqttSnSdFiles = true;
            IsSerialLoggingEnabled = false;
            IsSerialUtfEncodingEnabled = false;
        }
        #endregion

        #region Model Settings
        [JsonProperty(PropertyName = "is_print_class_probability_enabled")]
        public bool IsPrintClassProbabilityEnabled { get; set; }

        [JsonProperty(PropertyName = "is_print_feature_vector_enabled")]
        public bool IsPrintFeatureVectorEnabled { get; set; }

        [JsonProperty(PropertyName = "is_print_classification_result_enabled")]
        public bool IsPrintClassificationResultEnabled { get; set; }

        [JsonProperty(PropertyName = "show_packet_loss")]
        public bool ShowPacketLoss { get; set; }

        [JsonProperty(PropertyName = "segment_label_transparency")]
        public int SegmentLabelTransparency { get; set; }

        [JsonProperty(PropertyName = "default_segment_length")]
        public int DefaultSegmentLength { get; set; } // This is in milliseconds

        [JsonProperty(PropertyName = "segment_move_increment")] 
        public int SegmentMoveIncrement { get; set; } // This is in count of data points

        [JsonProperty(PropertyName = "step_forward_length_audio")]
        public int StepForwardLengthAudio { get; set; } // This is in milliseconds

        [JsonProperty(PropertyName = "step_forward_length_video")]
        public int StepForwardLengthVideo { get; set; } // This is in frames

        [JsonProperty(PropertyName = "step_forward_length_trim")]
        public int StepForwardLengthTrim { get; set; } // This is in milliseconds

        /// <summary>
        /// No reset sets this, so it is false on a new object unless JSON supplies true.
        /// </summary>
        [JsonProperty(PropertyName = "has_model_create_prompt")]
        public bool HasModelCreatePrompt { get; set; }

        /// <summary>
        /// Turns off all three print options. ShowPacketLoss, though it sits with the model
        /// settings, is restored by ResetLabelSettings.
        /// </summary>
        public void ResetModelSettings()
        {
            IsPrintClassificationResultEnabled = false;
            IsPrintClassProbabilityEnabled = false;
            IsPrintFeatureVectorEnabled = false;
        }

        /// <summary>
        /// Fills the segment and step defaults in their units: an 80 ms default segment, a move of
        /// 1 data point, a 1000 ms audio step, 30 video frames, a 100 ms trim step, 25 segment
        /// transparency, and packet loss shown.
        /// </summary>
        public void ResetLabelSettings()
        {
            SegmentLabelTransparency = 25;
            DefaultSegmentLength = 80;
            SegmentMoveIncrement = 1;
            ShowPacketLoss = true;
            StepForwardLengthAudio = 1000;
            StepForwardLengthVideo = 30;
            StepForwardLengthTrim = 100;
        }
        #endregion

        /// <summary>
        /// Carries the settings kept in the deprecated CaptureSettings column over to Settings.
        /// Both hold this type, and fields the old JSON lacked already have their defaults.
        /// </summary>
        public SettingsDto UpgradeCaptureSettings()
        {
            // The result is this same instance, and no field changes.
            return this;
        }
    }
}
