using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using static DataStudio.Support.ProjectSelectSupport;

namespace DataStudio.Views.Project
{
	/// <summary>
	/// Interaction logic for SelectProjectFileWindow.xaml
	/// </summary>
	public partial class SelectProjectFileWindow : ChildWindowBase
	{
		/// <summary>
		/// The flag is kept on the shared model to choose between import and open when Done is
		/// clicked.
		/// </summary>
		public SelectProjectFileWindow(bool isImportProject)
		{
			Model.IsImportProject = isImportProject;

			InitializeComponent();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private async void ButtonDone_Click(object sender, RoutedEventArgs e)
		{
			// Check has selected a valid project
			if (Model.SelectedProjectSummary.IsFileError)
			{
				return;
			}

			if (Model.IsImportProject)
			{
				ProjectSummary projectSummary = Model.SelectedProjectSummary;

				// Check Segment Limit
				bool segmentLimitPassed = LabelExplorerSupport.CheckMaxProjectSegments(projectSummary.Segments);
				if (!segmentLimitPassed)
				{
					return;
				}

				ProjectImportSupport.Model.ProjectSummary = projectSummary;

				// This window stays open under the import window and closes only after that window
				// has closed.
				await MainWindowSupport.CurrentWindow.ShowChildWindowAsync(new ImportProjectWindow(projectSummary));
			}
			else
			{
				// Open Project
				var result = await OpenProjectFromFile();
				if (!result)
				{
					return;
				}
			}

			Close();
		}

		private async void ButtonOverflow_Click(object sender, RoutedEventArgs e)
		{
			await SelectFile();
		}

		// Used By The Select File Search
		private async Task SelectProject(string filePath)
		{
			// Clears the earlier choice first, so a failed check leaves nothing selected.
			Model.SelectedProjectSummary = null;

			string fileName = Path.GetFileName(filePath);
			string extension = Path.GetExtension(filePath);

			// Check if project extension is supported
			if (!extension.Equals(Properties.Resources.ExtensionProjectFile, StringComparison.OrdinalIgnoreCase) &&
				!extension.Equals(Properties.Resources.ExtensionProjectFileDeprecated, StringComparison.OrdinalIgnoreCase))
			{
				Model.TextError = "Project file '" + fileName + "' is invalid";
				return;
			}

			/** PASSED FILE CHECK **/

			// get project summary
			ProjectSummary projectSummary = GetProjectSummary(filePath);

			// Check Project File Errors
			// Check Project File Upgrade
			// Check Project File Uuid
			bool fileErrors = await CheckProjectFileErrors(projectSummary);
			// CheckProjectFileErrors returns true when the file passes; on false the selection
			// stays null.
			if (!fileErrors)
			{
				return;
			}

			Model.SelectedProjectSummary = projectSummary;
		}

		// Used By The Select File Search
		private async void ImagePanel_Drop(object sender, DragEventArgs e)
		{
			try
			{
				if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
				{
					string[] filePaths = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

					// Check if one file is being selected
					if (filePaths.Count() != 1)
					{
						Model.TextError = "Select one file";
						return;
					}

					string filePath = filePaths.First();
					string extension = Path.GetExtension(filePath);
					string selectedPath = "";
					// A path with no extension is taken to be a folder, and the project file is
					// searched for inside it.
					if (string.IsNullOrEmpty(extension))
					{
						string projectPath = GetProjectPath(filePath);
						if (projectPath == null)
						{
							Model.TextError = "Project file not found in directory";
							return;
						}
						selectedPath = projectPath;
					}
					else
					{
						selectedPath = filePath;
					}

					await SelectProject(selectedPath);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged here because an async void handler would otherwise let
				// them go unobserved.
				LogManager.ServerLog("ImagePanelDrop", ex);
			}
		}

		private async void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			await SelectFile();
		}

		// Used By The Select File Search
		private async Task SelectFile()
		{
			// Create Dialog Box To Get Filepath
			OpenFileDialog dialog = new OpenFileDialog
			{
				Multiselect = false,
				Filter = Properties.Resources.FilterProjectFile,
				DefaultExt = Properties.Resources.ExtensionProjectFile,
				Title = "Select a project file"
			};

			// Display OpenFileDialog by calling ShowDialog method assigning to variable
			bool? result = dialog.ShowDialog();

			// Get the selected file name and display in a TextBox.
			if (result == true)
			{
				await SelectProject(dialog.FileName);
			}
		}

		private void ChildWindowBase_Closing(object sender, CancelEventArgs e)
		{
			// Clears the shared selection so the next opening of this window starts with no
			// project picked.
			Model.SelectedProjectSummary = null;
		}
	}
}
