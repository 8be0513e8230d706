// Stand-in for XLabs.IoC: the app-wide resolver over the container the start sets.
using System;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        /// <summary>The service registered as T, or null when none is.</summary>
        T Resolve<T>() where T : class;

        /// <summary>The service registered as the type, or null when none is.</summary>
        object Resolve(Type type);
    }

    public static class Resolver
    {
        static IResolver resolver;

        public static bool IsSet
        {
            get { return resolver != null; }
        }

        public static void SetResolver(IResolver value)
        {
            if (resolver != null)
            {
                throw new InvalidOperationException("The resolver is already set; reset it first.");
            }
            resolver = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static void ResetResolver()
        {
            resolver = null;
        }

        public static T Resolve<T>() where T : class
        {
            return Current.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return Current.Resolve(type);
        }

        static IResolver Current
        {
            get { return resolver ?? throw new InvalidOperationException("No resolver set; call Resolver.SetResolver at start."); }
        }
    }
}
