using System;
using System.IO;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Models.Transform;
using DataStudio.Models.Transform.CSharp;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataStudio.Tests
{
    public class TransformTests
    {
        /// <summary>
        /// The runner finds the built-in transform by its function id and hands it the parameters
        /// saved for the project transform, the contract defaults filling what was not saved.
        /// (Running it on sensors needs Sensor, whose colour is a WPF type.)
        /// </summary>
        [Fact]
        public void BuiltInTransformGetsItsSavedParameters()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "timp-" + Guid.NewGuid())).FullName;
            File.WriteAllText(Path.Combine(folder, DataStudio.Properties.Resources.FileNameParametersJson), @"{ ""input_contract"": { ""columns"": [ ""AccX"", ""AccY"" ], ""scale_factor"": 3.5 } }");
            var transform = new DataStudio.BusinessAccess.Transform { Name = "Scale", ModuleType = ModuleType.CSharp, FunctionUuid = LinearScaling.UUID, LocalDirectoryPath = folder };
            var runner = new TransformCSharpRunner(transform);

            Assert.True(runner.Initialize());
            var parameters = InputContractHelper.ConvertToDictionary(runner.LoadParameters());
            runner.Dispose();
            Directory.Delete(folder, true);

            Assert.Equal(new[] { "AccX", "AccY" }, ((JArray)parameters["columns"]).ToObject<string[]>());
            Assert.Equal((3.5, 0), (Convert.ToDouble(parameters["scale_factor"]), Convert.ToInt32(parameters["zero_point"])));
        }

        [Fact]
        public void ConstantSignalNormalizesToZero()
        {
            Assert.Equal(new[] { 0d, 0d, double.NaN }, TransformHelper.NormalizeSignal(new[] { 4d, 4d, double.NaN }));
        }
    }
}
