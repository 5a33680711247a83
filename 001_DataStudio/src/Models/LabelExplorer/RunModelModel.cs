using DataStudio.Common.Utilities;

namespace DataStudio.Models.LabelExplorer
{
	/// <summary>
	/// The session and model last chosen for running a model over captures; kept between runs
	/// so the run window opens with them.
	/// </summary>
	public class RunModelModel : ObservableContent
	{
		private BusinessAccess.Session selectedSession;
		private BusinessAccess.KnowledgePack selectedKnowledgePack;

		public BusinessAccess.Session SelectedSession
		{
			get { return selectedSession; }
			set
			{
				selectedSession = value;
				OnPropertyChanged(nameof(SelectedSession));
			}
		}

		public BusinessAccess.KnowledgePack SelectedKnowledgePack
		{
			get { return selectedKnowledgePack; }
			set
			{
				selectedKnowledgePack = value;
				OnPropertyChanged(nameof(SelectedKnowledgePack));
			}
		}
	}
}
