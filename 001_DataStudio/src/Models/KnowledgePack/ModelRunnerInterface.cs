using System.Collections.Generic;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;

namespace DataStudio.Models.KnowledgePack
{
    /// <summary>
    /// Runs one local model, whatever its module type (knowledge-pack DLL or Python).
    /// </summary>
    public interface ModelRunnerInterface
    {
        BusinessAccess.KnowledgePack KnowledgePack { get; set; }

        LocalModelDto LocalModelDto { get; set; }

        bool HasFeatureVectorApi { get; set; }

        bool HasTensorOutput { get; set; }

        /// <summary>
        /// False when the model cannot be run.
        /// </summary>
        bool Initialize();

        ParameterDefinitionsDto LoadParameters();

        /// <summary>
        /// Feeds one sample (one value per sensor column) to the model; returns its classification
        /// result.
        /// </summary>
        int RunDataInModel(IEnumerable<short> sample);

        /// <summary>
        /// Runs a whole capture through the model and returns the recognised segments.
        /// </summary>
        List<RecognizeSignalSegmentDao> RecognizeCapture<T>(string captureName, int segmentStartIndex, int classificationIndex,
            Dictionary<string, List<T>> dataDict, bool getClassProbability, bool getFeatureVector, bool flushBuffer) where T : struct;

        void Dispose();
    }
}
