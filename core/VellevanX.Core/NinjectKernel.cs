using Ninject;
using VellevanX.Core.Objects;

namespace VellevanX.Core
{
    /// <summary>The site's Ninject kernel, with the services its pages ask for.</summary>
    public static class NinjectKernel
    {
        private static readonly IKernel kernel = CreateKernel();

        public static IKernel Kernel { get { return kernel; } }

        private static IKernel CreateKernel()
        {
            IKernel standardKernel = new StandardKernel();
            standardKernel.Bind<IUnsubscribeService>().To<UnsubscribeService>();
            return standardKernel;
        }
    }
}
