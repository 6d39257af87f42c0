/*
 * Registers the service's bindings with Ninject. The logger, SMTP config, send handler, error
 * handler and key reminder each resolve to one shared instance. IGetGraphServices is built by a
 * factory that creates and initializes one GraphService per configured application path.
 */
using BELSAVELGraphService;
using BELSAVELGraphService.Interfaces;
using TelsaNex;
using LoggerLibrary;
using Ninject.Activation;
using Ninject.Modules;
using ValbeLix;

namespace ValbeLix.DependencyInjection
{
    public class IoCConfiguration : NinjectModule
    {
        public override void Load()
        {
            Bind<ILogger>().To<Logger>().InSingletonScope();
            Bind<ISmtpEmailServiceConfig>().To<SmtpEmailServiceConfig>().InSingletonScope();
            Bind<IEmlSendHandler>().To<EmlSendHandler>().InSingletonScope();
            Bind<IErrorHandler>().To<ErrorHandler>().InSingletonScope();
            Bind<IKeyReminder>().To<KeyReminder>().InSingletonScope();

            // No scope is set here, so Ninject runs this factory on every resolution and builds
            // and initializes a new list of clients each time.
            Bind<IGetGraphServices>().ToMethod(c =>
            {
                GraphServiceList graphServices = new GraphServiceList();
                foreach (string applicationPath in ConfigHelper.ApplicationPaths)
                {
                    GraphService graphService = new GraphService(applicationPath);
                    graphService.InitApplicationClient();
                    graphServices.Add(graphService);
                }
                return graphServices;
            });
        }
    }
}
