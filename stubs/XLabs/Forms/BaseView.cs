// Stand-in for XLabs.Forms: the base page that tells its view model when it appears and disappears.
using Xamarin.Forms;

namespace XLabs.Forms.Mvvm
{
    public class BaseView : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModel)?.OnViewAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as ViewModel)?.OnViewDisappearing();
        }
    }
}
