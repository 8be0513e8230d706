/*
 * Backs the add-note popup. It holds the entered Title and Content, and turns the owner's confirm
 * and cancel callbacks into bindable commands. The owner then reads Title itself when confirm
 * fires.
 */
using System;

using Xamarin.Forms;

namespace MimeTro.Core
{
    public class AddNoteViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        public AddNoteViewModel(Action onAddNote, Action onCancel)
        {
            OnAddNote = onAddNote;
            OnCancel = onCancel;

            // The commands wrap the delegates as they were at construction, so assigning OnAddNote
            // or OnCancel later does not change what the commands run.
            AddNoteCommand = StraightJacket.PrimaryUIAction(OnAddNote);
            CancelNoteCommand = StraightJacket.PrimaryUIAction(OnCancel);
        }

        public Command AddNoteCommand { get; set; }

        public Command CancelNoteCommand { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public Action OnAddNote { get; set; }

        public Action OnCancel { get; set; }
    }
}
