/*
 * Lazy view-model registry driven by attributes. RegisterViewModels scans loaded assemblies that
 * carry ViewModelsRequiredAttribute, finds fields and properties tagged with
 * RequireViewModelAttribute, and records each named type as a key. GetViewModel then creates an
 * instance of a registered type. RegisterViewModels must run before GetViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace com.galnoria.jaltelix.UserControls.Windows
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RequireViewModelAttribute : Attribute
    {
        public Type ViewModelType { get; }

        public RequireViewModelAttribute(Type vmType)
        {
            ViewModelType = vmType;
        }
    }


    [AttributeUsage(AttributeTargets.Assembly)]
    public class ViewModelsRequiredAttribute : Attribute
    { }


    public static class ViewModelLocator
    {
        public static void RegisterViewModels()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only marked assemblies that are already loaded when this runs are scanned.
                if (assembly.GetCustomAttributes<ViewModelsRequiredAttribute>().Any())
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                        {
                            var required = member.GetCustomAttribute<RequireViewModelAttribute>();
                            if (required != null)
                                _vmMap.TryAdd(required.ViewModelType, null);
                        }
                    }
                }
            }
        }

        public static T GetViewModel<T>() where T : class
        {
            if (_vmMap.TryGetValue(typeof(T), out var vm))
            {
                if (vm == null)
                    vm = Activator.CreateInstance(typeof(T));
                return (T) vm;
            }

            // Thrown for any type that no tagged member named during RegisterViewModels.
            throw new ArgumentException("Requested ViewModel type is not registered");
        }

        private static Dictionary<Type, object> _vmMap = new Dictionary<Type, object>();
    }
}
