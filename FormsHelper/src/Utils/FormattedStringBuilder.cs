/*
 * Accumulates styled spans into one FormattedString through chainable append calls. Each span
 * starts from the builder's font size and text color, which individual appends may override.
 */
using Xamarin.Forms;

namespace FormsHelper.Utils
{
  public class FormattedStringBuilder
  {
    FormattedString _output;
    double _fontSize;
    Color _textColor;

    public FormattedStringBuilder()
    {
      _output = new FormattedString();
    }

    /// <summary>
    /// With the parameterless constructor the base font size stays 0 and the base color is a
    /// default-constructed Color.
    /// </summary>
    public FormattedStringBuilder(double fontSize, Color textColor) : this()
    {
      _fontSize = fontSize;
      _textColor = textColor;
    }

    /// <summary>
    /// A call with only text binds here, since C# prefers the overload that needs no default
    /// arguments, so the builder's color is kept.
    /// </summary>
    public FormattedStringBuilder AppendNormalText(string text)
    {
      var span = CreateBasicTextSpan();

      span.Text = text;
      _output.Spans.Add(span);

      return this;
    }

    public FormattedStringBuilder AppendNormalText(string text, Color color = new Color())
    {
      var span = CreateBasicTextSpan();

      span.TextColor = color;
      span.Text = text;
      _output.Spans.Add(span);

      return this;
    }

    public FormattedStringBuilder AppendNormalText(string text, TextDecorations textDecorations, Color color = new Color())
    {
      var span = CreateBasicTextSpan();

      span.TextDecorations = textDecorations;
      span.TextColor = color;
      span.Text = text;
      _output.Spans.Add(span);

      return this;
    }

    /// <summary>
    /// Bold, italic and the decorated overloads always overwrite the span color. Omitting color
    /// therefore replaces the builder's color with a default-constructed Color rather than keeping
    /// it.
    /// </summary>
    public FormattedStringBuilder AppendBoldText(string text, Color color = new Color())
    {
      var span = CreateBasicTextSpan();

      span.FontAttributes = FontAttributes.Bold;
      span.TextColor = color;
      span.Text = text;
      _output.Spans.Add(span);

      return this;
    }

    public FormattedStringBuilder AppendBoldText(string text, double fontSize, Color color = new Color())
    {
      var span = CreateBasicTextSpan();

      span.FontAttributes = FontAttributes.Bold;
      span.TextColor = color;
      span.Text = text;
      span.FontSize = fontSize;
      _output.Spans.Add(span);

      return this;
    }

    public FormattedStringBuilder AppendItalicText(string text, Color color = new Color())
    {
      var span = CreateBasicTextSpan();

      span.FontAttributes = FontAttributes.Italic;
      span.TextColor = color;
      span.Text = text;
      _output.Spans.Add(span);

      return this;
    }

    /// <summary>
    /// Returns the same instance each time, so appending after Build also changes a FormattedString
    /// already handed out.
    /// </summary>
    public FormattedString Build()
    {
      return _output;
    }

    private Span CreateBasicTextSpan()
    {
      return new Span
      {
        FontSize = _fontSize,
        TextColor = _textColor
      };
    }
  }
}
