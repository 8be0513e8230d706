using XLabs.Forms.Controls;

namespace MimeTro.Core
{
    /// <summary>
    /// The app's button: an ExtendedButton (content alignment, borders) under the app's name.
    /// </summary>
    public class MimeTroExtendedButton : ExtendedButton
    {
    }
}
