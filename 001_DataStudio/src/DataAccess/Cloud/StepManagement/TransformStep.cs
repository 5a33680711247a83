/*
 * Describes one transform step, with JSON names given by the attributes. Name, outputs and inputs
 * are settable, while type is fixed to transform and feature_table to null. Having no setter,
 * those two are written by Newtonsoft but left unchanged when reading.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud.StepManagement
{
    public class TransformStep
    {
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "outputs")]
        public List<string> Outputs
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "inputs")]
        public Inputs Inputs
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get { return "transform"; }
        }

        [JsonProperty(PropertyName = "feature_table")]
        public string FeatureTable
        {
            get { return null; }
        }
    }
}
