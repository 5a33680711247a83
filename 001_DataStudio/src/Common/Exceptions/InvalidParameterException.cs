/*
 * Exception for a transform parameter that could not be read from the parameters JSON file. The
 * two-argument constructor builds a message naming the parameter and transform and telling the
 * user how to edit it.
 */
using DataStudio.Properties;
using System;

namespace DataStudio.Common.Exceptions
{
    [Serializable]
    internal class InvalidParameterException : Exception
    {
        public InvalidParameterException(string parameterName, string functionName) : base(
            $"Parameter '{parameterName}' for transform '{functionName}' could not be loaded from {Resources.FileNameParametersJson} file\n\nRight + Click -> Edit Parameters on the transform to update parameter values.")
        {
        }

        public InvalidParameterException(string message) : base(message)
        {
        }
    }
}
