using System;
using System.Collections.Generic;
using DataStudio.DataAccess.Cloud.StepManagement;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud
{
    /// <summary>
    /// A temporary sandbox (pipeline) on the cloud used to run segmenters. Property names are lower
    /// case so they match the server's JSON keys with no attributes.
    /// </summary>
    public class SandboxDao
    {
        [JsonIgnore]
        private ConnectionDao _connection;
        [JsonIgnore]
        private ProjectDao _project;

        public string uuid { get; set; }
        public string name { get; set; }
        public List<object> pipeline { get; set; } = new List<object>();

        public void Initialize(ConnectionDao connection, ProjectDao project)
        {
            _connection = connection;
            _project = project;
        }

        /// <summary>
        /// Orders the steps as the server runs them: capture files, transforms, then the segmenter.
        /// </summary>
        public void SetupSandbox(CaptureFileStep captureFileStep, SegmenterStep segmenterStep, List<TransformStep> transforms)
        {
            name = $"DataStudio_AutoGen_Sandbox_{Guid.NewGuid()}";
            pipeline.Clear();
            pipeline.Add(captureFileStep);
            pipeline.AddRange(transforms);
            pipeline.Add(segmenterStep);
        }

        /// <summary>
        /// On success takes the server's uuid; it stays null on failure.
        /// </summary>
        public DataAccessResults Add()
        {
            var response = _connection.Post($"project/{_project.Uuid}/sandbox/", this);
            if (response.Success)
            {
                uuid = JsonConvert.DeserializeObject<SandboxDao>(response.ResponseContent).uuid;
            }
            return response;
        }

        public DataAccessResults Remove()
        {
            return _connection.Delete($"project/{_project.Uuid}/sandbox/{uuid}/", this);
        }

        /// <summary>
        /// Queues the whole pipeline; results are read with GetSegmenterPipelineResult.
        /// </summary>
        public DataAccessResults PostSegmenterPipeline()
        {
            return _connection.Post($"project/{_project.Uuid}/sandbox/{uuid}/pipeline/", null);
        }

        /// <summary>
        /// Queues a search for the segmenter parameters that best find the given segments.
        /// </summary>
        public DataAccessResults PostOptimizeSegmenterPipeline(Dictionary<string, object> inputParameters)
        {
            return _connection.Post($"project/{_project.Uuid}/sandbox/{uuid}/pipeline/optimize/", inputParameters);
        }

        /// <summary>
        /// Status of the queued run with one page of its results, read as SegmenterPipelineStep.
        /// </summary>
        public DataAccessResults GetSegmenterPipelineResult(int pageIndex = 0)
        {
            return _connection.Get($"project/{_project.Uuid}/sandbox/{uuid}/pipeline/?page_index={pageIndex}");
        }
    }
}
