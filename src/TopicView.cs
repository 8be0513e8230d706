/*
 * Provides a content view that holds only an empty, unconfigured list view.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
  public class TopicView : ContentView
  {
    public TopicView()
    {
      this.Content = new ListView();
    }
  }
}
