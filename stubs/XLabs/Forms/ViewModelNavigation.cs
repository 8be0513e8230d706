// Stand-in for XLabs.Forms: navigation from a view model, over the navigation of its page.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace XLabs.Forms.Mvvm
{
    public class ViewModelNavigation
    {
        readonly INavigation navigation;

        public ViewModelNavigation(INavigation navigation)
        {
            this.navigation = navigation;
        }

        public Task PushAsync(Page page, bool animated = true)
        {
            return navigation.PushAsync(page, animated);
        }

        /// <summary>Pushes the page registered for TViewModel, configured by activateAction.</summary>
        public Task PushAsync<TViewModel>(Action<TViewModel, Page> activateAction, bool animated = true) where TViewModel : ViewModel
        {
            return navigation.PushAsync((Page)ViewFactory.CreatePage<TViewModel, Page>(activateAction), animated);
        }

        public Task PushModalAsync(Page page, bool animated = true)
        {
            return navigation.PushModalAsync(page, animated);
        }

        public Task PushModalAsync<TViewModel>(bool animated = true) where TViewModel : ViewModel
        {
            return navigation.PushModalAsync((Page)ViewFactory.CreatePage<TViewModel, Page>(), animated);
        }

        public Task PopAsync(bool animated = true)
        {
            return navigation.PopAsync(animated);
        }

        public Task PopModalAsync(bool animated = true)
        {
            return navigation.PopModalAsync(animated);
        }

        /// <summary>Takes the page bound to viewModel out of the navigation stack.</summary>
        public Task RemoveAsync<TViewModel>(TViewModel viewModel, bool animated = true) where TViewModel : ViewModel
        {
            var page = navigation.NavigationStack.FirstOrDefault(p => p.BindingContext == viewModel);
            if (page != null)
            {
                navigation.RemovePage(page);
            }
            return Task.CompletedTask;
        }
    }
}
