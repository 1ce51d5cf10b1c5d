/*
 * Implements the metrics interface with three Prometheus counters created in the default registry,
 * which the /metrics endpoint configured in Startup exposes. Startup registers one instance as a
 * singleton, so every request increments the same counters.
 */
using Prometheus;

namespace ShareService.Services
{
    public class PrometheusMetrics : IPrometheusMetrics
    {
        private Counter EmailToUserSuccess { get; set; }

        private Counter EmailToSupportSuccess { get; set; }

        private Counter EmailFail { get; set; }

        public PrometheusMetrics()
        {
            // Counters only increase; each Inc adds one to the running total kept since the
            // process started.
            EmailToUserSuccess = Metrics.CreateCounter("share_touser_success", "Количество удачно обработанных пакетов для пользователей");
            EmailToSupportSuccess = Metrics.CreateCounter("share_tosupport_success", "Количество удачно обработанных пакетов для службы поддержки");
            EmailFail = Metrics.CreateCounter("share_email_fail", "Количество неудачно обработанных пакетов");
        }


        public void EmailToUserInc()
        {
            EmailToUserSuccess.Inc();
        }

        public void EmailToSupportInc()
        {
            EmailToSupportSuccess.Inc();
        }

        public void EmailFailInc()
        {
            EmailFail.Inc();
        }
    }
}
