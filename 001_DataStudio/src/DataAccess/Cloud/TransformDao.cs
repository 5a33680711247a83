/*
 * Holds one transform as returned by the server's transform list, with lower-case property names
 * that match its JSON keys and input and output contracts made of typed, named parameters with
 * string values.
 */
using DataStudio.Common.Utilities;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud
{
    public class TransformDao : ObservableContent
    {
        public string name { get; set; }
        public string uuid { get; set; }
        /// <summary>
        /// ModelGeneratorSubStep checks parameter names against the names in this list.
        /// </summary>
        public List<ContractParameter> input_contract { get; set; }
        public List<ContractParameter> output_contract { get; set; }
        public string description { get; set; }
        public string type { get; set; }
        public string subtype { get; set; }

        public class ContractParameter
        {
            public string type { get; set; }
            public string name { get; set; }
            public string value { get; set; }
        }
    }
}
