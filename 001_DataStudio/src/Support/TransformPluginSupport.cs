/*
 * Holds one shared TransformPluginModel instance in a static read-only field, created when the
 * class is first used and reachable from anywhere in the application.
 */
using Python.Runtime;
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Models.Transform;
using Newtonsoft.Json;

namespace DataStudio.Support
{
    public static class TransformPluginSupport
    {
        public static readonly TransformPluginModel Model = new TransformPluginModel();

    }
}
