/*
 * Borderless, screen-centered form that shows only the updating image.
 */
using System.Windows.Forms;

public partial class UpdateSplashScreen : Form
{
    public UpdateSplashScreen()
    {
        InitializeComponent();
	}
}
