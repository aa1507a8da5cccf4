using System.IO;
using Newtonsoft.Json;

namespace BrilaLix.Common
{
    /// <summary>
    /// The promotion settings the cloud leaves in promotions.json of the cloud folder; without the
    /// file, the defaults.
    /// </summary>
    public class PromotionObject
    {
        private static PromotionObject sInstance;

        public static PromotionObject Instance
        {
            get
            {
                if (sInstance == null)
                {
                    string path = Path.Combine(Strings.CloudDirectory, "promotions.json");
                    sInstance = File.Exists(path) ? JsonConvert.DeserializeObject<PromotionObject>(File.ReadAllText(path)) : new PromotionObject();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Seconds an ad is shown before it can be closed.
        /// </summary>
        [JsonProperty("threshold_ad_timer")]
        public int ThresholdAdTimer { get; set; }
    }
}
