/*
 * Derives from AbsoluteLayout with an empty constructor, adding no behaviour of its own.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class CustomFridgeLayout : AbsoluteLayout
    {
        public CustomFridgeLayout()
        {

        }
    }
}
