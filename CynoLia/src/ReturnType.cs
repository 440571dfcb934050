/// <summary>
/// Return-key kinds, declared outside any namespace so global:: can reach them.
/// </summary>
public enum ReturnType {
    Go,
    Next,
    Done,
    Send,
    Search
}
