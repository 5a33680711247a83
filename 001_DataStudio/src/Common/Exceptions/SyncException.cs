/*
 * Exception for a failed sync of a named object, optionally carrying the DataAccessResults of the
 * failing call for handlers to inspect.
 */
using DataStudio.DataAccess.Cloud;
using System;

namespace DataStudio.Common.Exceptions
{
    [Serializable]
    internal class SyncException : Exception
    {
        /// <summary>
        /// Null unless the two-argument constructor was used or a caller sets it.
        /// </summary>
        public DataAccessResults DataAccessResult { get; set; }

        public SyncException()
        {
        }

        public SyncException(string syncObjectName) : base(
            $"Could not sync {syncObjectName}")
        {
        }

        public SyncException(string syncObjectName, DataAccessResults dataAccessResult) : base(
            $"Could not sync {syncObjectName}")
        {
            this.DataAccessResult = dataAccessResult;
        }
    }
}
