/*
 * Exception whose message names the path a Knowledge Pack failed to load from.
 */
using System;

namespace DataStudio.Common.Exceptions
{
    public class KnowledgePackNotLoadedException : Exception
    {
        public KnowledgePackNotLoadedException(string path) : base($"Knowledge Pack could not be loaded from '{path}'")
        {
        }
    }
}
