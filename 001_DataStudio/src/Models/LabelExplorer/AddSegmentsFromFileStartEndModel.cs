/*
 * Checks the start and end offsets used to cut one segment from each capture in Captures before
 * any segment is made. The four offset and toggle setters clear ErrorText, so an old message
 * disappears as soon as the user edits a value. RunValidationRules is the only place that sets
 * ErrorText and IsErrorFiles. It returns false on the first negative offset, or after checking
 * every capture when any capture would get an empty or reversed segment.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using System.Collections.Generic;

namespace DataStudio.Models.LabelExplorer
{
	using Capture = DataStudio.BusinessAccess.Capture;
	using Session = DataStudio.BusinessAccess.Session;
	public class AddSegmentsFromFileStartEndModel : ObservableContent
	{
		private string errorText;
		private bool isErrorFiles;
		public Session Session { get; set; }

		private bool isStartEnabled;
		private int startOffset;

		private bool isEndEnabled;
		private int endOffset;

		public List<Capture> Captures { get; set; }
		public LabelValue LabelValue { get; set; }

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
		/// <summary>
		/// Derived from ErrorText with no field of its own, so the ErrorText setter raises this
		/// change too.
		/// </summary>
		public bool IsError
		{
			get
			{
				return !string.IsNullOrEmpty(ErrorText);
			}
		}

		public bool IsErrorFiles
		{
			get { return isErrorFiles; }
			set
			{
				isErrorFiles = value;
				OnPropertyChanged(nameof(IsErrorFiles));
			}
		}

		public bool IsStartEnabled
		{
			get { return isStartEnabled; }
			set
			{
				isStartEnabled = value;
				// Any edit clears the current message so the user can try again, and IsError turns
				// false through the ErrorText setter.
				ErrorText = null;
				OnPropertyChanged(nameof(IsStartEnabled));
			}
		}
		public int StartOffset
		{
			get { return startOffset; }
			set
			{
				startOffset = value;
				ErrorText = null;
				OnPropertyChanged(nameof(StartOffset));
			}
		}
		public bool IsEndEnabled
		{
			get { return isEndEnabled; }
			set
			{
				isEndEnabled = value;
				ErrorText = null;
				OnPropertyChanged(nameof(IsEndEnabled));
			}
		}
		public int EndOffset
		{
			get { return endOffset; }
			set
			{
				endOffset = value;
				ErrorText = null;
				OnPropertyChanged(nameof(EndOffset));
			}
		}

		public bool RunValidationRules()
		{
			if (IsStartEnabled && StartOffset < 0)
			{
				ErrorText = "Start offset must be greater than 0";
				return false;
			}

			if (IsEndEnabled && EndOffset < 0)
			{
				ErrorText = "End offset must be greater than 0";
				return false;
			}

			// Reset before the loop so a failure from an earlier run does not carry over.
			IsErrorFiles = false;

			int startIndex = IsStartEnabled ? StartOffset : 0;
			foreach (Capture c in Captures)
			{
				// A missing sample count counts as 0. Once the offsets have passed the checks
				// above, such a capture always fails.
				var end = c.NumberSamples ?? 0;
				var endIndex = IsEndEnabled ? end - EndOffset : end;
				var segmentLength = endIndex - startIndex;
				// Example: with 1000 samples, a start of 200 and an end offset of 300, endIndex is
				// 700 and the length is 500, which passes. A start of 800 gives -100, which fails.
				// A length of exactly 0 also fails.
				if (segmentLength <= 0)
				{
					LogManager.Error($"'{c.NameWithExtension}' length is {c.NumberSamples?.ToString("N0")}. Segment cannot be created at (Start: {startIndex.ToString("N0")}, End: {endIndex.ToString("N0")})");
					// The loop does not stop here, so every bad capture is logged before the
					// single error message is set.
					IsErrorFiles = true;
				}
			}

			if (IsErrorFiles)
			{
				ErrorText = "The selected offset values would cause one or more files to have segments with an end index that is less than the start index";
				return false;
			}

			return true;
		}
	}
}
