/*
 * Abstraction over the three email outcome counters, which lets the controller increment them
 * without using Prometheus types.
 */
namespace ShareService.Services
{
    public interface IPrometheusMetrics
    {
        void EmailToUserInc();

        void EmailToSupportInc();

        void EmailFailInc();
    }
}
