/*
 * Sets a binding inside an expression by applying SetBinding and returning the same view for
 * chaining.
 */
using Xamarin.Forms;
using System.Linq.Expressions;

namespace MimeTro.Core
{
    public static class BindingsExtension
    {
        public static T WithBinding<T>(this T view, BindableProperty property, BindingBase binding) where T : View
        {
            view.SetBinding(property, binding);
            return view;
        }
    }

}
