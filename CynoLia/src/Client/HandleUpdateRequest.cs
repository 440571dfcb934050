/*
 * Data object holding the single handle string sent in a handle update request.
 */
namespace CynoLia.Client {
    public class HandleUpdateRequest {
        public string Handle { get; set; }
    }
}
