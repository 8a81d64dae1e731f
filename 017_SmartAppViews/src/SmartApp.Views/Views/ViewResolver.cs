/*
 * Creates pages, views and popups by reflection. It looks up a type by its simple name in the
 * executing assembly and instantiates it. A view model type maps to its view by replacing
 * "ViewModel" with "View" in the type name, while the string overload uses the name as given. Each
 * public method casts the instance with "as", so an instance of the wrong kind yields null.
 */
using System;
using System.Linq;
using System.Reflection;
using SmartApp.ViewModel;
using Xamarin.Forms;

namespace SmartApp.Views.Views
{
    static class ViewResolver
    {
        public static Page GetPageFor(string viewName, object parameter)
        {
            return CreateInstanceOfType(viewName, parameter) as Page;
        }

        public static Page GetPageFor(Type targetViewModelType, object parameter)
        {
            return CreateInstanceOfType(targetViewModelType, parameter) as Page;
        }

        public static IView GetViewFor(Type targetViewModelType, object parameter)
        {
            return CreateInstanceOfType(targetViewModelType, parameter) as IView;
        }
        
        public static IPopupView GetPopupFor(Type targetViewModelType, object parameter)
        {
            return CreateInstanceOfType(targetViewModelType, parameter) as IPopupView;
        }
        
        static object CreateInstanceOfType(Type type, object parameter)
        {
            // For example, OrderDetailViewModel becomes OrderDetailView. Every occurrence of the
            // substring in the name is replaced.
            var targetViewName = type.Name.Replace("ViewModel", "View");

            // Takes the first type with that simple name, regardless of namespace. If no type
            // matches, viewType is null and the AsType call below throws.
            var viewType = Assembly.GetExecutingAssembly()
                .DefinedTypes.FirstOrDefault(t => t.Name == targetViewName);

            // A non-null parameter is passed as the only constructor argument, so the view needs a
            // matching one-parameter constructor. Otherwise the parameterless constructor is used.
            if (parameter != null)
            {
                return Activator.CreateInstance(viewType.AsType(), new object[] { parameter });
            }

            return Activator.CreateInstance(viewType.AsType());
        }

        static object CreateInstanceOfType(string viewName, object parameter)
        {
            // Same lookup and construction as the overload above, but with no name mapping.
            var viewType = Assembly.GetExecutingAssembly()
                .DefinedTypes.FirstOrDefault(t => t.Name == viewName);

            if (parameter != null)
            {
                return Activator.CreateInstance(viewType.AsType(), new object[] { parameter });
            }

            return Activator.CreateInstance(viewType.AsType());
        }
    }
}
