using System.Collections.Generic;
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Models.ProjectExplorer;
using DataStudio.Models.Transform.CSharp;
using DataStudio.Models.Transform.Python;

namespace DataStudio.Models.Transform
{
    /// <summary>
    /// The built-in transforms offered by the transform picker and the one the user selected.
    /// </summary>
    public class TransformPluginModel : ObservableContent
    {
        private BuiltInTransformModel selectedBuiltInTransformModel;

        /// <summary>
        /// One row per built-in transform, the compiled ones and the embedded Python one.
        /// </summary>
        public List<BuiltInTransformModel> BuiltInTransforms { get; } = new List<BuiltInTransformModel>
        {
            new BuiltInTransformModel(new AbsoluteValue().TransformPlugin),
            new BuiltInTransformModel(new Sum().TransformPlugin),
            new BuiltInTransformModel(new LinearScaling().TransformPlugin),
            new BuiltInTransformModel(new NormalizeSignal().TransformPlugin),
            new BuiltInTransformModel(new MinMaxScaling().TransformPlugin),
            new BuiltInTransformModel(new NaturalLogarithm().TransformPlugin),
            new BuiltInTransformModel(new Magnitude().TransformPlugin),
            new BuiltInTransformModel(new FirstDerivative().TransformPlugin),
            new BuiltInTransformModel(new BaseLogarithm().TransformPlugin),
            new BuiltInTransformModel(new Autocorrelation().TransformPlugin),
            new BuiltInTransformModel(new SymmetricMovingAverage().TransformPlugin)
        };

        public BuiltInTransformModel SelectedBuiltInTransformModel
        {
            get => selectedBuiltInTransformModel;
            set
            {
                selectedBuiltInTransformModel = value;
                OnPropertyChanged(nameof(SelectedBuiltInTransformModel));
                OnPropertyChanged(nameof(SelectedBuiltInTransform));
            }
        }

        /// <summary>
        /// The transform of the selected row, or null when no row is selected.
        /// </summary>
        public TransformDto SelectedBuiltInTransform => SelectedBuiltInTransformModel?.Transform;
    }
}
