/*
 * Service contract that exposes an ISO country code as a string.
 */
namespace CynoLia.Services {
    public interface ITelephonyService {
        string IsoCountryCode { get; }
    }
}
