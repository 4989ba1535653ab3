// Stand-in for the plugin SDK's ad and product kinds (AdType, Aps.AdsManager.AdType, SkuType).
public enum AdType { AdTypeInterstitialAds, AdTypeRewardedAds, AdTypeCrossPromoAds, AdTypeRandomAds }

public enum SkuType { Managed }

namespace Aps
{
    public partial class AdsManager
    {
        public enum AdType { AdTypeCrossPromoAds = 2, AdTypeRandomAds }
    }
}
