/// <summary>
/// A value with a display label.
/// </summary>
internal class DisplayValue
{
    private readonly string value;
    private readonly string label;

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayValue"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="label">The label.</param>
    public DisplayValue(string value, string label = null)
    {
        this.value = value;
        // When no second argument is given, Label falls back to value, so both properties
        // return the same text.
        this.label = label ?? value;
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public string Value => this.value;

    /// <summary>
    /// Gets the label.
    /// </summary>
    public string Label => this.label;

    /// <summary>
    /// Converts this object to a string representation.
    /// </summary>
    /// <returns>
    /// A string that represents this object.
    /// </returns>
    public override string ToString()
    {
        // Controls display Label, not Value.
        return this.Label;
    }
}
