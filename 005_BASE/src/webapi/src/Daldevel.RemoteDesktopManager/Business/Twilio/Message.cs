using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business.Twilio.Model
{
    /// <summary>A text message as the Twilio messaging service describes it once asked to send it.</summary>
    public class Message
    {
        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("error_code")]
        public int? ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("sid")]
        public string Sid { get; set; }

        /// <summary>queued, sending, sent, delivered, undelivered or failed.</summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonIgnore]
        public bool Failed => this.ErrorCode.HasValue || this.Status == "failed" || this.Status == "undelivered";
    }
}
