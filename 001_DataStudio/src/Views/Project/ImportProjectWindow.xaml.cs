/*
 * Imports a project under a chosen name and directory, keeping its state on the shared
 * ProjectImportSupport.Model. The constructor initializes that support with the project before the
 * controls are created. OK runs the validation rules and, if they pass, awaits
 * ProjectImportSupport.ImportProject with the model's summary and name, then closes. Closing
 * resets the model's error text and edit mode, so the next opening starts clean.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DataStudio.Views.Project
{
	/// <summary>
	/// Interaction logic for ImportProjectWindow.xaml
	/// </summary>
	public partial class ImportProjectWindow : ChildWindowBase
	{
		public ImportProjectWindow(ProjectSummary projectSummary)
		{
			ProjectImportSupport.Initialize(projectSummary);

			InitializeComponent();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		public async Task ImportProject()
		{
			// Validation Rules
			bool validationResult = ProjectImportSupport.RunValidationRules();
			// Failing validation returns without closing, so the user can correct the input.
			if (!validationResult)
			{
				return;
			}

			// Load Local Project
			// Map To Cloud Project
			// Upload Project
			ProjectSummary projectSummary = ProjectImportSupport.Model.ProjectSummary;
			string projectName = ProjectImportSupport.Model.ProjectName;

			await ProjectImportSupport.ImportProject(projectSummary, projectName);

			Close();
		}

		private async void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// The button stays disabled while the import runs so it cannot be started twice, and
			// finally re-enables it even if ImportProject throws.
			ButtonOk.IsEnabled = false;

			try
			{
				await ImportProject();
			}
			finally
			{
				ButtonOk.IsEnabled = true;
			}
		}

		private void ProjectNameBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// SelectAll of Text Box does not work. To make it work update the Source on TextChanged event
			ProjectNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
		}

		private void ButtonOverflow_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			using (CommonOpenFileDialog dialog = new CommonOpenFileDialog
			{
				IsFolderPicker = true,
				InitialDirectory = ProjectImportSupport.Model.Directory
			})
			{
				CommonFileDialogResult result = dialog.ShowDialog();
				if (result == CommonFileDialogResult.Ok)
				{
					// The directory changes only when a folder is picked; cancelling the dialog
					// leaves it as it was.
					ProjectImportSupport.Model.Directory = dialog.FileName;
				}
			}
		}

		private void ButtonEditProjectName_Click(object sender, RoutedEventArgs e)
		{
			ProjectImportSupport.Model.TextError = null;
			// Each click flips the name between edit and view mode and clears any earlier error
			// text.
			ProjectImportSupport.Model.IsEditName = !ProjectImportSupport.Model.IsEditName;
		}

		private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
		{
			ProjectImportSupport.Model.TextError = null;
			ProjectImportSupport.Model.IsEditName = false;
		}
	}
}
