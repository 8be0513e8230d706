/*
 * Shows a landing screen without a navigation bar. It lays out a splash image, a headline, a
 * paragraph and a two-button row in a RelativeLayout sized from the page. The three text and
 * button elements start transparent, and OnAppearing fades them in. Each button opens the page
 * that ViewFactory creates for its view model type, shown as a modal NavigationPage.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class OnboardingPage : BaseView<OnboardingViewModel>
    {
		/// <summary>
		/// Held as fields so OnAppearing can fade them in; all three start at Opacity 0.
		/// </summary>
		Label titleLabel;
		Label mainLabel;
		StackLayout hstack;

        public override string ID { get { return "onboarding"; } }

        public OnboardingPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

			Image splash = new Image { 
				Source = ImageSource.FromFile("splash.png")
			};

			titleLabel = new Label { 
				FontFamily = FontFamily.Condensed,
				FontAttributes = FontAttributes.Bold,
				FontSize = FontSize.Large,
				Text = "Now it's easy for families to stay connected.", 
				TextColor = Colours.DarkText,
				XAlign = TextAlignment.Center,
				Opacity = 0
			};

			mainLabel = new Label { 
				FontFamily = FontFamily.Light,
				Text = "Whether you're a busy family, or a shared parenting family, MyMob encourages positive communication to help you build a stronger family.", 
				TextColor = Colours.DarkText,
				XAlign = TextAlignment.Center,
				Opacity = 0
			};

			hstack = new StackLayout { 
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = 10,
				Spacing = 10,
				Children = {
					RoundedButton<LoginViewModel>("LOGIN"),
					RoundedButton<RegisterViewModel>("SIGN UP")
				}, 
				Opacity = 0
			};

			RelativeLayout layout = new RelativeLayout ();
			// Each child is centred by taking half of the spare width: on a 400-wide page the
			// splash is 320 wide, so x = (400 - 320) / 2 = 40.
			layout.Children.Add (splash,
				Constraint.RelativeToParent(p => (p.Width - splash.Width) / 2),
				Constraint.RelativeToParent(p => p.Height * 0.1f),
				Constraint.RelativeToParent(p => p.Width * 0.8f));
			layout.UpdateConstraints (splash);

			// The title and the paragraph chain downward, each placed just below the bottom edge
			// of the view before it.
			layout.Children.Add (titleLabel,
				Constraint.RelativeToParent(p => (p.Width - titleLabel.Width) / 2),
				Constraint.RelativeToView(splash, (p, v) => v.Y + v.Height + 10),
				Constraint.RelativeToParent(p => p.Width * 0.7f));
			layout.UpdateConstraints (titleLabel);

			layout.Children.Add (mainLabel,
				Constraint.RelativeToParent(p => (p.Width - mainLabel.Width) / 2),
				Constraint.RelativeToView(titleLabel, (p, v) => v.Y + v.Height + 20),
				Constraint.RelativeToParent(p => p.Width * 0.7f),
				Constraint.RelativeToParent(p => p.Height / 3));
			layout.UpdateConstraints (mainLabel);

			// Only position is constrained here, so the button row keeps its own size and sits 20
			// units above the bottom of the page.
			layout.Children.Add (hstack,
				Constraint.RelativeToParent(p => (p.Width - hstack.Width) / 2),
				Constraint.RelativeToParent(p => p.Height - hstack.Height - 20));
			layout.UpdateConstraints (hstack);

			Content = layout;
        }

		protected async override void OnAppearing ()
		{
			base.OnAppearing ();
			// Each await finishes before the next fade starts, so after a one-second pause the
			// elements appear one at a time.
			await Task.Delay (1000);
			await titleLabel.FadeTo (1);
			await mainLabel.FadeTo (1);
			await hstack.FadeTo (1);
		}

		protected Button RoundedButton<TViewModel>(string text, double width = 130) 
			where TViewModel : class
		{
			var button = RoundedButton (text, width);

			// The target page is built inside the handler, so every tap pushes a new modal
			// instance.
			button.Clicked += async (sender, e) => {
				NavigationPage page = new NavigationPage(ViewFactory.CreatePage (typeof(TViewModel)) as Page );

				await Navigation.PushModalAsync (page);
			};

			return button;
		}
    }

	public class OnboardingViewModel : BaseViewModel
	{

	}
}
