// Stand-in for the ZYAdAggregate ad-aggregation SDK: the ad zone config the game's ad event handlers read.
namespace ZYAdAggregate
{
    public enum ZYAGAdZoneType
    {
        Interstitial, Video
    }

    public class ZYAGAdPlatformConfig
    {
        public ZYAGAdZoneType zoneType;
    }
}
