namespace DataStudio.Models.ProjectProperties
{
    /// <summary>
    /// Names the tabs of the project properties window, by the index that
    /// ProjectPropertiesModel.OpenProjectPropertiesWindow opens it on.
    /// </summary>
    public static class ProjectPropertiesViewModel
    {
        public static class Tab
        {
            public const int SegmentLabels = 0;
            public const int Metadata = 1;
        }
    }
}
