// Stand-in for Google Mobile Ads (AdMob): an interstitial is loaded once asked; shown, it prints and
// is closed at once.
using System;

namespace GoogleMobileAds.Api;

public static class MobileAds
{
    public static void Initialize(string appId) => Console.WriteLine($"ads: initialized {appId}");
}

public class AdRequest
{
    public class Builder
    {
        public AdRequest Build() => new AdRequest();
    }
}

public class InterstitialAd
{
    private readonly string adUnitId;
    private bool loaded;

    public event EventHandler<EventArgs> OnAdClosed;

    public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

    public void LoadAd(AdRequest request) => loaded = true;

    public bool IsLoaded() => loaded;

    public void Show()
    {
        Console.WriteLine($"ads: interstitial {adUnitId} shown");
        loaded = false;
        OnAdClosed?.Invoke(this, EventArgs.Empty);
    }

    public void Destroy() => loaded = false;
}
