// Stand-in for DryIoc (not served here): the container behind Prism.DryIoc's PrismApplication. It keeps
// transient, singleton, instance and named registrations and builds objects by constructor injection,
// also types nobody registered, using the public constructor with the most parameters it can resolve.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace DryIoc
{
    public class Container : IContainerExtension
    {
        private sealed class Registration
        {
            public Type To;
            public bool Singleton;
            public object Instance;
        }

        private readonly Dictionary<(Type, string), Registration> registrations = new Dictionary<(Type, string), Registration>();

        public IContainerRegistry Register(Type from, Type to) => Register(from, to, null);

        public IContainerRegistry Register(Type from, Type to, string name) => Add(from, name, new Registration { To = to });

        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, null, new Registration { To = to, Singleton = true });

        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(type, null, new Registration { Instance = instance });

        public object Resolve(Type type) => Resolve(type, (string)null);

        public object Resolve(Type type, string name)
        {
            lock (registrations)
                return Resolve(type, name, Array.Empty<(Type, object)>());
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            lock (registrations)
                return Resolve(type, null, parameters);
        }

        private IContainerRegistry Add(Type type, string name, Registration registration)
        {
            lock (registrations)
                registrations[(type, name)] = registration;
            return this;
        }

        private object Resolve(Type type, string name, (Type Type, object Instance)[] parameters)
        {
            foreach (var parameter in parameters)
            {
                if (name == null && parameter.Type == type)
                    return parameter.Instance;
            }

            if (!registrations.TryGetValue((type, name), out var registration))
            {
                if (name != null || !IsConstructible(type))
                    throw new InvalidOperationException($"Unable to resolve {type} {name}: nothing is registered for it.");
                return Create(type, parameters);
            }

            if (registration.To == null || registration.Instance != null)
                return registration.Instance;

            var instance = Create(registration.To, parameters);
            if (registration.Singleton)
                registration.Instance = instance;
            return instance;
        }

        /// <summary>
        /// Nothing here tracks the types already being built, so a constructor cycle recurses
        /// without end; DryIoc detects such a recursive dependency and throws.
        /// </summary>
        private object Create(Type type, (Type Type, object Instance)[] parameters)
        {
            var constructor = type.GetConstructors()
                .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType, parameters)))
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault()
                ?? throw new InvalidOperationException($"Unable to resolve {type}: no public constructor has resolvable parameters.");

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType, null, parameters)).ToArray());
        }

        private bool CanResolve(Type type, (Type Type, object Instance)[] parameters) =>
            parameters.Any(p => p.Type == type) || registrations.ContainsKey((type, null)) || IsConstructible(type);

        private static bool IsConstructible(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type)
            && type.GetConstructors().Length > 0;
    }
}
