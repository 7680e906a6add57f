/*
 * Maps one patch-note record from JSON, with each property bound to its snake_case key through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace MelleDor.Models
{
    public class PatchNote
    {
        [JsonProperty("topic_id")]
        public int TopicId { get; set; }

        [JsonProperty("topic_title")]
        public string TopicTitle { get; set; }

        [JsonProperty("post_text")]
        public string PostText { get; set; }

        [JsonProperty("topic_time")]
        public long TopicTime { get; set; }
    }
}
