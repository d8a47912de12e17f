/*
 * Declares a read-only tracking identifier that configuration implementations must supply.
 */
namespace Dratavo.Media.Calralia.Common.Configurations
{
    public interface ICalraliaConfiguration
    {
        string TrackingId { get; }
    }
}
