/*
 * Exception whose message names a function that a Knowledge Pack does not contain.
 */
using System;

namespace DataStudio.Common.Exceptions
{
    public class KnowledgePackFunctionNotFoundException : Exception
    {
        public KnowledgePackFunctionNotFoundException(string functionName) : base(
            $"Function '{functionName}' not found in Knowledge Pack")
        {
        }
    }
}
