/// <summary>
/// A value with a display label.
/// </summary>
internal class DisplayValue
{
    private readonly string stringString;
    private readonly string value;

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayValue"/> class.
    /// </summary>
    /// <param name="valueString">The value string.</param>
    /// <param name="value">The value.</param>
    public DisplayValue(string valueString, string value = null)
    {
        this.stringString = valueString;
        // When no second argument is given, Label falls back to valueString, so both properties
        // return the same text.
        this.value = value ?? valueString;
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    public string Value => this.stringString;

    /// <summary>
    /// Gets the label.
    /// </summary>
    public string Label => this.value;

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
