namespace WhisperUI;

/// <summary>A page with a scrolling view that can be scrolled to a position.</summary>
public interface IHaveScrollerView
{
    void Goto(double verticalPosition);
}
