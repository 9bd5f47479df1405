/*
 * Shows a modal dialog that asks for a username and password. Callers read the two public text
 * boxes after ShowDialog returns. The confirm button returns OK and is the AcceptButton, so Enter
 * confirms; the cancel button returns Cancel and is the CancelButton, so Escape cancels.
 */
using System.Windows.Forms;

public class CredentialsRequestDialog : Form
{
	private TableLayoutPanel tableLayoutPanel1;
	private FlowLayoutPanel flowLayoutPanel1;
	private Label UsernameLabel;
	private Label PasswordLabel;
	public TextBox usernameTextBox;
	public TextBox passwordTextBox;
	private Button CancelButton;
	private Button ConfirmButton;
	private Label HelpTextLabel;
	private System.ComponentModel.IContainer components = null;

	public CredentialsRequestDialog()
	{
		InitializeComponent();
		Text = CredentialsRequestDialogResources.Title;
		// Button and label texts come from the resource class and replace whatever ApplyResources
		// set.
		ConfirmButton.Text = CredentialsRequestDialogResources.ConfirmButtonText;
		CancelButton.Text = CredentialsRequestDialogResources.CancelButtonText;
		HelpTextLabel.Text = CredentialsRequestDialogResources.HelpTextLabelText;
		PasswordLabel.Text = CredentialsRequestDialogResources.PasswordLabelText;
		UsernameLabel.Text = CredentialsRequestDialogResources.UsernameLabelText;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsRequestDialog));
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		this.CancelButton = new System.Windows.Forms.Button();
		this.ConfirmButton = new System.Windows.Forms.Button();
		this.usernameTextBox = new System.Windows.Forms.TextBox();
		this.passwordTextBox = new System.Windows.Forms.TextBox();
		this.UsernameLabel = new System.Windows.Forms.Label();
		this.PasswordLabel = new System.Windows.Forms.Label();
		this.HelpTextLabel = new System.Windows.Forms.Label();
		this.tableLayoutPanel1.SuspendLayout();
		this.flowLayoutPanel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanel1
		// 
		resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
		this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 3);
		this.tableLayoutPanel1.Controls.Add(this.usernameTextBox, 1, 1);
		this.tableLayoutPanel1.Controls.Add(this.passwordTextBox, 1, 2);
		this.tableLayoutPanel1.Controls.Add(this.UsernameLabel, 0, 1);
		this.tableLayoutPanel1.Controls.Add(this.PasswordLabel, 0, 2);
		this.tableLayoutPanel1.Controls.Add(this.HelpTextLabel, 0, 0);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		// 
		// flowLayoutPanel1
		// 
		this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 2);
		this.flowLayoutPanel1.Controls.Add(this.CancelButton);
		this.flowLayoutPanel1.Controls.Add(this.ConfirmButton);
		resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
		this.flowLayoutPanel1.Name = "flowLayoutPanel1";
		// 
		// CancelButton
		// 
		this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		resources.ApplyResources(this.CancelButton, "CancelButton");
		this.CancelButton.Name = "CancelButton";
		this.CancelButton.TabStop = false;
		this.CancelButton.UseVisualStyleBackColor = true;
		// 
		// ConfirmButton
		// 
		this.ConfirmButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		resources.ApplyResources(this.ConfirmButton, "ConfirmButton");
		this.ConfirmButton.Name = "ConfirmButton";
		this.ConfirmButton.TabStop = false;
		this.ConfirmButton.UseVisualStyleBackColor = true;
		// 
		// usernameTextBox
		// 
		resources.ApplyResources(this.usernameTextBox, "UsernameTextBox");
		this.usernameTextBox.Name = "UsernameTextBox";
		// 
		// passwordTextBox
		// 
		resources.ApplyResources(this.passwordTextBox, "PasswordTextBox");
		this.passwordTextBox.Name = "PasswordTextBox";
		// 
		// UsernameLabel
		// 
		resources.ApplyResources(this.UsernameLabel, "UsernameLabel");
		this.UsernameLabel.Name = "UsernameLabel";
		// 
		// PasswordLabel
		// 
		resources.ApplyResources(this.PasswordLabel, "PasswordLabel");
		this.PasswordLabel.Name = "PasswordLabel";
		// 
		// HelpTextLabel
		// 
		resources.ApplyResources(this.HelpTextLabel, "HelpTextLabel");
		this.tableLayoutPanel1.SetColumnSpan(this.HelpTextLabel, 2);
		this.HelpTextLabel.Name = "HelpTextLabel";
		// 
		// CredentialsRequestDialog
		// 
		this.AcceptButton = this.ConfirmButton;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		base.CancelButton = this.CancelButton;
		this.Controls.Add(this.tableLayoutPanel1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "CredentialsRequestDialog";
		this.ShowIcon = false;
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.flowLayoutPanel1.ResumeLayout(false);
		this.ResumeLayout(false);
	}
}
