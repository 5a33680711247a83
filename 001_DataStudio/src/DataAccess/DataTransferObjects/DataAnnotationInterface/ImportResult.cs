using DataStudio.BusinessAccess;

namespace DataStudio.DataAccess.DataTransferObjects.DataAnnotationInterface;

/// <summary>
/// This object is so that we can check for errors
/// When we import data from the data annotation tool
/// </summary>
public class ImportResult
{
    /// <summary>
    /// Signals whether the import from the annotation tool reported errors.
    /// </summary>
    public bool IsErrors { get; set; }

    public Capture Capture { get; set; }
}
