using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
	/// <summary>
	/// Validates the start and end sample index of the segment added to every selected capture.
	/// </summary>
	public class AddSegmentsFromIndexModel : ObservableContent
	{
		private string errorText;
		private int startIndex;
		private int endIndex;

		public List<BusinessAccess.Capture> Captures { get; set; }
		public BusinessAccess.Session Session { get; set; }
		public BusinessAccess.LabelValue LabelValue { get; set; }

		public string ErrorText
		{
			get { return errorText; }
			set
			{
				errorText = value;
				OnPropertyChanged(nameof(ErrorText));
				OnPropertyChanged(nameof(IsError));
			}
		}

		public bool IsError => !string.IsNullOrEmpty(ErrorText);

		/// <summary>
		/// Editing an index clears the previous error.
		/// </summary>
		public int StartIndex
		{
			get { return startIndex; }
			set
			{
				startIndex = value;
				ErrorText = null;
				OnPropertyChanged(nameof(StartIndex));
			}
		}

		public int EndIndex
		{
			get { return endIndex; }
			set
			{
				endIndex = value;
				ErrorText = null;
				OnPropertyChanged(nameof(EndIndex));
			}
		}

		/// <summary>
		/// The end index is the last sample of the segment, so it must lie inside every capture.
		/// Every capture is checked, so all bad files are logged before failing.
		/// </summary>
		public bool RunValidationRules()
		{
			if (StartIndex < 0)
			{
				ErrorText = "Start index cannot be less than 0";
				return false;
			}

			if (EndIndex <= StartIndex)
			{
				ErrorText = "End index must be greater than the start index";
				return false;
			}

			var isErrorFiles = false;
			foreach (BusinessAccess.Capture c in Captures)
			{
				// A capture with no sample count is treated as length 0 and therefore always
				// fails.
				if (EndIndex >= (c.NumberSamples ?? 0))
				{
					LogManager.Error($"'{c.NameWithExtension}' length is {c.NumberSamples?.ToString("N0")}. Segment cannot be created at (Start: {StartIndex.ToString("N0")}, End: {EndIndex.ToString("N0")})");
					isErrorFiles = true;
				}
			}

			if (isErrorFiles)
			{
				ErrorText = "The end index is past the end of one or more files. See event log for details";
				return false;
			}

			return true;
		}
	}
}
