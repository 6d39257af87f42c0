/*
 * Builds a Ninject kernel from the given modules and exposes it through one generic lookup; each
 * GetService call resolves the requested type from that kernel.
 */
using Ninject;
using Ninject.Modules;

namespace ValbeLix.DependencyInjection
{
    internal interface IServiceLocator
    {
        TService GetService<TService>();
    }

    public class ServiceLocator : IServiceLocator
    {
        private IKernel _kernel;

        public ServiceLocator(params INinjectModule[] modules)
        {
            if (_kernel == null)
            {
                _kernel = new StandardKernel(modules);
            }
        }
        public TService GetService<TService>()
        {
            return _kernel.Get<TService>();
        }
    }
} 
