namespace Dratavo.Media.Common.Ads
{
    /// <summary>
    /// An ad manager that paces interstitials.
    /// </summary>
    public interface IAdManager
    {
    }
}
