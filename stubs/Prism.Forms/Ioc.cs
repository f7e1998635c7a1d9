// Stand-in for Prism.Forms (not served here): the container contracts (Prism.Ioc) and their generic
// helpers; the container itself is Prism.DryIoc.Forms' DryIoc.Container.
using System;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        /// <summary>Resolves with the given instances used for their types throughout the object graph.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
        T Resolve<T>() => (T)Resolve(typeof(T));
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }

    public static class ContainerExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
            registry.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the page reachable by NavigateAsync under its type name, or the given name.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Xamarin.Forms.Page =>
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
    }
}
