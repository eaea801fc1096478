using Newtonsoft.Json;

namespace TestPribeTec.JsonEntity {
    /// <summary>
    /// Entita pro prijmani dat ze serveru..
    /// </summary>
    public class JsonResponse {
        /// <summary>
        /// state - 1 == OK, 2 == error
        /// </summary>
        [JsonProperty("state")]
        public int State { get; set; }
        /// <summary>
        /// Link is a relative path that GetImageLink appends to the base URL of the ScreenshotUrl setting.
        /// </summary>
        [JsonProperty("link")]
        public string Link { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
