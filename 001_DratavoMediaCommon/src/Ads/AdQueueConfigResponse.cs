/*
 * Holds per-vendor, per-slot queue priorities read from the cached ad queue config.
 * GetAdQueuePriority maps a Vendor and a slot tag to the matching property. A pair with no
 * property, such as Ymo on INT or Apl on ATF, returns int.MaxValue, which would sort last under
 * AdQueue's ascending Priority order.
 */
using Newtonsoft.Json;

namespace Dratavo.Media.Common.Ads
{
    public class AdQueueConfigResponse
    {
        #region Variables
        public enum Vendor
        {
            Dfp, // Google DoubleClick
            Ymo, // Yieldmo
            Fbk, // Facebook
            Rfm, // Rubicon Project
            Apl  // AppLovin
        };
        #endregion

        #region Properties and Fields
        /// <summary>
        /// Properties missing from the JSON deserialize to 0, which ranks ahead of any positive
        /// priority.
        /// </summary>
        [JsonProperty("DfpAtfAdQueuePriority")]
        public int DfpAtfAdQueuePriority { get; set; }
        [JsonProperty("DfpBtfAdQueuePriority")]
        public int DfpBtfAdQueuePriority { get; set; }
        [JsonProperty("DfpIntAdQueuePriority")]
        public int DfpIntAdQueuePriority { get; set; }

        [JsonProperty("YmoAtfAdQueuePriority")]
        public int YmoAtfAdQueuePriority { get; set; }
        [JsonProperty("YmoBtfAdQueuePriority")]
        public int YmoBtfAdQueuePriority { get; set; }

        [JsonProperty("FbkAtfAdQueuePriority")]
        public int FbkAtfAdQueuePriority { get; set; }
        [JsonProperty("FbkBtfAdQueuePriority")]
        public int FbkBtfAdQueuePriority { get; set; }
        [JsonProperty("FbkIntAdQueuePriority")]
        public int FbkIntAdQueuePriority { get; set; }

        [JsonProperty("RfmAtfAdQueuePriority")]
        public int RfmAtfAdQueuePriority { get; set; }
        [JsonProperty("RfmBtfAdQueuePriority")]
        public int RfmBtfAdQueuePriority { get; set; }

        [JsonProperty("AplIntAdQueuePriority")]
        public int AplIntAdQueuePriority { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The slot is matched case-sensitively against the same tags as AdQueue's constants. A
        /// null slot throws for any of the five vendors, because Equals is called on it.
        /// </summary>
        public int GetAdQueuePriority(Vendor vendor, string slot)
        {
            switch (vendor)
            {
                case Vendor.Dfp:
                    if (slot.Equals("ATF")) {
                        return DfpAtfAdQueuePriority;
                    } else if (slot.Equals("BTF")) {
                        return DfpBtfAdQueuePriority;
                    } else if (slot.Equals("INT")) {
                        return DfpIntAdQueuePriority;
                    }
                    break;
                case Vendor.Ymo:
                    if (slot.Equals("ATF")) {
                        return YmoAtfAdQueuePriority;
                    } else if (slot.Equals("BTF")) {
                        return YmoBtfAdQueuePriority;
                    }
                    break;
                case Vendor.Fbk:
                    if (slot.Equals("ATF")) {
                        return FbkAtfAdQueuePriority;
                    } else if (slot.Equals("BTF")) {
                        return FbkBtfAdQueuePriority;
                    } else if (slot.Equals("INT")) {
                        return FbkIntAdQueuePriority;
                    }
                    break;
                case Vendor.Rfm:
                    if (slot.Equals("ATF")) {
                        return RfmAtfAdQueuePriority;
                    } else if (slot.Equals("BTF")) {
                        return RfmBtfAdQueuePriority;
                    }
                    break;
                case Vendor.Apl:
                    if (slot.Equals("INT")) {
                        return AplIntAdQueuePriority;
                    }
                    break;
                // Reached only for an integer cast to Vendor that matches none of the five
                // members.
                default:
                    return int.MaxValue;
            }
            // Reached when the vendor is known but the slot matches none of its tags.
            return int.MaxValue;
        }
        #endregion
    }
}
