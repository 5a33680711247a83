/*
 * Prepares and checks the column choices for one graph track, using the single static Model that a
 * column picker binds to. LoadAvailableColumns lists every sensor of the remote device as a
 * SensorColumn. It ticks the sensors the track already shows and carries over their line style and
 * thickness. RunValidationRules then judges the user's ticks in that same Model before they are
 * used, and each new load replaces the list left by an earlier track.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Graphing;
using DataStudio.Models.LabelExplorer;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DataStudio.Support
{
	public static class ColumnSelectSupport
	{
		public static readonly ColumnSelectModel Model = new ColumnSelectModel();
		public static void LoadAvailableColumns(GraphTrackModel graphTrackModel)
		{
			List<SensorColumn> sensorColumns = new List<SensorColumn>();

			// For a spectrogram track the only selected name is its FFT sensor; otherwise it is
			// the name of each series already drawn on the track.
			List<string> selectedColumnNames = new List<string>();
			if (graphTrackModel.IsSpectrogramTrack)
			{
				selectedColumnNames.Add(graphTrackModel.SpectrogramSensor?.SensorName);
				Model.TextSelectColumns = "Select a column to be used in the FFT transform";
			}
			else
			{
				selectedColumnNames.AddRange(graphTrackModel.RenderableSeriesCollection.Select(c => c.DataSeries.SeriesName).ToList());
				Model.TextSelectColumns = "Select your sensor columns";
			}

			Common.Utilities.Enumerations.TrackType trackType = graphTrackModel.TrackType;
			foreach (Sensor column in GraphSupport.Model.RemoteDeviceSensors)
			{
				// These are the defaults for unticked sensors; a ticked sensor takes the style and
				// thickness of its existing series instead.
				Common.Utilities.Enumerations.LineGraphStyle lineStyle = Common.Utilities.Enumerations.LineGraphStyle.Line;
				int strokeThickness = 1;
				if (selectedColumnNames.Contains(column.SensorName))
				{
					var existingSelectedColumn = graphTrackModel.RenderableSeriesCollection.FirstOrDefault(c => c.DataSeries.SeriesName == column.SensorName);
					lineStyle = GraphSupport.GetLineGraphStyle(existingSelectedColumn);
					strokeThickness = existingSelectedColumn.StrokeThickness;
				}
				SensorColumn sensorColumn = new SensorColumn
				{
					Text = column.SensorName,
					IsSelected = selectedColumnNames.Contains(column.SensorName),
					SensorColor = Common.Utilities.SolidColorBrushHelper.Load(column.SensorColor),
					LineGraphStyle = lineStyle,
					StrokeThickness = strokeThickness,
					TrackType = trackType
				};
				sensorColumns.Add(sensorColumn);
			}
			ColumnSelectSupport.Model.AvailableColumns = sensorColumns;
		}

		public static bool RunValidationRules(GraphTrackModel graphTrackModel)
		{
			// Checks run in order and stop at the first failure: nothing ticked, then more than
			// one tick on a spectrogram track, then thickness.
			var columns = ColumnSelectSupport.Model.AvailableColumns.Where(c => c.IsSelected);
			if (columns.Count() == 0)
			{
				LogManager.InfoToast("Must select at least one column");
				return false;
			}
			else if (graphTrackModel.IsSpectrogramTrack && columns.Count() > 1)
			{
				LogManager.InfoToast("Only one column can be selected for each spectrogram track");
				return false;
			}
			else
			{
				foreach (SensorColumn column in Model.AvailableColumns)
				{
					if (column.IsSelected)
					{
						// The allowed range is 1 to 50 inclusive, so 0 or 51 fails, and only the
						// first bad column raises the dialog.
						if (column.StrokeThickness < 1 || column.StrokeThickness > 50)
						{
							LogManager.InfoDialog("Validation", "Stroke thickness must be between 1 and 50");
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
