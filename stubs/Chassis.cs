// Stand-in for the maker's dependency-injection and microservice chassis libraries, over
// Microsoft.Extensions.Hosting: the factory registers configs, hosted tasks and types, the chassis
// adds the outside services (status map, message broker, FTP clients) and runs the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Net.Ftp;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.Libs.DependencyInjection
{
    public interface IDependencyResolver
    {
        /// <summary>Resolves T; extra constructor arguments, when given, are matched by type.</summary>
        T Resolve<T>(params (Type type, string name, object value)[] args);
    }

    public abstract class DependencyFactoryBase
    {
        private readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();

        public IServiceCollection Services { get; private set; }

        public IConfiguration Configuration { get; private set; }

        internal void Initialize(IServiceCollection services, IConfiguration configuration)
        {
            Services = services;
            Configuration = configuration;
            types.Clear();
            OnInitialize();
            var registered = new Dictionary<Type, Type>(types);
            services.AddSingleton<IDependencyResolver>(provider => new DependencyResolver(provider, registered));
        }

        protected abstract void OnInitialize();

        /// <summary>Binds the appsettings section named by the class's ConfigSection attribute.</summary>
        public void RegisterConfig<TInterface, TConfig>() where TInterface : class where TConfig : class, TInterface, new()
        {
            var section = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>().Name;
            Services.AddSingleton<TInterface>(Configuration.GetSection(section).Get<TConfig>() ?? new TConfig());
        }

        public void RegisterService<TService>() where TService : class, IHostedService => Services.AddHostedService<TService>();

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            types[typeof(TInterface)] = typeof(TType);
            Services.AddTransient<TInterface, TType>();
        }

        private sealed class DependencyResolver : IDependencyResolver
        {
            private readonly IServiceProvider provider;
            private readonly Dictionary<Type, Type> types;

            public DependencyResolver(IServiceProvider provider, Dictionary<Type, Type> types)
            {
                this.provider = provider;
                this.types = types;
            }

            public T Resolve<T>(params (Type type, string name, object value)[] args)
            {
                if (args.Length == 0) return provider.GetRequiredService<T>();
                var type = types.TryGetValue(typeof(T), out var registered) ? registered : typeof(T);
                return (T)ActivatorUtilities.CreateInstance(provider, type, args.Select(a => a.value).ToArray());
            }
        }
    }

    public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>, new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        public static Task Main(DependencyFactoryBase factory) => CreateHost(factory).RunAsync();

        /// <summary>The host with appsettings.json of the program's folder; args override settings ("--Section:Key=value").</summary>
        public static IHost CreateHost(DependencyFactoryBase factory, params string[] args)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var configuration = builder.Configuration;
            builder.Services.AddSingleton<IStatusMap>(new JsonStatusMap(configuration["StatusMap:AssetFile"]));
            builder.Services.AddTransient<IMessageBroker>(_ => new FolderMessageBroker(configuration["MessageBroker:Folder"]));
            builder.Services.AddTransient<IFtpClient, FtpClient>();
            builder.Services.AddTransient<ISFtpClient, SFtpClient>();
            factory.Initialize(builder.Services, configuration);
            return builder.Build();
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigSectionAttribute : Attribute
    {
        public ConfigSectionAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    /// <summary>A hosted service whose timer calls OnTimerElapsed; a tick still running makes the next one skip.</summary>
    public abstract class HostedServiceBase : BackgroundService
    {
        private Timer timer;
        private int running;

        protected void StartTimer(TimerOptions options)
            => timer = new Timer(Tick, null, TimeSpan.FromSeconds(options.DueTime), TimeSpan.FromSeconds(options.Period));

        protected virtual void OnTimerElapsed(object state)
        {
        }

        private void Tick(object state)
        {
            if (Interlocked.Exchange(ref running, 1) == 1) return;
            try
            {
                OnTimerElapsed(state);
            }
            catch (Exception e)
            {
                Logger.Error($"{GetType().Name} | Timer tick failed", e);
            }
            finally
            {
                running = 0;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) timer?.Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            Dispose(true);
        }
    }
}
