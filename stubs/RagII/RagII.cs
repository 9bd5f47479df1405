// Stand-in for the game client, which can't be had here: a window that shows the arguments it was
// started with and stays open until it is closed.
using System;
using System.Drawing;
using System.Windows.Forms;

internal static class RagII
{
    [STAThread]
    private static void Main(string[] args)
    {
        var form = new Form { Text = "RagII", ClientSize = new Size(480, 240) };
        form.Controls.Add(new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            Dock = DockStyle.Fill,
            Text = string.Join(Environment.NewLine, args),
        });
        Application.Run(form);
    }
}
