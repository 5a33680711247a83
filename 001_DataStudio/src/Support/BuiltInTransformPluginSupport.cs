/*
 * Maps a transform identifier to a new instance of the matching compiled transform by comparing it
 * with each transform type's static UUID in turn, and returns null when none of them matches.
 */
using DataStudio.Models.Transform.CSharp;
using System;

namespace DataStudio.Support
{
    /// <summary>
    /// Support for builtin compiled plugin
    /// </summary>
    public static class BuiltInTransformPluginSupport
    {
        /// <summary>
        /// The checks run in order, so the first equal UUID wins. Each call builds a new object, so
        /// separate calls never share one transform instance.
        /// </summary>
        public static CSharpTransformInterface GetTransform(Guid? uuid)
        {
            if (AbsoluteValue.UUID == uuid)
            {
                return new AbsoluteValue();
            }
            else if (Sum.UUID == uuid)
            {
                return new Sum();
            }
            else if (LinearScaling.UUID == uuid)
            {
                return new LinearScaling();
            }
            else if (NormalizeSignal.UUID == uuid)
            {
                return new NormalizeSignal();
            }
            else if (MinMaxScaling.UUID == uuid)
            {
                return new MinMaxScaling();
            }
            else if (NaturalLogarithm.UUID == uuid)
            {
                return new NaturalLogarithm();
            }
            else if (Magnitude.UUID == uuid)
            {
                return new Magnitude();
            }
            else if (FirstDerivative.UUID == uuid)
            {
                return new FirstDerivative();
            }
            else if (BaseLogarithm.UUID == uuid)
            {
                return new BaseLogarithm();
            }
            else if (Autocorrelation.UUID == uuid)
            {
                return new Autocorrelation();
            }

            // Null means the identifier matches none of the transforms listed here, so callers
            // must check the result before using it.
            return null;
        }
    }
}
