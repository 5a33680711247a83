/*
 * Describes one transform function: its names, type, source, module type, parameter definitions
 * and embedded resource, plus two display strings derived from ModuleType.
 */
using DataStudio.Common.Utilities;
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.DataAccess.DataTransferObjects.KnowledgePack;
using System;
using DataStudio.Support;

namespace DataStudio.DataAccess.DataTransferObjects
{
    public class TransformDto
    {
        public string Name { get; set; }
        public string FunctionName { get; set; }
        /// <summary>
        /// Nullable, so a transform may carry no function identifier.
        /// </summary>
        public Guid? FunctionUuid { get; set; } 
        public string Type { get; set; }
        public string Subtype { get; set; }
        public string Developer { get; set; }
        public TransformSource Source { get; set; }
        public ModuleType ModuleType { get; set; }
        public ParameterDefinitionsDto Parameters { get; set; }
        public EmbeddedResource Resource { get; set; }
        /// <summary>
        /// The text comes from TransformSupport.GetModuleTypeText, so the label for each module
        /// type is defined there, not here.
        /// </summary>
        public string SourceText
        {
            get
            {
                return TransformSupport.GetModuleTypeText(ModuleType);
            }
        }

        /// <summary>
        /// Only Python and CSharp modules get a tooltip; any other ModuleType value yields null.
        /// </summary>
        public string SourceToolTip
        {
            get
            {
                switch (ModuleType)
                {
                    case ModuleType.Python:
                        return "Requires Python to be installed on your computer. Python source code is available to change after importing to project. (Right + Click -> Open In Explorer)";
                    case ModuleType.CSharp:
                        return "DLL source code is read-only and cannot be changed";
                    default:
                        return null;
                }
            }
        }
    }
}
