/*
 * Backs a session picker shared by several features, where WindowOrigin chooses both the prompt
 * text and what MakeUpdates does with the chosen session. The session list and the loading flag
 * come from SessionSupport.Model, which this model cannot watch. Callers therefore refresh the
 * bindings through SessionListChanged and CheckIsLoadingSessionDetails. MakeUpdates reads the
 * choice from SessionSelectSupport.Model, updates the primary session for some origins, and then
 * runs the action for that origin. ShowTotalSegments and ShowFileSegments are two views of one
 * flag.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Support;
using MahApps.Metro.SimpleChildWindow;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DataStudio.Common.Utilities.Enumerations;

namespace DataStudio.Models.LabelExplorer
{
	using Session = DataStudio.BusinessAccess.Session;
	public class SessionSelectModel : ObservableContent
	{
		Session selectedSession;
		/// <summary>
		/// Public field behind WindowOrigin. Assigning it directly skips the property notifications
		/// raised by the setter.
		/// </summary>
		public WindowOrigin windowOrigin;
		public ChildWindowBase Window { get; set; }

		bool showTotalSegments;

		public void CheckIsLoadingSessionDetails()
		{
			OnPropertyChanged(nameof(IsLoadingSessionDetails));
		}

		/// <summary>
		/// Read from the shared session model and never raised by itself.
		/// CheckIsLoadingSessionDetails exists to push its change to bindings.
		/// </summary>
		public bool IsLoadingSessionDetails
		{
			get
			{
				return SessionSupport.Model.IsLoadingSessionDetails;
			}
		}

		public Session SelectedSession
		{
			get { return selectedSession; }
			set
			{
				selectedSession = value;
				OnPropertyChanged(nameof(SelectedSession));
			}
		}
		public WindowOrigin WindowOrigin
		{
			get
			{
				return windowOrigin;
			}
			set
			{
				// The session list, the prompt text and its visibility all depend on the origin,
				// so they are re-raised along with it.
				windowOrigin = value;
				OnPropertyChanged(nameof(WindowOrigin));
				OnPropertyChanged(nameof(SessionList));
				OnPropertyChanged(nameof(HasSessions));
				OnPropertyChanged(nameof(TextDescription));
				OnPropertyChanged(nameof(ShowTextDescription));
			}
		}
		public ObservableCollection<Session> SessionList
		{
			get
			{
				return SessionSupport.Model.ProjectSessions;
			}
		}
		public string TextDescription
		{
			get
			{
				switch (WindowOrigin)
				{
					case WindowOrigin.LabelModeSegmenterAlgorithm:
						return "Select a session";
					case WindowOrigin.ProjectExplorer:
						return "Select a session to use as your primary session";
					case WindowOrigin.Graph:
						return "Select a session to use as your primary session";
					case WindowOrigin.CaptureModeKnowledgePack:
						return "Select a session to save your model results";
					case WindowOrigin.ProjectExplorerKnowledgePack:
						return "Select a session to save your model results";
					case WindowOrigin.CopySegments:
						// If DisabledSession is null, the name between the quotes is empty.
						return "Copy segments from '" + DisabledSession?.Name + "' into another session";
					case WindowOrigin.ApplyLabelsFromSession:
						return "Select a session to use as the ground truth session";
					case WindowOrigin.SecondarySession:
						return "Select a session to use as your secondary session";
					default:
						return null;
				}
			}
		}
		public bool ShowTextDescription
		{
			get
			{
				// The prompt is hidden while details load or when there is nothing to pick. It is
				// also hidden for origins that have no text.
				return HasSessions && !IsLoadingSessionDetails && !string.IsNullOrEmpty(TextDescription);
			}
		}
		public bool HasSessions
		{
			get
			{
				return SessionList.Count > 0;
			}
		}

		public void SessionListChanged()
		{
			OnPropertyChanged(nameof(SessionList));
			OnPropertyChanged(nameof(HasSessions));
		}

		public async Task<bool> MakeUpdates()
		{
			// This local hides the field, so the choice comes from the shared select model rather
			// than from this instance's SelectedSession.
			var selectedSession = SessionSelectSupport.Model.SelectedSession;

			if (selectedSession == null)
			{
				LogManager.ErrorToast("Select a session");
				return false;
			}

			var isPrimarySessionSelectionChanged = false;
			// These three origins treat the choice as the primary session before their own action
			// below runs.
			if (WindowOrigin == WindowOrigin.ProjectExplorer || WindowOrigin == WindowOrigin.Graph || WindowOrigin == WindowOrigin.LabelModeSegmenterAlgorithm)
			{
				isPrimarySessionSelectionChanged = true;
			}

			if (isPrimarySessionSelectionChanged)
			{
				// Setting and focusing happen only when the LocalId differs. With no primary
				// session, the left side is null, so the choice is always applied.
				if (LabelExplorerSupport.Model.SelectedPrimarySession?.LocalId != selectedSession.LocalId)
				{
					LabelExplorerSupport.Model.SelectedPrimarySession = selectedSession;
					LabelExplorerSupport.Model.FocusSessionModel(LabelExplorerSupport.ModelPrimarySession);
				}
			}

			// Only the segmenter case below uses these.
			var captures = ProjectExplorerSupport.Model.SelectedCaptureFiles;

			switch (WindowOrigin)
			{
				case WindowOrigin.RunModelWindow:
					ProjectExplorerSupport.Model.LastRunModelModel.SelectedSession = selectedSession;
					break;
				case WindowOrigin.ProjectExplorerKnowledgePack:
					ProjectExplorerSupport.Model.LastRunModelModel.SelectedSession = selectedSession;
					// Awaited, so MakeUpdates completes only after the knowledge pack window
					// finishes.
					await ChildWindowManager.ShowChildWindowAsync(MainWindowSupport.CurrentWindow, new Views.LabelExplorer.SelectKnowledgePackWindow(null, WindowOrigin.ProjectExplorerKnowledgePack, null), ChildWindowManager.OverlayFillBehavior.FullWindow);
					break;
				case WindowOrigin.LabelModeSegmenterAlgorithm:
					await SessionSupport.RunSegmenterAlgorithm(selectedSession, captures, true);
					break;
				case WindowOrigin.CaptureModeKnowledgePack:
					KnowledgePackSupport.SetKnowledgePackSettings(CaptureDataSupport.Model.SelectedKnowledgePack);
					CaptureDataSupport.ConnectToKnowledgePack();
					break;
				case WindowOrigin.CopySegments:
					// Only auto sessions go through the lock check. A refusal returns false before
					// any segments are copied.
					if (selectedSession.IsAuto)
					{
						var canEdit = SessionSupport.CheckSessionLocked(selectedSession, SessionLockType.CopySegments, null);
						if (!canEdit)
						{
							return false;
						}
					}
					await CopySegmentsSupport.CopySegments(selectedSession);
					break;
				case WindowOrigin.SaveCaptureResults:
					CaptureSaveLiveEventsSupport.Model.ChangeSession = selectedSession;
					break;
				case WindowOrigin.SecondarySession:
					LabelExplorerSupport.Model.SelectedSecondarySession = selectedSession;
					LabelExplorerSupport.Model.FocusSessionModel(LabelExplorerSupport.ModelSecondarySession);
					break;
				case WindowOrigin.ApplyLabelsFromSession:
					ApplyLabelsFromSessionSupport.MakeUpdates(selectedSession);
					break;
				default:
					break;
			}
			// Also true for origins with no action of their own, such as ProjectExplorer and
			// Graph.
			return true;
		}

		public bool ShowTotalSegments
		{
			get
			{
				return showTotalSegments;
			}
			set
			{
				showTotalSegments = value;
				OnPropertyChanged(nameof(ShowTotalSegments));
				OnPropertyChanged(nameof(ShowFileSegments));
			}
		}

		/// <summary>
		/// Inverse of ShowTotalSegments. The setter goes through ShowTotalSegments, which already
		/// raises both names.
		/// </summary>
		public bool ShowFileSegments
		{
			get
			{
				return !showTotalSegments;
			}
			set
			{
				ShowTotalSegments = !value;
				OnPropertyChanged(nameof(ShowFileSegments));
			}
		}

		/// <summary>
		/// Shown in the copy prompt. It raises no notification, so the prompt only picks up a new
		/// value when TextDescription is next raised, for example by setting WindowOrigin.
		/// </summary>
		public Session DisabledSession { get; set; }
	}
}
