/*
 * Builds the sign-up form: a header with a NEXT button at its top right, then a scrolling column
 * of four bound entry fields, a hint and a feedback message. Field values, the NEXT command and
 * the message text and colour all come from the binding context through property paths. Tapping
 * NEXT runs the bound Terms command and also drops keyboard focus from whichever entry holds it.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
	public class RegisterPage : BaseView<RegisterViewModel>
	{
		public override string ID { get { return "register"; } }

		public RegisterPage ()
		{
			NavigationPage.SetHasNavigationBar (this, false);

			RelativeLayout header = HeaderLayout("Sign Up", Colours.UserOrange, "Close");
			MimeTroExtendedButton next = new MimeTroExtendedButton { 
				BackgroundColor = Color.Transparent,
				Text = "NEXT",
				TextColor = Color.White,
				FontSize = FontSize.Medium,
				FontAttributes = FontAttributes.Bold,
				HorizontalContentAlignment = TextAlignment.Center,
				VerticalContentAlignment = TextAlignment.Center,
				WidthRequest = 100,
				HeightRequest = 60
			};

			// The command comes from the view model's Terms property, so what NEXT does is decided
			// there, not on this page.
			next.SetBinding (Button.CommandProperty, (RegisterViewModel vm) => vm.Terms);

			// Setting x to the header width minus the button width pins the button flush to the
			// right edge, at the top.
			header.Children.Add (next,
				Constraint.RelativeToParent(p => p.Width - next.Width),
				Constraint.RelativeToParent(p => 0));
			header.UpdateConstraints (next);

			RelativeLayout layout = new RelativeLayout ();
			layout.Children.Add (header,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(p => p.Width));


			Label message = new Label {
				FontSize = FontSize.SmallMedium,
				TextColor = Colours.Blue,
				LineBreakMode = LineBreakMode.WordWrap,
				XAlign = TextAlignment.Center
			};

			// Both text and colour are bound, so the view model sets both what the message says
			// and how it is coloured.
			message.SetBinding(Label.TextProperty, "MessageText");
			message.SetBinding(Label.TextColorProperty, "MessageColour");

			var firstname = EntryTextField("First Name", "FirstName", false, Keyboard.Create(KeyboardFlags.None));
			var email = EntryTextField("Email", "Username", false, Keyboard.Email);
			// Only the password field passes true for the third argument, and it uses the default
			// keyboard.
			var password = EntryTextField("Password", "Password", true);
			var lastname = EntryTextField("Name your mob", "LastName", false, Keyboard.Create(KeyboardFlags.None));

			Label banner = new Label { 
				FontSize = FontSize.Small,
				Text = "If you were invited to join a mob, \njust enter your name here.",
				TextColor = Colours.LightGreyLine,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				XAlign = TextAlignment.Center
			};

			next.Clicked += (sender, e) => {
				// Only the first focused entry in this order is unfocused; if none has focus,
				// nothing happens.
				if(firstname.IsFocused)
					firstname.Unfocus();
				else if(email.IsFocused)
					email.Unfocus();
				else if(password.IsFocused)
					password.Unfocus();
				else if(lastname.IsFocused)
					lastname.Unfocus();
			};

			var scrollview = new ScrollView() {
				Content = new StackLayout() {
					VerticalOptions = LayoutOptions.FillAndExpand,
					Padding = 30,
					Spacing = 0,
					Children = {
						firstname, GreyLineWithEntryText(), Spacer(20),
						email, GreyLineWithEntryText(), Spacer(20),
						password, GreyLineWithEntryText(), Spacer(50),
						lastname, GreyLineWithEntryText(), Spacer(20),
						banner,
						Spacer(20),
						new StackLayout() {
							Padding = new Thickness(20, 0),
							Children = {
								message
							}
						}
					}
				}
			};

			// The scroll area starts under the header and fills the rest: on a 600-high page with
			// a 60-high header it sits at y = 60 with height 540.
			layout.Children.Add (scrollview,
				Constraint.RelativeToParent(p => 0),
				Constraint.RelativeToParent(p => header.Height),
				Constraint.RelativeToParent(p => p.Width),
				Constraint.RelativeToParent(p => p.Height - header.Height));

			layout.UpdateConstraints (scrollview);

			Content = layout;
		}
	}
}
