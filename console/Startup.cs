using System;
using System.Diagnostics;
using System.IO;
using Autofac;
using Autofac.Features.ResolveAnything;
using MimeTro.Core;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Console;
using XLabs.Caching;
using XLabs.Ioc;
using XLabs.Platform.Services.Geolocation;
using XLabs.Platform.Services.Media;
using AppContext = MimeTro.Core.AppContext;

namespace MimeTro.Console
{
    /// <summary>
    /// The composition root: what the Android and iOS heads did before <c>new App()</c>.
    /// </summary>
    public static class Startup
    {
        static TraceListener log;

        /// <summary>Starts a console phone and the app on it (on its UI thread), ready on the splash page.</summary>
        public static ConsolePlatform Launch(ConsoleSettings settings, TextWriter output = null)
        {
            var phone = new ConsolePlatform(output);
            phone.Start(() => Boot(settings, phone));
            return phone;
        }

        /// <summary>Boots the app on the last phone made (ConsolePlatform.Current).</summary>
        public static App Boot(ConsoleSettings settings)
        {
            return Boot(settings, ConsolePlatform.Current);
        }

        /// <summary>Configures everything the app needs, then builds the app. Call it on the phone's UI thread.</summary>
        public static App Boot(ConsoleSettings settings, ConsolePlatform phone)
        {
            Configure(settings, phone);
            return new App();
        }

        public static IContainer Configure(ConsoleSettings settings, ConsolePlatform phone)
        {
            Directory.CreateDirectory(settings.DataFolder);
            StartLog(settings.LogFile);
            Logger.Debug("Startup", "api {0} data {1} platform {2}", settings.Api, settings.DataFolder, settings.Platform);

            CrossSettings.Folder = settings.DataFolder;
            Api.Configure(settings.Api.Scheme, settings.Api.Host, settings.Api.Port);
            Device.RuntimePlatform = settings.Platform;
            Device.ScreenSize = new Size(settings.ScreenWidth, settings.ScreenHeight);
            var places = new PlaceBook(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "places.json"));
            Geocoder.Source = places;
            places.RegisterMapRenderer();

            PushNotifications.Register(phone);
            var container = BuildContainer(settings, phone);
            Resolver.ResetResolver();
            Resolver.SetResolver(new AutofacResolver(container));
            return container;
        }

        static IContainer BuildContainer(ConsoleSettings settings, ConsolePlatform phone)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(settings);
            builder.RegisterInstance(phone);

            builder.RegisterType<AppContext>().AsSelf().As<IAppContext>().SingleInstance();

            builder.RegisterType<AccountManager>().AsSelf().As<IAccountManager>().SingleInstance();
            builder.RegisterType<MessagesManager>().AsSelf().As<IMessagesManager>().SingleInstance();
            builder.RegisterType<CalendarManager>().AsSelf().As<ICalendarManager>().SingleInstance();
            builder.RegisterType<FridgeManager>().AsSelf().As<IFridgeManager>().SingleInstance();
            builder.RegisterType<SettingsManager>().AsSelf().As<ISettingsManager>().SingleInstance();

            builder.RegisterType<SecurityService>().AsSelf().As<ISecurityService>().SingleInstance();
            builder.RegisterType<MemberService>().AsSelf().As<IMemberService>().SingleInstance();
            builder.RegisterType<MessageService>().AsSelf().As<IMessageService>().SingleInstance();
            builder.RegisterType<HousingArrangementService>().AsSelf().As<IHousingArrangementService>().SingleInstance();
            builder.RegisterType<CalendarEventService>().AsSelf().As<ICalendarEventService>().SingleInstance();
            builder.RegisterType<FridgeService>().AsSelf().As<IFridgeService>().SingleInstance();
            builder.RegisterType<SettingsService>().AsSelf().As<ISettingsService>().SingleInstance();

            builder.Register(c => new FileAsyncSimpleCache(settings.CacheFolder)).As<IAsyncSimpleCache>().SingleInstance();

            builder.RegisterType<ConsoleAnalytics>().As<IAnalyticsService>().SingleInstance();
            builder.RegisterType<ConsoleMediaPicker>().AsSelf().As<IMediaPicker>().SingleInstance();
            builder.RegisterType<ConsolePlatformStyles>().As<IPlatformStyles>().SingleInstance();
            builder.RegisterType<ConsoleProgressHud>().As<IProgressHudService>().SingleInstance();
            builder.RegisterType<ConsoleScreen>().As<IScreenService>().SingleInstance();
            builder.RegisterType<ConsoleGeolocator>().As<IGeolocator>().SingleInstance();

            // View models are built by concrete type, with their managers injected.
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(t => t.IsSubclassOf(typeof(XLabs.Forms.Mvvm.ViewModel))));
            return builder.Build();
        }

        static void StartLog(string path)
        {
            if (log != null)
            {
                Trace.Listeners.Remove(log);
                log.Dispose();
            }
            log = new TextWriterTraceListener(path) { Name = "mimetro" };
            Trace.Listeners.Add(log);
            Trace.AutoFlush = true;
        }

        /// <summary>XLabs' resolver over the Autofac container: null for what is not registered.</summary>
        sealed class AutofacResolver : IResolver
        {
            readonly IContainer container;

            public AutofacResolver(IContainer container)
            {
                this.container = container;
            }

            public T Resolve<T>() where T : class
            {
                return container.ResolveOptional<T>();
            }

            public object Resolve(Type type)
            {
                return container.ResolveOptional(type);
            }
        }
    }
}
