/// <summary>
/// Lets callers open or close an implementing view through a single boolean.
/// </summary>
public interface ITerminalView {
    public void SetOpen(bool open);
}
