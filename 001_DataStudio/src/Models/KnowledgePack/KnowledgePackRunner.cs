/*
 * Wraps a knowledge pack built as a native Windows library and runs sensor samples through it one
 * at a time. The constructor checks and parses model.json and loads the library. It then binds six
 * exported C functions as required: a missing one frees the library and throws. Two further pairs
 * are optional and switch on feature-vector and class-probability output only when both functions
 * of a pair are present. Callers construct the runner, call Initialize, call RecognizeCapture any
 * number of times, and finally call Dispose. Dispose flushes model buffer 0 before freeing the
 * library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DataStudio.BusinessAccess;
using DataStudio.Common.Exceptions;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using DataStudio.Support;
using Newtonsoft.Json;

namespace DataStudio.Models.KnowledgePack
{
    public class KnowledgePackRunner : ModelRunnerInterface
    {
        /// <summary>
        /// Set once by LoadLibrary in the constructor and released by UnloadKnowledgePackModel.
        /// Every bound delegate points into this library and is invalid after it is freed.
        /// </summary>
        private readonly IntPtr knowledgePackDllHandle;

        public KnowledgePackRunner(BusinessAccess.KnowledgePack knowledgePack)
        {
            var modelJsonPath = knowledgePack.ModelJsonPath;
            // Failures before LoadLibrary throw without loading anything, so there is nothing to
            // free on these paths.
            if (!File.Exists(modelJsonPath))
            {
                LogManager.ErrorDialog("Knowledge Pack", $@"File not found: {modelJsonPath}");
                throw new FileNotFoundException(modelJsonPath);
            }
            KnowledgePack = knowledgePack;
            LocalModelDto = KnowledgePackSupport.ParseModelJson(modelJsonPath);

            if (LocalModelDto == null)
            {
                throw new KnowledgePackNotLoadedException(modelJsonPath);
            }

            if (!File.Exists(knowledgePack.FilePath))
            {
                LogManager.ErrorDialog("Knowledge Pack", $@"File not found: {knowledgePack.FilePath}");
                throw new FileNotFoundException(knowledgePack.FilePath);
            }
            knowledgePackDllHandle = LoadLibrary(KnowledgePack.FilePath);
            // LoadLibrary returns zero on failure, for example when the file is not a loadable
            // library for this process.
            if (knowledgePackDllHandle == IntPtr.Zero)
            {
                throw new KnowledgePackNotLoadedException(KnowledgePack.FilePath);
            }
            var procAddressModelInit = GetProcAddress(knowledgePackDllHandle, "kb_model_init");
            if (procAddressModelInit == IntPtr.Zero)
            {
                // The library is freed before throwing because a failed constructor gives the
                // caller no object on which to call Dispose.
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("kb_model_init");
            }
            // The delegate type's Cdecl attribute tells the marshaller how to call the raw export.
            ModelInit = (KbModelInitDelegate)Marshal.GetDelegateForFunctionPointer(procAddressModelInit, typeof(KbModelInitDelegate));

            var procAddressRun = GetProcAddress(knowledgePackDllHandle, "sml_recognition_run");
            if (procAddressRun == IntPtr.Zero)
            {
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("sml_recognition_run");
            }
            RecognitionRun = (RecognitionRunDelegate)Marshal.GetDelegateForFunctionPointer(procAddressRun, typeof(RecognitionRunDelegate));

            var procAddressGetLastResultModel = GetProcAddress(knowledgePackDllHandle, "get_last_result_model");
            if (procAddressGetLastResultModel == IntPtr.Zero)
            {
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("get_last_result_model");
            }
            GetLastModelValue = (GetLastResultModelDelegate)Marshal.GetDelegateForFunctionPointer(procAddressGetLastResultModel, typeof(GetLastResultModelDelegate));

            var procAddressGetLastResultClass = GetProcAddress(knowledgePackDllHandle, "get_last_result_class");
            if (procAddressGetLastResultClass == IntPtr.Zero)
            {
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("get_last_result_class");
            }
            GetLastResultClass = (GetLastResultClassDelegate)Marshal.GetDelegateForFunctionPointer(procAddressGetLastResultClass, typeof(GetLastResultClassDelegate));

            var procAddressGetLastSegmentLength = GetProcAddress(knowledgePackDllHandle, "get_last_segment_length");
            if (procAddressGetLastSegmentLength == IntPtr.Zero)
            {
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("get_last_segment_length");
            }
            GetLastSegmentLength = (GetLastSegmentLengthDelegate)Marshal.GetDelegateForFunctionPointer(procAddressGetLastSegmentLength, typeof(GetLastSegmentLengthDelegate));

            var procAddressFlushModelBuffer = GetProcAddress(knowledgePackDllHandle, "kb_flush_model_buffer");
            if (procAddressFlushModelBuffer == IntPtr.Zero)
            {
                UnloadKnowledgePackModel();
                throw new KnowledgePackFunctionNotFoundException("kb_flush_model_buffer");
            }
            FlushModelBuffer = (FlushModelBufferDelegate)Marshal.GetDelegateForFunctionPointer(procAddressFlushModelBuffer, typeof(FlushModelBufferDelegate));

            // Collects missing optional exports. An absent export leaves its delegate null and its
            // capability flag false.
            var missingList = new List<string>();

            var procAddressGetFeatureVectorSize = GetProcAddress(knowledgePackDllHandle, "get_feature_vector_size");
            if (procAddressGetFeatureVectorSize == IntPtr.Zero)
            {
                missingList.Add("get_feature_vector_size");
            }
            else
            {
                GetFeatureVectorSize = (GetFeatureVectorSizeDelegate)Marshal.GetDelegateForFunctionPointer(procAddressGetFeatureVectorSize, typeof(GetFeatureVectorSizeDelegate));
            }

            var procAddressCopyFeatureVector = GetProcAddress(knowledgePackDllHandle, "copy_feature_vector_float");
            if (procAddressCopyFeatureVector == IntPtr.Zero)
            {
                missingList.Add("copy_feature_vector_float");
            }
            else
            {
                CopyFeatureVector = (CopyFeatureVectorDelegate)Marshal.GetDelegateForFunctionPointer(procAddressCopyFeatureVector, typeof(CopyFeatureVectorDelegate));
            }

            // Both functions of the pair are needed because the size call is used to allocate the
            // buffer the copy call fills. The error is only logged when the user has asked to
            // print feature vectors.
            if (missingList.Count == 0)
            {
                HasFeatureVectorApi = true;
            }
            else if (ProjectExplorerSupport.Model.IsPrintFeatureVectorEnabled)
            {
                LogManager.Error($"Knowledge Pack is missing required function(s) to print feature vectors: {string.Join(", ", missingList)}");
            }

            // Cleared so the same list can collect the tensor-output pair.
            missingList.Clear();

            var procAddressGetOutputTensorSize = GetProcAddress(knowledgePackDllHandle, "get_output_tensor_size");
            if (procAddressGetOutputTensorSize == IntPtr.Zero)
            {
                missingList.Add("get_output_tensor_size");
            }
            else
            {
                GetOutputTensorSize = (GetOutputTensorSizeDelegate)Marshal.GetDelegateForFunctionPointer(procAddressGetOutputTensorSize, typeof(GetOutputTensorSizeDelegate));
            }

            var procAddressCopyOutputTensor = GetProcAddress(knowledgePackDllHandle, "copy_output_tensor");
            if (procAddressCopyOutputTensor == IntPtr.Zero)
            {
                missingList.Add("copy_output_tensor");
            }
            else
            {
                CopyOutputTensorArray = (CopyOutputTensorArrayDelegate)Marshal.GetDelegateForFunctionPointer(procAddressCopyOutputTensor, typeof(CopyOutputTensorArrayDelegate));
            }

            if (missingList.Count == 0)
            {
                HasTensorOutput = true;
            }
            else if (ProjectExplorerSupport.Model.IsPrintClassProbabilityEnabled)
            {
                LogManager.Error($"Knowledge Pack is missing required function(s) to print class probabilities: {string.Join(", ", missingList)}");
            }
        }

        /// <summary>
        /// Returns an empty definitions object and does not read anything from the library.
        /// </summary>
        public ParameterDefinitionsDto LoadParameters()
        {

            return new ParameterDefinitionsDto();
        }

        public BusinessAccess.KnowledgePack KnowledgePack { get; set; }

        public LocalModelDto LocalModelDto { get; set; }

        public RecognitionRunDelegate RecognitionRun { get; private set; }

        public KbModelInitDelegate ModelInit { get; private set; }

        public GetLastResultModelDelegate GetLastModelValue { get; private set; }

        public GetLastResultClassDelegate GetLastResultClass { get; private set; }

        public GetLastSegmentLengthDelegate GetLastSegmentLength { get; private set; }

        public FlushModelBufferDelegate FlushModelBuffer { get; private set; }

        public GetFeatureVectorSizeDelegate GetFeatureVectorSize { get; private set; }

        public CopyFeatureVectorDelegate CopyFeatureVector { get; private set; }

        public GetOutputTensorSizeDelegate GetOutputTensorSize { get; private set; }

        public CopyOutputTensorArrayDelegate CopyOutputTensorArray { get; private set; }

        /// <summary>
        /// Copies the channels into an array and pins its first element with fixed, so the garbage
        /// collector cannot move the buffer during the native call. An empty sample throws
        /// IndexOutOfRangeException at &amp;sampleArray[0].
        /// </summary>
        public unsafe int RunDataInModel(IEnumerable<short> sample)
        {
            short[] sampleArray = sample.ToArray();
            fixed (short* data = &sampleArray[0])
            {
                // The sample length is passed as the channel count. RecognizeCapture treats a
                // negative return as no classification for this sample.
                return RecognitionRun(data, sampleArray.Length);
            }
        }

        public void UnloadKnowledgePackModel()
        {
            FreeLibrary(knowledgePackDllHandle);
        }

        public void Dispose()
        {
            // Flushes model 0 before freeing the library, because FlushModelBuffer points into the
            // library and could not be called after FreeLibrary.
            FlushModelBuffer(0);
            UnloadKnowledgePackModel();
        }

        public bool HasFeatureVectorApi { get; set; }

        public bool HasTensorOutput { get; set; }

        /// <summary>
        /// These kernel32 imports tie this runner to Windows.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string name);

        /// <summary>
        /// Ansi marshalling is used because GetProcAddress takes export names as single-byte
        /// strings.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern void FreeLibrary(IntPtr module);

        /// <summary>
        /// Each delegate is Cdecl to match the exported C functions. data points to one short per
        /// channel, and numSensors gives how many there are.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public unsafe delegate int RecognitionRunDelegate(short* data, int numSensors);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void KbModelInitDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int GetLastResultModelDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int GetLastResultClassDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int GetLastSegmentLengthDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void FlushModelBufferDelegate(int modelIndex);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int GetFeatureVectorSizeDelegate(int modelIndex);

        /// <summary>
        /// The float array is passed as a pointer to a caller-allocated buffer. RecognizeCapture
        /// sizes it from GetFeatureVectorSize first.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int CopyFeatureVectorDelegate(int modelIndex, float[] array);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int GetOutputTensorSizeDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int CopyOutputTensorArrayDelegate(float[] array);

        /// <summary>
        /// Calls kb_model_init and always returns true. An exception from the native call
        /// propagates to the caller instead.
        /// </summary>
        public bool Initialize()
        {
            ModelInit();
            return true;
        }

        /// <summary>
        /// Channel order follows the first model description's SensorsColumns, and the sample count
        /// comes from the first dictionary entry. Reported segment positions are offset by
        /// segmentStartIndex. classificationIndex is a by-value counter that numbers log entries,
        /// and its increments are not seen by the caller.
        /// </summary>
        public List<RecognizeSignalSegmentDao> RecognizeCapture<T>(string captureName, int segmentStartIndex, int classificationIndex,
            Dictionary<string, List<T>> dataDict, bool getClassProbability, bool getFeatureVector, bool flushBuffer) where T : struct
        {
            var signalEventList = new List<RecognizeSignalSegmentDao>();
            var resultLog = new List<Dictionary<string, object>>();
            var sensorNames = LocalModelDto.ModelDescriptions.First().SensorsColumns;

            var isResultLogEnabled = ProjectExplorerSupport.Model.IsPrintClassificationResultEnabled;
            var numSamples = dataDict.First().Value.Count;
            for (var sampleIndex = 0; sampleIndex < numSamples; sampleIndex++)
            {
                // Get the sample for each sensor channel
                var sample = new short[sensorNames.Count];
                // Each value goes through Convert.ToInt16, so values must fit in a short.
                var i = 0;
                try
                {
                    foreach (var sensorName in sensorNames)
                    {
                        sample[i] = Convert.ToInt16(dataDict[sensorName][sampleIndex]);
                        i++;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Ignore errors of missing data; Data may be corrupted or empty
                    continue;
                }

                // Run the sample through the model
                var result = RunDataInModel(sample);

                // Check if the model gave a result for the sample
                if (result >= 0)
                {
                    // A segment ends at the current sample and reaches back length minus one
                    // samples. For example, sampleIndex 99 with length 50 gives start 50 and end
                    // 99, and segmentStartIndex 1000 turns that into 1050 to 1099.
                    var resultLength = GetLastSegmentLength();
                    var resultStart = sampleIndex - (resultLength - 1);
                    var resultEnd = sampleIndex;

                    // The model index picks both the model name and the class map, so results from
                    // any model in a hierarchical pack resolve correctly.
                    var resultModelIndex = GetLastModelValue();
                    var resultClassIndex = GetLastResultClass();

                    // Log each model result
                    var modelName = LocalModelDto.ModelIndexes[resultModelIndex];
                    var classMap = LocalModelDto.ModelDescriptions[resultModelIndex].ClassMap;
                    var classificationName = "";
                    // An index missing from the class map is reported as "Class N". For example,
                    // index 4 becomes "Class 4".
                    var foundClass = classMap.TryGetValue(resultClassIndex, out classificationName);
                    if (!foundClass)
                    {
                        classificationName = $"Class {resultClassIndex}";
                    }
                    var signalEvent = new RecognizeSignalSegmentDao
                    {
                        Capture = captureName,
                        SegmentStart = resultStart + segmentStartIndex,
                        SegmentEnd = resultEnd + segmentStartIndex,
                        ClassificationName = classificationName
                    };
                    // if the index of the signal event is negitive, there will be an index out of bounds exception when the data is loaded in for viewing
                    if (signalEvent.SegmentStart >= 0)
                    {
                        signalEventList.Add(signalEvent);
                        var resultLogDict = new Dictionary<string, object>
                        {
                            { "index", classificationIndex },
                            { "result", classificationName },
                            { "start", signalEvent.SegmentStart },
                            { "length", resultLength },
                        };
                        classificationIndex++;
                        // Optionally provide class probabilities
                        if (getClassProbability && HasTensorOutput)
                        {
                            // Read immediately after the run that produced this result, so the
                            // probabilities belong to this classification.
                            var tensorSize = GetOutputTensorSize();
                            var tensorOutputArray = new float[tensorSize];
                            CopyOutputTensorArray(tensorOutputArray);
                            resultLogDict.Add("class_probabilities", "[" + string.Join(", ", tensorOutputArray) + "]");
                        }
                        // Optionally provide feature vector data from the model
                        if (getFeatureVector && HasFeatureVectorApi)
                        {
                            // Requested for the model that produced this result rather than always
                            // model 0.
                            var size = GetFeatureVectorSize(resultModelIndex);
                            var array = new float[size];
                            CopyFeatureVector(resultModelIndex, array);
                            resultLogDict.Add("feature_vector", "[" + string.Join(", ", array) + "]");
                        }
                        resultLog.Add(resultLogDict);
                    }
                }
            }

            // Only log the results if any logging is enabled
            if (isResultLogEnabled || getFeatureVector || getClassProbability)
            {
                foreach (var dictionary in resultLog)
                {
                    LogManager.Info(JsonConvert.SerializeObject(dictionary));
                }
            }

            if (flushBuffer)
            {
                // Only model index 0 is flushed, the same index Dispose uses. Without flushBuffer,
                // the native buffer is left as the last sample left it.
                FlushModelBuffer(0);
            }

            return signalEventList;
        }
    }
}
