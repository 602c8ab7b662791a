// Stand-in for the Google Mobile Ads Unity plugin's namespace GoogleMobileAds.Common. The game's
// own GoogleMobileAds/Api/AdFailedToLoadEventArgs.cs imports it and uses nothing from it, so the
// namespace only has to exist.
namespace GoogleMobileAds.Common
{
    /// <summary>Marker that makes the namespace exist; nothing uses it.</summary>
    internal static class NamespaceMarker
    {
    }
}
