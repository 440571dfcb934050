/*
 * Lists the queue, sending and error states a status report can carry.
 */
namespace CynoLia.Client {
    public enum Status {
        ErrorQueued,
        None,
        Queued,
        Sending,
        Sent,
        Skipped,
        Unknown
    }
}
