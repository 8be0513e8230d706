/*
 * Builds the form page for adding a parent, child or pet, with a save toolbar button and a bound
 * status message over the table. The constructor sets up the shared table, toolbar and message;
 * the table stays empty until Configure picks a set of entry cells for the given user type. Only
 * the parent form creates a hint bubble. OnAppearing fades that hint in and wires a single tap
 * that fades it out again.
 */
using System;

using Xamarin.Forms;


namespace MimeTro.Core
{
	public class AddMobUserPage : BaseView<AddMobUserViewModel>
	{
		readonly TableView tableView;
		readonly RelativeLayout layout;
		/// <summary>
		/// Stays null unless the parent form was configured, which is why OnAppearing checks it
		/// before use.
		/// </summary>
		RelativeLayout hintLayout;

		public override string ID
		{ 
			get { return "ourmob.add"; }
		}

		public AddMobUserPage()
		{
			Title = "Add Child";

			tableView = new TableView
			{
				Intent = TableIntent.Form,
				HasUnevenRows = true
			};


			var toolbarItem = new ToolbarItem();
			toolbarItem.Icon = "save.png";
			// The save icon runs the view model's AddUser command through a binding, so the page
			// never calls save itself.
			toolbarItem.SetBinding(MenuItem.CommandProperty, new Binding(nameof(ViewModel.AddUser)));
			ToolbarItems.Add(toolbarItem); 

			layout = new RelativeLayout();
			layout.Children.Add(tableView,
	                            Constraint.Constant(0),
								Constraint.Constant(0),
	                            p => p.Width,
								p => p.Height);


			// Both text and colour are bound, so the view model chooses the message and its
			// colour, for example to mark an error.
			var messageLabel = new Label
			{
				InputTransparent = true,
				FontSize = FontSize.SmallMedium,
				TextColor = Colours.DarkText,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				LineBreakMode = LineBreakMode.WordWrap,
				XAlign = TextAlignment.Center
			};
			messageLabel.SetBinding(Label.TextProperty, nameof(ViewModel.MessageText));
			messageLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(ViewModel.MessageColour)));

			var messageStack = new StackLayout
			{
				Children = 
				{
					messageLabel
				},
				InputTransparent = true,
				Padding = 30,
				Spacing = 0
			};

			// The message sits a quarter of the way down the page at full width; being
			// input-transparent, it lets taps reach the table cells beneath it.
			layout.Children.Add(messageStack, p => 0,
								 p => p.Height * 0.25, 
								 p => p.Width);


			Content = layout;
		}

		public void Configure(UserType userType)
		{
			// There is no default case, so a user type not listed here leaves the table and title
			// unchanged.
			switch(userType)
			{
				case UserType.Parent:
					ConfigureTableForParent();
					break;

				case UserType.Children:
					ConfigureTableForChildren();
					break;

				case UserType.Pet:
					ConfigureTableForPet();
					break;
			}
		}

		protected void ConfigureTableForParent()
		{
			Title = "Invite Adult";

			tableView.Root = new TableRoot 
			{
				new TableSection("")
				{
					EntryCellText("Email Address", nameof(ViewModel.Email), Keyboard.Email)
				},
			};

			// setup hint layout and place it in the main layout
			hintLayout = OnboardingHintLayout(nameof(ViewModel.HintText), nameof(ViewModel.ShowHint), false);

			// The hint is right-aligned 10 units from the edge by subtracting its own width; with
			// a page width of 400 and a hint width of 200, x is 400 - 200 - 10 = 190, at a fixed y
			// of 80 and height of 130.
			layout.Children.Add(hintLayout,
								p => p.Width - hintLayout.Width - 10, 
								p => 80,
								p => p.Width * 0.5, 
								p => 130);
			layout.UpdateConstraints(hintLayout);
		}

		protected void ConfigureTableForChildren()
		{
			Title = "Add Child";

			tableView.Root = new TableRoot 
			{
				new TableSection("")
				{
					EntryCellText("First Name", nameof(ViewModel.FirstName), Keyboard.Default),
					EntryCellText("Username", nameof(ViewModel.Username), Keyboard.Email),
					EntryCellText("Password", nameof(ViewModel.Password), Keyboard.Email, isPassword:true)


				},
			};
		}

		protected void ConfigureTableForPet()
		{
			Title = "Add Pet";

			tableView.Root = new TableRoot 
			{
				new TableSection("")
				{
					// The pet name is stored in the same FirstName property that the child form
					// uses.
					EntryCellText("Pet Name", nameof(ViewModel.FirstName), Keyboard.Default),
					EditorCellText("Favourite Things", nameof(ViewModel.Favourites)),
					EditorCellText("What we love about our pet", nameof(ViewModel.WhatWeLove))
				},
			};
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// The hint only animates when the view model asks for it, the page is in parent mode
			// and the hint layout has been built.
			if(ViewModel.ShowHint && ViewModel.UserType == UserType.Parent && hintLayout != null)
			{
				if(hintLayout.GestureRecognizers.None()) // only add this event gesture once
				{
					hintLayout.GestureRecognizers.Add(new TapGestureRecognizer
					{
						NumberOfTapsRequired = 1,
						Command = StraightJacket.PrimaryUIAction(async () =>
						{
							// A tap only fades the hint to fully transparent over 250 ms; it stays
							// in the layout.
							await hintLayout.FadeTo(0, 250u);
						})
					});
				}
				// The fade-in runs on every appearance, so a hint dismissed earlier shows again
				// when the page returns.
				await hintLayout.FadeTo(1, 250u);
			}
		}
	}
}
