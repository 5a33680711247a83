/*
 * Builds the JSON body for a library build request. Every member except KnowledgePackDescription
 * is read-only with a fixed value, so each request carries the same target platform, processor,
 * compiler and build options; only the description varies.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DataStudio.DataAccess.Cloud;

public class KnowledgePackLibraryDao
{
    [JsonProperty(PropertyName = "target_platform")]
    public Guid TargetPlatform => new("865e322e-a180-48e3-b8be-8844d08821d8");

    [JsonProperty(PropertyName = "target_processor")]
    public Guid TargetProcessor => new("822581d2-8845-4692-bcac-4446d341d4a0");

    [JsonProperty(PropertyName = "target_compiler")]
    public Guid TargetCompiler => new("24308768-a59d-468b-b65f-cde6071ae2b2");

    [JsonProperty(PropertyName = "float_options")]
    public string FloatOptions => "";

    [JsonProperty(PropertyName = "application")]
    public string Application => "AI Model Runner";

    /// <summary>
    /// Each read returns a new single-element list, so adding to it changes nothing that is stored.
    /// </summary>
    [JsonProperty(PropertyName = "output_options")]
    public List<string> OutputOptions => new() { "Serial" };

    [JsonProperty(PropertyName = "testData")]
    public string TestData => "None";

    [JsonProperty(PropertyName = "debug")]
    public bool Debug => false;

    [JsonProperty(PropertyName = "debug_level")]
    public int DebugLevel => 1;

    [JsonProperty(PropertyName = "profile")]
    public bool Profile => false;

    [JsonProperty(PropertyName = "profile_iterations")]
    public int ProfileIterations => 0;

    [JsonProperty(PropertyName = "extra_build_flags")]
    public string ExtraBuildFlags => "";

    /// <summary>
    /// Left out of the JSON when it is null.
    /// </summary>
    [JsonProperty(PropertyName = "kb_description", NullValueHandling = NullValueHandling.Ignore)]
    public string KnowledgePackDescription { get; set; }
}
