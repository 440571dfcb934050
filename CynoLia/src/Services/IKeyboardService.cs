/*
 * Service contract with one method that hides the on-screen keyboard.
 */
namespace CynoLia.Services {
    public interface IKeyboardService {
        void HideKeyboard();
    }
}
