/*
 * Builds the form for adding or editing a conversation: a Title section holding the subject cell
 * and, for new topics, a message editor, plus a Participants section with one switch per member.
 * The page is constructed first, then Configure(bool) settles the title and message cell. The
 * participant switches are built in ConfigureAvatars, which runs when the binding context changes
 * because it reads the view model. The save toolbar item runs the view model's AddTopic command. A
 * translucent busy overlay bound to IsBusy covers the table while work is in progress.
 */
using System.Linq;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class EditTopicPage : BaseView<EditTopicViewModel>
    {
        readonly TableView tableView;

        /// <summary>
        /// Master switch: turning it on removes the individual member switches from the
        /// Participants section, and turning it off puts them back.
        /// </summary>
        AvatarSwitchCell switchAllAvatars;
        /// <summary>
        /// The member cells are kept in this list even while hidden, so re-adding them restores the
        /// same cells with their current toggle state.
        /// </summary>
        System.Collections.Generic.List<Cell> switchAvatars;

        BaseCustomViewCell subjectCell;
        /// <summary>
        /// Stays null unless Configure(true) runs, which is why the save handler checks it before
        /// unfocusing.
        /// </summary>
        BaseCustomViewCell messageCell;

        public override string ID { get { return "topics.edit"; } }

        public EditTopicPage()
        {
            Title = "Add Conversation";

            // Created before the table so the same reference can sit in the Title section and be
            // unfocused by the save handler.
            subjectCell = EntryCellText("Subject", "Subject");

            tableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
                    new TableSection("Title")
                    {
                        subjectCell
                    }
                }
            };

            // Overlay at 80% white opacity stretched over the whole page; its visibility follows
            // IsBusy so the form is covered during work.
            RelativeLayout busyLayout = new RelativeLayout
            {
                BackgroundColor = Color.White.MultiplyAlpha(0.8f),
                IsVisible = false
            };
            busyLayout.SetBinding(RelativeLayout.IsVisibleProperty, "IsBusy");

            ActivityIndicator activity = new ActivityIndicator
            {
                IsRunning = true
            };
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            // Centres the spinner: x = (parent width - spinner width) * 0.5, so a 400-wide parent
            // and a 40-wide spinner give x = 180.
            busyLayout.Children.Add(
                activity,
                Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5),
                Constraint.RelativeToParent(p => (p.Height - activity.Height) * 0.5)
            );

            ToolbarItem save = new ToolbarItem
            {
                Icon = "save.png"
            };
            save.SetBinding(MenuItem.CommandProperty, "AddTopic");
            save.Clicked += (sender, e) =>
            {
                subjectCell.Unfocus();
                if (messageCell != null)
                {
                    messageCell.Unfocus();
                }
                // Moving focus to the table leaves no text cell focused after saving.
                tableView.Focus();
            };

            ToolbarItems.Add(save);

            // A RelativeLayout draws its children in the order they are added, so the table is at
            // the bottom, the busy overlay covers it, and the profanity layout sits on top.
            RelativeLayout rel = new RelativeLayout();
            rel.Children.Add(
                tableView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height)
            );
            rel.Children.Add(
                busyLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height)
            );
            // Only the width is constrained; the height comes from the view's own size.
            rel.Children.Add(
                ProfanityLayout(),
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width)
            );

            Content = rel;
        }

        /// <summary>
        /// Must be called after construction; only a new topic gets the message editor, while
        /// editing changes just the title.
        /// </summary>
        public void Configure(bool isNewTopic)
        {
            Title = isNewTopic ? "Add Conversation" : "Edit Conversation";

            if (isNewTopic)
            {
                messageCell = EditorCellText("Message", "Message");
                // First() is the Title section, so the editor appears below the subject.
                tableView.Root.First().Add(messageCell);
            }
        }

        /// <summary>
        /// ViewModel is usable only once a binding context exists, so the participant cells are
        /// built here rather than in the constructor.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ConfigureAvatars();
        }

        /// <summary>
        /// Appends Participants as Root[1]; the toggle handler and the final add rely on Title
        /// being the only section before it.
        /// </summary>
        protected void ConfigureAvatars()
        {
            switchAllAvatars = new AvatarSwitchCell("All", null, Color.White, ViewModel.AllMembers);
            switchAllAvatars.Toggled += (sender, e) =>
            {
                // When the switch is on, every cell after index 0 (the All switch) is removed;
                // with All plus 3 members the count is 4, and RemoveAt(1) runs three times,
                // leaving 1.
                if (e.Value)
                {
                    if (tableView.Root[1].Count > 1)
                    {
                        while (tableView.Root[1].Count > 1)
                        {
                            tableView.Root[1].RemoveAt(1);
                        }
                    }
                }
                else
                {
                    // Re-adds the member cells only when the section holds just the All switch, so
                    // they are never added twice.
                    if (tableView.Root[1].Count == 1)
                    {
                        tableView.Root[1].Add(switchAvatars);
                    }
                }
                // The view model is updated after the table has been rearranged.
                ViewModel.ToggleAllMembers(e.Value);
            };

            tableView.Root.Add(new TableSection("Participants") { switchAllAvatars });

            switchAvatars = new System.Collections.Generic.List<Cell>();
            // Takes the values of Members into a list and builds one switch per member.
            foreach (var user in ViewModel.Members.Select(x => x.Value).ToList())
            {
                // A member starts switched on when their UserID is already a key in Participants.
                var toggle = ViewModel.Participants.ContainsKey(user.UserID);

                AvatarSwitchCell switchAvatar = new AvatarSwitchCell(user.FirstName, user.AvatarUri, user.BorderColour, toggle);
                switchAvatar.Toggled += (sender, e) =>
                {
                    ViewModel.ToggleUser(user.UserID, e.Value);
                };

                switchAvatars.Add(switchAvatar);
            }

            // Member switches are shown only when "All" is off, matching the state the toggle
            // handler keeps.
            if (!ViewModel.AllMembers)
            {
                tableView.Root[1].Add(switchAvatars);
            }
        }
    }
}
