/*
 * Service contract that exposes the screen height as a double.
 */
namespace CynoLia.Services {
    public interface IScreenService {
        double Height { get; }
    }
}
