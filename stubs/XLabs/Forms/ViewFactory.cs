// Stand-in for XLabs.Forms: makes the page registered for a view model and binds them together.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Ioc;

namespace XLabs.Forms.Mvvm
{
    public static class ViewFactory
    {
        static readonly Dictionary<Type, Type> pageTypes = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, Page> cache = new Dictionary<Type, Page>();

        /// <summary>When set, the page (with its view model) made for a view model type is kept and given again.</summary>
        public static bool EnableCache { get; set; }

        public static void Register<TView, TViewModel>() where TView : class where TViewModel : ViewModel
        {
            pageTypes[typeof(TViewModel)] = typeof(TView);
        }

        public static object CreatePage<TViewModel, TPage>(Action<TViewModel, TPage> confViewModel = null) where TViewModel : ViewModel
        {
            return CreatePage(typeof(TViewModel), confViewModel == null ? null : (Action<object, object>)((vm, pg) => confViewModel((TViewModel)vm, (TPage)pg)));
        }

        /// <summary>
        /// Makes the registered page (parameterless constructor) and the view model (through Resolver when it is set and
        /// gives one, else its parameterless constructor), sets the view model's Navigation over the page's, runs
        /// confViewModel, then sets the page's BindingContext.
        /// </summary>
        public static object CreatePage(Type viewModelType, Action<object, object> confViewModel = null)
        {
            Page page;
            if (EnableCache && cache.TryGetValue(viewModelType, out page))
            {
                confViewModel?.Invoke(page.BindingContext, page);
                return page;
            }
            Type pageType;
            if (!pageTypes.TryGetValue(viewModelType, out pageType))
            {
                throw new InvalidOperationException("No page registered for " + viewModelType.Name);
            }
            page = (Page)Activator.CreateInstance(pageType);
            var viewModel = (ViewModel)((Resolver.IsSet ? Resolver.Resolve(viewModelType) : null) ?? Activator.CreateInstance(viewModelType));
            viewModel.Navigation = new ViewModelNavigation(page.Navigation);
            confViewModel?.Invoke(viewModel, page);
            page.BindingContext = viewModel;
            if (EnableCache)
            {
                cache[viewModelType] = page;
            }
            return page;
        }
    }
}
