/// <summary>
/// A percentage.
/// </summary>
internal class ProgressPercent
{
    private readonly int progressValue;
    private readonly string progressString;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressPercent"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="label">The label.</param>
    public ProgressPercent(int value, string label = null)
    {
        this.progressValue = value;
        // Without an explicit label the text is the number with a percent sign, e.g. 42 gives
        // "42%".
        this.progressString = label ?? value + "%";
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public int Value => this.progressValue;

    /// <summary>
    /// Gets the label.
    /// </summary>
    public string Label => this.progressString;

    /// <summary>
    /// Converts this object to a string representation.
    /// </summary>
    /// <returns>
    /// A string that represents this object.
    /// </returns>
    public override string ToString()
    {
        // List and combo controls show this text.
        return this.Label;
    }
}
