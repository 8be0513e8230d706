/*
 * Builds the topic list page: a spinner, a banner and a topic list placed in one relative layout.
 * The list's position depends on whether the banner is visible. Selecting a row passes the item to
 * NavigateToMessage, and the add button runs NavigateToEditTopic. Each time the page appears with
 * the banner enabled, a tap handler bound to HideBanner is attached once and the banner fades in.
 */
namespace MimeTro.Core
{
  using System.Linq;
  using Xamarin.Forms;

  public class TopicPage : BaseView<TopicViewModel>
  {
    private readonly RelativeLayout bannerLayout;

    public override string ID
    {
      get
      {
        return "topics";
      }
    }

    public TopicPage()
    {
      this.Title = "Message Board";
      this.BackgroundColor = Colours.LightBackgroundForGamesPattern;

      NavigationPage.SetBackButtonTitle(this, "");

      var newTopic = new ToolbarItem { Icon = "add.png" };
      newTopic.SetBinding<TopicViewModel>(MenuItem.CommandProperty, vm => vm.NavigateToEditTopic);
      this.ToolbarItems.Add(newTopic);

      var content = GamesPatternLayout();

			var activity = new ActivityIndicator
      {
        IsRunning = true
      };
      activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

      // Centres the spinner by halving the leftover space; a parent 400 wide and a spinner 40 wide
      // give X = (400 − 40) × 0.5 = 180.
      content.Children.Add(activity, Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5), Constraint.RelativeToParent(p => (p.Height - activity.Height) * 0.5), null, null);

      this.bannerLayout = BannerLayout("BannerText", "ShowBanner", 100);
      content.Children.Add(bannerLayout, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), null);

      var list = new ListView
      {
        BackgroundColor = Color.Transparent,
        SeparatorVisibility = SeparatorVisibility.None,
        RowHeight = 140,
        ItemTemplate = new DataTemplate(typeof(TopicViewCell))
      };

      list.SetBinding<TopicViewModel>(ListView.ItemsSourceProperty, vm => vm.Topics);
      list.SetBinding(ListView.SelectedItemProperty, "SelectedItem");
      list.ItemSelected += (sender, e) =>
      {
        // Setting SelectedItem to null below raises ItemSelected again with a null item, which
        // this check ignores.
        if (e.SelectedItem == null)
        {
          return;
        }

        // The selection is cleared after navigating so the same row can be chosen again.
        this.ViewModel.NavigateToMessage.Execute(e.SelectedItem);
        ((ListView)sender).SelectedItem = null;
      };

      // With the banner visible, the list starts 15 below it and loses that height. For example, a
      // page 600 high with a 100-high banner gives Y 115 and height 485. With the banner hidden,
      // the list fills the page.
      content.Children.Add(list, Constraint.Constant(0), Constraint.RelativeToView(bannerLayout, (p, v) => v.IsVisible ? v.Height + 15 : 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToView(bannerLayout, (p, v) => v.IsVisible ? p.Height - v.Height - 15 : p.Height));

      this.Content = content;
    }

    protected async override void OnAppearing()
    {
      base.OnAppearing();

      if (this.ViewModel.ShowBanner)
      {
        // Without this check, each time the page appears another tap recogniser would be stacked
        // on the banner.
        if (!this.bannerLayout.GestureRecognizers.Any())
        {
          this.bannerLayout.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = this.ViewModel.HideBanner });
        }

				// Animates the banner's opacity to 1 over 250 milliseconds.
				await this.bannerLayout.FadeTo(1, 250);
      }
    }
  }
}
