/*
 * Export format step: the constructor builds the export model objects from the given captures, and
 * Next checks the chosen format before the location window opens. Cancel closes the window, and
 * View Files opens the event log window.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Models.Export;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System.Collections.Generic;
using System.Windows;

namespace DataStudio.Views.Export
{
	using Capture = DataStudio.BusinessAccess.Capture;
	public partial class ExportFormatWindow : ChildWindowBase
	{
		public ExportFormatWindow(List<Capture> exportFileList)
		{
			this.InitializeComponent();

			Support.ExportSupport.InitializeModelObjects(exportFileList);
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ButtonViewFiles_Click(object sender, RoutedEventArgs e)
		{
			LogManager.Model.OpenEventLogWindow();
		}

		private async void ButtonNext_Click(object sender, RoutedEventArgs e)
		{
			if (Support.ExportSupport.ValidateFormat())
			{
				await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new ExportLocationWindow(), ChildWindowManager.OverlayFillBehavior.FullWindow);
				// This runs once the awaited location-window call returns. If ValidateFormat
				// fails, the window stays open.
				this.Close();
			}
		}
	}
}
