/*
 * Holds the logger, error handler and optional SMTP config shared by idle-loop tasks, plus the
 * StopWork flag their loops poll; only code in the same assembly can set that flag.
 */
using glib.Email;
using ValbeLix;
using TelsaNex;
using LoggerLibrary;

namespace ValbeLix
{
    public class BaseIdleTask
    {
        protected ISmtpEmailServiceConfig _config;
        protected IErrorHandler _errorHandler;
        protected ILogger _logger;
        public bool StopWork { get; internal set; }

        public BaseIdleTask(ILogger logger, ISmtpEmailServiceConfig config, IErrorHandler errorHandler)
        {
            _logger = logger;
            _config = config;
            _errorHandler = errorHandler;
        }

        public BaseIdleTask(ILogger logger, IErrorHandler errorHandler)
        {
            _logger = logger;
            _errorHandler = errorHandler;
        }
    }
}
