/*
 * Pairs a SortDescription with the Label that the sort applies to.
 */
using DataStudio.BusinessAccess;
using System.ComponentModel;

namespace DataStudio.Models.ProjectExplorer
{
    public class CustomSortDescription
    {
        public SortDescription SortDescription { get; set; }
        public Label Label { get; set; }
    }
}
