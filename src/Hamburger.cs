/*
 * Builds the app's hamburger navigation: a master-detail page whose detail is a navigation stack
 * rooted at the home page. The stack page recolours its bar and toggles the status bar on each
 * page change. The master-detail page enables the open-menu gesture only at the home page. The
 * menu page lays out command buttons bound to its view model, plus two tappable logo images. Each
 * button also closes the hamburger when clicked.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
	public class ColouredNavigationPage : NavigationPage {
		public ColouredNavigationPage(Page root) : base(root)
		{

		}

		/// <summary>
		/// Runs after the base has handled the change, so CurrentPage already holds the new page
		/// when it is read.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == CurrentPageProperty.PropertyName) {
			var isHomePage = CurrentPage is HomePage;

				App.Instance.Platform.SetStatusBarHidden(isHomePage);

				Color barColor;
				// The bar colour changes only when a colour is known for the page type; otherwise
				// the previous colour stays.
				if(Colours.ParseBarBackgroundColor(CurrentPage.GetType(), out barColor))
					BarBackgroundColor = barColor;

				// An empty back-button title on the current page leaves pages pushed above it with
				// an untitled back button.
				NavigationPage.SetBackButtonTitle (CurrentPage, "");
		}
		}
	}


public class HamburgerMasterPage : MasterDetailPage
{
	public HamburgerMasterPage()
	{
		Title = "Ham";

					// Master and home pages are built from their view-model types by ViewFactory
					// and then cast to Page.
					Master = (Page)ViewFactory.CreatePage<HamburgerMenuViewModel, Page>();

					var home = (Page) ViewFactory.CreatePage<HomeViewModel, Page>();

var navigation = new ColouredNavigationPage (home);

		navigation.BarTextColor = Color.White;
		navigation.BarBackgroundColor = Color.Transparent;

			// Pushing any page disables the swipe gesture. Popping to root re-enables it.
			navigation.PoppedToRoot += (s, e) => {
				IsGestureEnabled = true;
			};

			navigation.Popped += (sender, e) => {
				var isHomePage = navigation.CurrentPage is HomePage;
					// A plain pop enables the gesture when it lands on HomePage; `|=` never turns
					// it off, so a pop to another page keeps the current state.
					IsGestureEnabled |= isHomePage;
			};

			navigation.Pushed += (sender, e) => {
				IsGestureEnabled = false;
			};

					Detail = navigation;
		}
	}


public class HamburgerMenuPage : BaseView<HamburgerMenuViewModel> {
	public override string ID { get { return "home.hamburger"; } }

	const double SpacingY = 10;

	public HamburgerMenuPage() {
		Title = "Menu";
		Icon = "menu.png";
		BackgroundColor = Color.White;

		// Buttons sit at x = 30 and stack downward from y = 70, each one SpacingY below the one
		// above.
		var root = new RelativeLayout ();

		var onboarding = HamButton("Onboarding", "NavigateToOnboarding");
		root.Children.Add (onboarding,
			Constraint.Constant (30),
			Constraint.Constant (70)
		);

		View nextButton;
		// Kids Resources appears only for parent users, so Feedback is chained to whichever button
		// ended up directly above it.
		if(AppContext.Current.User.IsParent) {
			var kidsResources = HamButton("Kids Resources", "NavigateToKidsResources");
			root.Children.Add (kidsResources,
				Constraint.Constant (30),
				Constraint.RelativeToView(onboarding, (p, v) => v.Y + v.Height + SpacingY)
			);
			nextButton = kidsResources;
		} else {
			nextButton = onboarding;
		}

		var feedback = HamButton ("Feedback", "NavigateToFeedback");
		root.Children.Add (feedback,
			Constraint.Constant(30),
			Constraint.RelativeToView(nextButton, (p, v) => v.Y + v.Height + SpacingY));


		// logout to bottom
		var logout = HamButton("Logout", "Logout");
		root.Children.Add (logout,
			Constraint.Constant (30),
			Constraint.RelativeToParent(p => p.Height * (1-0.35f)));

		if(AppContext.Current.IsMobster) {
			var changeMob = HamButton("Change Mob", "ChangeMob");
			root.Children.Add (changeMob,
				Constraint.Constant (30),
				Constraint.RelativeToView(logout, (p, v) => v.Y - v.Height - SpacingY));
		}

		// Grey separator at 75% of height, starting at x = 30 and 60 narrower than the page, so it
		// has a 30 margin on each side.
		root.Children.Add (LayoutExtensions.GreyLine (),
			Constraint.RelativeToParent (p => 30),
			Constraint.RelativeToParent (p => p.Height * 0.75),
			Constraint.RelativeToParent (p => p.Width - 60),
			null				
		);

		var image1 = new Image {
			BackgroundColor = Color.Transparent,
			Source = new FileImageSource{
				File = "stepfamilies.png"
			},
			Aspect = Aspect.AspectFill,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand
		};
		image1.GestureRecognizers.Add (
			new TapGestureRecognizer {
				NumberOfTapsRequired = 1,
				Command = new Command(() => ViewModel.NavigateToAbout.Execute("stepfamilies"))
		});

		var image2 = new Image {
			BackgroundColor = Color.Transparent,
			Source = new FileImageSource{
				File = "lanmenia.png"
			},
			Aspect = Aspect.AspectFill,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand
		};
		image2.GestureRecognizers.Add (
			new TapGestureRecognizer {
				NumberOfTapsRequired = 1,
				Command = new Command(() => { 
					ViewModel.NavigateToAbout.Execute("lanmenia");
				})
		});

		// Both logos are squares of side 35% of the page width, with their tops at 80% of the
		// height plus 5.
		root.Children.Add (image1,
			Constraint.RelativeToParent (p => 30),
			Constraint.RelativeToParent (p => p.Height * 0.8f + 5),
			Constraint.RelativeToParent (p => p.Width * 0.35f),
			Constraint.RelativeToParent (p => p.Width * 0.35f));

		root.Children.Add (image2,
			Constraint.RelativeToParent (p => p.Width - (p.Width * 0.35f) - 30),
			Constraint.RelativeToParent (p => p.Height * 0.8f + 5),
			Constraint.RelativeToParent (p => p.Width * 0.35f),
			Constraint.RelativeToParent (p => p.Width * 0.35f));


		Content = root;
	}

	static Button HamButton(string text, string bindCommand) {
		var b = new MimeTroExtendedButton() {
			BackgroundColor = Color.Transparent,
			Text = text.ToUpper(),
			TextColor = Colours.DarkText,
			FontFamily = FontFamily.Condensed,
			FontSize = FontSize.Large,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			HorizontalContentAlignment = TextAlignment.Start,
			VerticalContentAlignment = TextAlignment.Center
		};
		// bindCommand names the view-model command property. Clicked additionally closes the
		// hamburger.
		b.SetBinding (Button.CommandProperty, bindCommand);
		b.Clicked += (sender, e) => App.Instance.ShowHamburger(false);
		return b;
	}
}
}
