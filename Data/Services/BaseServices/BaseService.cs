using AutoMapper;
using Microsoft.Extensions.DependencyInjection;

namespace Data.Services.BaseServices
{
    /// <summary>
    /// Base of the data services: the unit of work and the mapper of the scope (request or background job)
    /// that created the service. Register a service with <see cref="BaseServiceRegistration.AddService{TService, TImplementation}"/>.
    /// </summary>
    public abstract class BaseService
    {
        /// <summary>
        /// Set only by Create. A service built any other way throws on its first use of UnitOfWork
        /// or Mapper.
        /// </summary>
        private IServiceProvider? _services;
        private IUnitOfWork? _unitOfWork;
        private IMapper? _mapper;

        /// <summary>
        /// Resolved on first use and then kept, so every call of one service shares the scope's
        /// context.
        /// </summary>
        protected IUnitOfWork UnitOfWork => _unitOfWork ??= Services.GetRequiredService<IUnitOfWork>();

        protected IMapper Mapper => _mapper ??= Services.GetRequiredService<IMapper>();

        private IServiceProvider Services =>
            _services ?? throw new InvalidOperationException($"{GetType().Name} was not created through AddService.");

        /// <summary>
        /// The provider is stored after construction, so a constructor must not touch UnitOfWork or
        /// Mapper.
        /// </summary>
        public static TImplementation Create<TImplementation>(IServiceProvider services) where TImplementation : BaseService
        {
            var service = ActivatorUtilities.CreateInstance<TImplementation>(services);
            service._services = services;
            return service;
        }
    }

    public static class BaseServiceRegistration
    {
        /// <summary>
        /// Registers a scoped service whose base service reaches the scope's unit of work, under its contract and
        /// under its class (Hangfire resolves a job that a service enqueues on itself by the service's class).
        /// </summary>
        public static IServiceCollection AddService<TService, TImplementation>(this IServiceCollection services)
            where TService : class where TImplementation : BaseService, TService
        {
            // The class is registered first and the contract forwards to it, so both resolve to
            // one instance per scope.
            services.AddScoped(provider => BaseService.Create<TImplementation>(provider));
            return services.AddScoped<TService>(provider => provider.GetRequiredService<TImplementation>());
        }
    }
}
