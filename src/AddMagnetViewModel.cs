/*
 * Holds no state of its own; FridgeViewModel sets or clears an instance of it.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class AddMagnetViewModel : XLabs.Forms.Mvvm.ViewModel
    {
    
    }
}
