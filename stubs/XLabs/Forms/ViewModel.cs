// Stand-in for XLabs.Forms: the base of the app's view models.
using XLabs.Data;

namespace XLabs.Forms.Mvvm
{
    public abstract class ViewModel : ObservableObject
    {
        bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>Navigation of the page this view model is bound to (set by ViewFactory).</summary>
        public ViewModelNavigation Navigation { get; set; }

        public virtual void OnViewAppearing()
        {
        }

        public virtual void OnViewDisappearing()
        {
        }
    }
}
