// Callers write Enumerations.X from any namespace.
global using Enumerations = DataStudio.Common.Utilities.Enumerations;
