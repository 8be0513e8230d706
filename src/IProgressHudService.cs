/*
 * Shows a progress indicator with a message, and hides it.
 */
namespace MimeTro.Core {
    public interface IProgressHudService {
        void Show(string message);
        void Hide();
    }
}
