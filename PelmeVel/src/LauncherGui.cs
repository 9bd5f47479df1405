/*
 * Three Windows Forms controls for a skinned window. ImageButton swaps its background among
 * normal, hover, pressed and disabled images as focus, mouse and enabled state change. The normal
 * image is the one given through BackgroundImage, and every internal swap writes
 * base.BackgroundImage so that the remembered normal image is kept. ImageProgressBar paints itself
 * from a back image stretched over the control, a fill image cut to the share of the width given
 * by value over maximum, and outlined centered text. NoTabKeyTabControl is a TabControl that drops
 * Ctrl+Tab and answers one window message itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;

[DesignerCategory("")]
public class ImageButton : Button
{
	/// <summary>
	/// Resting image, set only through the BackgroundImage setter and put back on focus loss, mouse
	/// leave and re-enable.
	/// </summary>
	private Image _normalImage;
	public override Image BackgroundImage
	{
		get { return base.BackgroundImage; }
		set
		{
			// An outside assignment both records the resting image and shows it at once; the state
			// swaps below bypass this setter so they never overwrite it.
			_normalImage = value;
			base.BackgroundImage = value;
		}
	}

	/// <summary>
	/// None of these three images is required; if one is null, that state shows no background image
	/// at all.
	/// </summary>
	private Image _hoverImage;
	private Image _pressImage;
	private Image _disabledImage;

	public Image GetHoverImage()
	{
		return _hoverImage;
	}

	public void SetHoverImage(Image value)
	{
		_hoverImage = value;
	}

	public Image GetPressImage()
	{
		return _pressImage;
	}

	public void SetPressImage(Image value)
	{
		_pressImage = value;
	}

	public Image GetDisabledImage()
	{
		return _disabledImage;
	}

	public void SetDisabledImage(Image value)
	{
		_disabledImage = value;
	}

	/// <summary>
	/// Returning false keeps the focus rectangle from being drawn over the images.
	/// </summary>
	protected override bool ShowFocusCues { get { return false; } }

	public ImageButton()
		: base()
	{
		FlatStyle = FlatStyle.Flat;
		FlatAppearance.BorderSize = 0;
		// Alpha 0 makes the flat border colour fully transparent.
		FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
		Margin = new Padding(0);
		UseVisualStyleBackColor = true;
	}


	/// <summary>
	/// Keyboard focus shows the hover image, so tabbing to the button highlights it like the mouse
	/// does; a disabled button keeps its disabled image.
	/// </summary>
	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		if (Enabled)
		{
			base.BackgroundImage = GetHoverImage();
		}
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		if (Enabled)
		{
			base.BackgroundImage = _normalImage;
		}
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		base.OnMouseEnter(e);
		if (Enabled)
		{
			base.BackgroundImage = GetHoverImage();
		}
	}

	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		if (Enabled)
		{
			base.BackgroundImage = _normalImage;
		}
	}

	/// <summary>
	/// Image that was showing when the press began, restored on mouse up; because the getter
	/// returns whatever the base shows, this is the hover image if the mouse entered first.
	/// </summary>
	private Image _clickImageSwap;
	protected override void OnMouseDown(MouseEventArgs mevent)
	{
		base.OnMouseDown(mevent);
		if (Enabled)
		{
			_clickImageSwap = BackgroundImage;
			base.BackgroundImage = GetPressImage();
		}
	}

	protected override void OnMouseUp(MouseEventArgs mevent)
	{
		base.OnMouseUp(mevent);
		if (Enabled)
		{
			base.BackgroundImage = _clickImageSwap;
		}
	}

	protected override void OnEnabledChanged(EventArgs e)
	{
		base.OnEnabledChanged(e);
		if (!Enabled)
		{
			base.BackgroundImage = GetDisabledImage();
		}
		else
		{
			// Re-enabling a button that never had a normal image leaves the disabled image showing
			// rather than clearing it.
			if (_normalImage != null)
			{
				base.BackgroundImage = _normalImage;
			}
		}
	}

	/// <summary>
	/// Re-applies the disabled image when visibility changes, so a button disabled before it was
	/// shown still looks disabled.
	/// </summary>
	protected override void OnVisibleChanged(EventArgs e)
	{
		base.OnVisibleChanged(e);
		if (!Enabled)
		{
			base.BackgroundImage = GetDisabledImage();
		}
	}
}

[DesignerCategory("")]
public class ImageProgressBar : Control
{
	private int _maximum = 100;
	public int GetMaximum()
	{
		return _maximum;
	}

	/// <summary>
	/// Negative maxima become 0, and minimum and value are pulled down to fit: with minimum 10 and
	/// value 50, SetMaximum(20) leaves minimum 10 and value 20. Refresh repaints at once.
	/// </summary>
	public void SetMaximum(int value)
	{
		if (value < 0)
		{
			value = 0;
		}
		_maximum = value;
		// make sure minumum and value do not exceed maximum
		_minimum = Math.Min(_minimum, _maximum);
		_value = Math.Min(_value, _maximum);
		// repaint
		Refresh();
	}

	private int _minimum = 0;
	public int GetMinimum()
	{
		return _minimum;
	}

	/// <summary>
	/// Mirror of SetMaximum: a raised minimum lifts maximum and value, e.g. maximum 5 and
	/// SetMinimum(8) gives maximum 8 and a value of at least 8.
	/// </summary>
	public void SetMinimum(int value)
	{
		if (value < 0)
		{
			value = 0;
		}
		_minimum = value;
		// make sure maximum and value do not subceed minumum
		_maximum = Math.Max(_maximum, _minimum);
		_value = Math.Max(_value, _minimum);
		// repaint
		Refresh();
	}

	private int _value = 0;
	public int GetValue()
	{
		return _value;
	}

	/// <summary>
	/// Clamps into the minimum to maximum range: with 0 to 100, SetValue(150) stores 100 and
	/// SetValue(-5) stores 0.
	/// </summary>
	public void SetValue(int value)
	{
		// make sure value it between minimum and maximum
		value = Math.Min(value, _maximum);
		value = Math.Max(value, _minimum);
		_value = value;
		// repaint
		Refresh();
	}

	private Image _backImage;
	public Image GetBackImage()
	{
		return _backImage;
	}

	/// <summary>
	/// Setting an image does not repaint; OnPaint builds texture brushes from both the back and the
	/// fill image, so both are needed before the control first paints.
	/// </summary>
	public void SetBackImage(Image value)
	{
		_backImage = value;
	}

	private Image _fillImage;
	public Image GetFillImage()
	{
		return _fillImage;
	}

	public void SetFillImage(Image value)
	{
		_fillImage = value;
	}

	public override string Text
	{
		get
		{
			return _text;
		}
		set
		{
			_text = value;
			// Invalidate(true) also marks child controls; unlike the numeric setters this repaints
			// later, not at once.
			Invalidate(true);
		}
	}

	private Color _textColor;
	private Color _textOutlineColor;
	private Font _textFont;
	private Brush _textBrush;
	private Brush _outlineBrush;
	// Empty rather than null: Mono's X11 backend reads Text as the caption when it creates the handle.
	private string _text = string.Empty;

	public Font GetTextFont()
	{
		return _textFont;
	}

	public void SetTextFont(Font value)
	{
		_textFont = value;
	}

	public Color GetForeColor()
	{
		return _textColor;
	}

	public void SetForeColor(Color value)
	{
		_textColor = value;
		// The colour setters keep a ready brush so OnPaint does not create one for each string it
		// draws.
		_textBrush = new SolidBrush(value);
	}

	public Color GetTextOutlineColor()
	{
		return _textOutlineColor;
	}

	public void SetTextOutlineColor(Color value)
	{
		_textOutlineColor = value;
		_outlineBrush = new SolidBrush(value);
	}

	public ImageProgressBar()
		: base()
	{
		// UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint, and double
		// buffering composes it off-screen first.
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		SetForeColor(Color.White);
		SetTextOutlineColor(Color.Black);
		SetTextFont(Control.DefaultFont);

		Margin = new Padding(0);
		Padding = new Padding(0);
	}

	/// <summary>
	/// sets the progress
	/// </summary>
	/// <param name="text">the text drawn on the bar</param>
	/// <param name="val">can be used to directly set the value (otherwise use SetValue)</param>		
	public void SetText(string text = null, int val = 0)
	{
		// val defaults to 0, which SetValue clamps up to the minimum, so calling with text alone
		// also resets the progress.
		Text = text;
		SetValue(val);
	}

	/// <summary>
	/// Left empty because OnPaint covers the whole client area with the back image.
	/// </summary>
	protected override void OnPaintBackground(PaintEventArgs args)
	{
	}

	protected override void OnPaint(PaintEventArgs args)
	{
		TextureBrush backBrush = new TextureBrush(_backImage);
		// Scaling by control size over image size stretches one copy of the image across the
		// control instead of tiling it.
		backBrush.ScaleTransform((float)ClientRectangle.Width / _backImage.Width, (float)ClientRectangle.Height / _backImage.Height);
		args.Graphics.FillRectangle(backBrush, ClientRectangle);
		backBrush.Dispose();

		Rectangle progressBar = ClientRectangle;
		// Multiplies before dividing to keep integer precision: width 200, value 30 and maximum
		// 100 give 6000 / 100 = 60 pixels; a maximum of 0 gives no fill.
		progressBar.Width = GetMaximum() > 0 ? (progressBar.Width * GetValue() / GetMaximum()) : 0;

		TextureBrush fillBrush = new TextureBrush(_fillImage);
		// The fill texture is scaled to the whole control, not to the filled part, so a growing
		// slice of an unchanged image is revealed.
		fillBrush.ScaleTransform((float)ClientRectangle.Width / _fillImage.Width, (float)ClientRectangle.Height / _fillImage.Height);
		args.Graphics.FillRectangle(fillBrush, progressBar);
		fillBrush.Dispose();

		// draw the text centered with offset;
		if (Text != null)
		{
			SizeF textSize = args.Graphics.MeasureString(Text, GetTextFont());
			// Centers the text: with width 200, no padding and text 50 wide, X is 100 - 25 = 75.
			Point textLocation = new Point(Convert.ToInt32((ClientRectangle.Width - Padding.Right + Padding.Left) / 2f - (textSize.Width / 2)), Convert.ToInt32((ClientRectangle.Height - Padding.Bottom + Padding.Top) / 2f - (textSize.Height / 2)));

			// outline
			args.Graphics.DrawString(Text, GetTextFont(), _outlineBrush, textLocation.X - 1, textLocation.Y - 1);
			args.Graphics.DrawString(Text, GetTextFont(), _outlineBrush, textLocation.X + 1, textLocation.Y - 1);
			args.Graphics.DrawString(Text, GetTextFont(), _outlineBrush, textLocation.X - 1, textLocation.Y + 1);
			args.Graphics.DrawString(Text, GetTextFont(), _outlineBrush, textLocation.X + 1, textLocation.Y + 1);

			// Drawn last, over four copies in the outline colour shifted one pixel diagonally,
			// which leave a one-pixel rim around the glyphs.
			args.Graphics.DrawString(Text, GetTextFont(), _textBrush, textLocation);
		}
	}
}

[DesignerCategory("")]
public class NoTabKeyTabControl : TabControl
{
	protected override void WndProc(ref Message m)
	{
		// Outside the designer, messages with this number get a result of 1 and never reach the
		// base TabControl.
		if (m.Msg == 0x1328 && !DesignMode)
			m.Result = new IntPtr(1);
		else
			base.WndProc(ref m);
	}

	protected override void OnKeyDown(KeyEventArgs ke)
	{
		// Ctrl+Tab is dropped here, before the base class can use it to switch tabs.
		if (ke.Control && ke.KeyCode == Keys.Tab)
			return;
		base.OnKeyDown(ke);
	}
}
