/*
 * Read-only window that loads label distribution data for captures across a primary and a
 * secondary session into LabelDistributionSupport, then closes on Done.
 */
using System.Collections.Generic;
using System.Windows;
using DataStudio.BusinessAccess;

namespace DataStudio.Views.ProjectExplorer
{
  using Capture = DataStudio.BusinessAccess.Capture;
  using Session = DataStudio.BusinessAccess.Session;
  /// <summary>
  /// Interaction logic for LabelDistributionWindow.xaml
  /// </summary>
  public partial class LabelDistributionWindow : DataStudio.Common.Utilities.ChildWindowBase
  {
    public LabelDistributionWindow(List<Capture> captures, Session primarySession, Session secondarySession)
    {
      // Sets the shared support state before InitializeComponent so the XAML loads with it.
      Support.LabelDistributionSupport.Initialize(captures, primarySession, secondarySession);
      InitializeComponent();
    }

    private void ButtonDone_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
