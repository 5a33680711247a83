/*
 * Exposes one static, shared ProjectNameSyncModel instance and nothing else.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Project;

namespace DataStudio.Support
{
    public static class ProjectNameSyncSupport
    {
        public static ProjectNameSyncModel Model = new ProjectNameSyncModel();
    }
}
