/*
 * Plain data models that Newtonsoft.Json fills from JSON: each property is bound to its lowercase
 * or snake_case key by JsonProperty, and the models nest, so a mod holds its file, and that file
 * holds its hash and download address.
 */
using Newtonsoft.Json;

namespace GameLauncher.Services.Mods
{
    public class ModioGame
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [JsonProperty("status")]
        public int Status { get; set; }
    }

    public class ModioMod
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [JsonProperty("name_id")]
        public string NameId { get; set; } = "";

        /// <summary>
        /// This stays null when the JSON has no modfile key or sets it to null, so callers must
        /// check it before reading the version, hash or download.
        /// </summary>
        [JsonProperty("modfile")]
        public ModioModfile? Modfile { get; set; }
    }

    public class ModioModfile
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; } = "";

        [JsonProperty("filesize")]
        public long Filesize { get; set; }

        [JsonProperty("filehash")]
        public ModioFilehash? Filehash { get; set; }

        [JsonProperty("download")]
        public ModioDownload? Download { get; set; }
    }

    public class ModioFilehash
    {
        [JsonProperty("md5")]
        public string Md5 { get; set; } = "";
    }

    public class ModioDownload
    {
        [JsonProperty("binary_url")]
        public string BinaryUrl { get; set; } = "";
    }
}
