/*
 * Builds the dependency container from IoCConfiguration once per ServiceContainer and exposes the
 * service's main parts as properties. Each property asks the locator on every access, so whether
 * it returns a shared or a new instance depends on the container's bindings.
 */
using ValbeLix.DependencyInjection;

namespace ValbeLix
{
    class ServiceContainer
    {
        IServiceLocator _services;
        public ServiceContainer()
        {
            _services = new ServiceLocator(new IoCConfiguration());
        }
        public EmlRecipient EmlRecipient => _services.GetService<EmlRecipient>();
        public EmlSender EmlSender => _services.GetService<EmlSender>();
        public KeyReminder KeyReminder => _services.GetService<KeyReminder>();
        public LoggerLibrary.Logger Logger => _services.GetService<LoggerLibrary.Logger>();
        public TelsaNex.SmtpEmailServiceConfig Config => _services.GetService<TelsaNex.SmtpEmailServiceConfig>();
    }
}
