/*
 * Backs the picture-caption popup. It holds the picked image and the typed caption, and turns the
 * owner's confirm and cancel callbacks into commands; the command names match the note popup's.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

namespace MimeTro.Core
{
    public class AddPictureViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        public AddPictureViewModel(Action onAddNote, Action onCancel)
        {
            OnAddNote = onAddNote;
            OnCancel = onCancel;

            AddNoteCommand = StraightJacket.PrimaryUIAction(OnAddNote);
            CancelNoteCommand = StraightJacket.PrimaryUIAction(OnCancel);
        }

        public ICommand AddNoteCommand { get; set; }

        public ICommand CancelNoteCommand { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// Set by FridgeViewModel once the picture is chosen; OnConfirmNewPicture later reads its
        /// stream to get the bytes it uploads.
        /// </summary>
        public StreamImageSource SelectedPicture { get; set; }

        public Action OnAddNote { get; set; }

        public Action OnCancel { get; set; }
    }
}
