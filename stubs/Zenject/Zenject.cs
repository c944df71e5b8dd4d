// Stand-in for the DI library (Zenject) and its ModestTree helpers: only the members that the console and
// the host call. The container holds bound instances and fills [Inject] fields of the types it creates.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InjectOptionalAttribute : Attribute
    {
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public class DiContainer
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public DiContainer()
        {
            BindInstance(this);
        }

        /// <summary>
        /// A second binding for the same type replaces the first in this stub. Zenject keeps both,
        /// and resolving that type as a single instance then fails.
        /// </summary>
        public void BindInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), true);
        }

        public T Instantiate<T>()
        {
            return (T)Instantiate(typeof(T));
        }

        /// <summary>
        /// Creates the type with its parameterless constructor and fills the injected fields that it and
        /// its base classes declare.
        /// </summary>
        public object Instantiate(Type type)
        {
            // This stub only calls the parameterless constructor. Zenject also fills constructor
            // parameters from the container.
            object instance = Activator.CreateInstance(type);
            const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type declaringType = type; declaringType != null; declaringType = declaringType.BaseType)
            {
                foreach (FieldInfo field in declaringType.GetFields(fieldFlags))
                {
                    bool required = field.IsDefined(typeof(InjectAttribute));
                    if (required || field.IsDefined(typeof(InjectOptionalAttribute)))
                    {
                        field.SetValue(instance, Resolve(field.FieldType, required));
                    }
                }
            }

            return instance;
        }

        private object Resolve(Type type, bool required)
        {
            if (_instances.TryGetValue(type, out object instance) || !required)
            {
                return instance;
            }

            throw new InvalidOperationException($"Unable to resolve '{type.Name}': nothing is bound to it.");
        }
    }
}

namespace ModestTree
{
    public static class TypeExtensions
    {
        private static readonly Dictionary<Type, string> KeywordNames = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" },
            { typeof(int), "int" },
            { typeof(float), "float" },
        };

        public static string PrettyName(this Type type)
        {
            return KeywordNames.TryGetValue(type, out string name) ? name : type.Name;
        }
    }

    public static class StringExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return value.Length == 0;
        }
    }
}
