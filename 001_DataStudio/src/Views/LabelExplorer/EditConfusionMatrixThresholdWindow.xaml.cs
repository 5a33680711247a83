/*
 * Edits the confusion matrix threshold held on the shared ConfusionMatrixSupport model,
 * remembering the value on open so Cancel can put it back. Done or Return validates the model and,
 * only when validation passes, starts the confusion matrix thread and closes.
 */
using DataStudio.Support;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.LabelExplorer
{
    public partial class EditConfusionMatrixThresholdWindow : DataStudio.Common.Utilities.ChildWindowBase
    {
        private int originalThreshold;

        public EditConfusionMatrixThresholdWindow()
        {
            // Captured before InitializeComponent, so it holds the threshold as it was before any
            // edit in this window.
            originalThreshold = ConfusionMatrixSupport.Model.Threshold;

            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            ConfusionMatrixSupport.Model.Threshold = originalThreshold;
            
            this.Close();
        }

        private void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            MakeUpdates();
            
        }

        private void ChildWindowBase_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    MakeUpdates();
                    break;
            }
        }

        private void MakeUpdates()
        {
            bool isFinished = ConfusionMatrixSupport.Model.RunValidationRules();
            // Failed validation returns without starting the thread and leaves the window open.
            if (!isFinished)
            {
                return;
            }
            
            ConfusionMatrixSupport.Model.StartConfusionMatrixThread();
            this.Close();
        }

    }
}
