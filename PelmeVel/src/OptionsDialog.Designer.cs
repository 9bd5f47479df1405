partial class OptionsDialog
{
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog));
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.InstallationPathLabel = new System.Windows.Forms.Label();
		this.SkinComboBox = new System.Windows.Forms.ComboBox();
		this.UISkinLabel = new System.Windows.Forms.Label();
		this.LanguageComboBox = new System.Windows.Forms.ComboBox();
		this.GameLanguageLabel = new System.Windows.Forms.Label();
		this.InstallationPathTextBox = new System.Windows.Forms.TextBox();
		this.SafeModeCheckBox = new System.Windows.Forms.CheckBox();
		this.TranslationProgressPictureBox = new System.Windows.Forms.PictureBox();
		this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
		this.CancelButton = new System.Windows.Forms.Button();
		this.ConfirmButton = new System.Windows.Forms.Button();
		this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
		this.helpButton = new System.Windows.Forms.Button();
		this.UIScalingLabel = new System.Windows.Forms.Label();
		this.UIScalingComboBox = new System.Windows.Forms.ComboBox();
		this.toolTip = new System.Windows.Forms.ToolTip(this.components);
		this.tableLayoutPanel1.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.TranslationProgressPictureBox)).BeginInit();
		this.flowLayoutPanel2.SuspendLayout();
		this.flowLayoutPanel1.SuspendLayout();
		this.SuspendLayout();
		// 
		// tableLayoutPanel1
		// 
		resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
		this.tableLayoutPanel1.Controls.Add(this.InstallationPathLabel, 0, 0);
		this.tableLayoutPanel1.Controls.Add(this.SkinComboBox, 1, 3);
		this.tableLayoutPanel1.Controls.Add(this.UISkinLabel, 0, 3);
		this.tableLayoutPanel1.Controls.Add(this.LanguageComboBox, 1, 1);
		this.tableLayoutPanel1.Controls.Add(this.GameLanguageLabel, 0, 1);
		this.tableLayoutPanel1.Controls.Add(this.InstallationPathTextBox, 1, 0);
		this.tableLayoutPanel1.Controls.Add(this.SafeModeCheckBox, 1, 5);
		this.tableLayoutPanel1.Controls.Add(this.TranslationProgressPictureBox, 1, 2);
		this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 6);
		this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 6);
		this.tableLayoutPanel1.Controls.Add(this.UIScalingLabel, 0, 4);
		this.tableLayoutPanel1.Controls.Add(this.UIScalingComboBox, 1, 4);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		// 
		// InstallationPathLabel
		// 
		resources.ApplyResources(this.InstallationPathLabel, "InstallationPathLabel");
		this.InstallationPathLabel.Name = "InstallationPathLabel";
		// 
		// SkinComboBox
		// 
		resources.ApplyResources(this.SkinComboBox, "SkinComboBox");
		this.SkinComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.SkinComboBox.FormattingEnabled = true;
		this.SkinComboBox.Name = "SkinComboBox";
		// 
		// UISkinLabel
		// 
		resources.ApplyResources(this.UISkinLabel, "UISkinLabel");
		this.UISkinLabel.Name = "UISkinLabel";
		// 
		// LanguageComboBox
		// 
		resources.ApplyResources(this.LanguageComboBox, "LanguageComboBox");
		this.LanguageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.LanguageComboBox.FormattingEnabled = true;
		this.LanguageComboBox.Name = "LanguageComboBox";
		this.LanguageComboBox.SelectedIndexChanged += new System.EventHandler(this.LanguageComboBox_SelectedIndexChanged);
		// 
		// GameLanguageLabel
		// 
		resources.ApplyResources(this.GameLanguageLabel, "GameLanguageLabel");
		this.GameLanguageLabel.Name = "GameLanguageLabel";
		// 
		// InstallationPathTextBox
		// 
		resources.ApplyResources(this.InstallationPathTextBox, "InstallationPathTextBox");
		this.InstallationPathTextBox.Name = "InstallationPathTextBox";
		this.InstallationPathTextBox.ReadOnly = true;
		// 
		// SafeModeCheckBox
		// 
		resources.ApplyResources(this.SafeModeCheckBox, "SafeModeCheckBox");
		this.SafeModeCheckBox.Name = "SafeModeCheckBox";
		this.toolTip.SetToolTip(this.SafeModeCheckBox, resources.GetString("SafeModeCheckBox.ToolTip"));
		this.SafeModeCheckBox.UseVisualStyleBackColor = true;
		// 
		// TranslationProgressPictureBox
		// 
		this.TranslationProgressPictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
		resources.ApplyResources(this.TranslationProgressPictureBox, "TranslationProgressPictureBox");
		this.TranslationProgressPictureBox.Name = "TranslationProgressPictureBox";
		this.TranslationProgressPictureBox.TabStop = false;
		this.toolTip.SetToolTip(this.TranslationProgressPictureBox, resources.GetString("TranslationProgressPictureBox.ToolTip"));
		this.TranslationProgressPictureBox.Click += new System.EventHandler(this.TranslationProgressPictureBox_Click);
		// 
		// flowLayoutPanel2
		// 
		resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
		this.flowLayoutPanel2.Controls.Add(this.CancelButton);
		this.flowLayoutPanel2.Controls.Add(this.ConfirmButton);
		this.flowLayoutPanel2.Name = "flowLayoutPanel2";
		// 
		// CancelButton
		// 
		this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		resources.ApplyResources(this.CancelButton, "CancelButton");
		this.CancelButton.Name = "CancelButton";
		this.CancelButton.UseVisualStyleBackColor = true;
		// 
		// ConfirmButton
		// 
		resources.ApplyResources(this.ConfirmButton, "ConfirmButton");
		this.ConfirmButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.ConfirmButton.Name = "ConfirmButton";
		this.ConfirmButton.UseVisualStyleBackColor = true;
		this.ConfirmButton.Click += new System.EventHandler(this.ConfirmButton_Click);
		// 
		// flowLayoutPanel1
		// 
		resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
		this.flowLayoutPanel1.Controls.Add(this.helpButton);
		this.flowLayoutPanel1.Name = "flowLayoutPanel1";
		// 
		// helpButton
		// 
		this.helpButton.Image = global::PelmeVel.Properties.Resources.icon_help;
		resources.ApplyResources(this.helpButton, "OptionsHelpButton");
		this.helpButton.Name = "OptionsHelpButton";
		this.toolTip.SetToolTip(this.helpButton, resources.GetString("OptionsHelpButton.ToolTip"));
		this.helpButton.UseVisualStyleBackColor = true;
		this.helpButton.Click += new System.EventHandler(this.OptionsHelpButton_Click);
		// 
		// UIScalingLabel
		// 
		resources.ApplyResources(this.UIScalingLabel, "UIScalingLabel");
		this.UIScalingLabel.Name = "UIScalingLabel";
		// 
		// UIScalingComboBox
		// 
		resources.ApplyResources(this.UIScalingComboBox, "UIScalingComboBox");
		this.UIScalingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.UIScalingComboBox.FormattingEnabled = true;
		this.UIScalingComboBox.Name = "UIScalingComboBox";
		// 
		// toolTip
		// 
		this.toolTip.AutoPopDelay = 5000;
		this.toolTip.InitialDelay = 200;
		this.toolTip.ReshowDelay = 100;
		// 
		// OptionsDialog
		// 
		this.AcceptButton = this.ConfirmButton;
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		base.CancelButton = this.CancelButton;
		this.Controls.Add(this.tableLayoutPanel1);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "OptionsDialog";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.Load += new System.EventHandler(this.OptionsDialog_Load);
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.TranslationProgressPictureBox)).EndInit();
		this.flowLayoutPanel2.ResumeLayout(false);
		this.flowLayoutPanel2.PerformLayout();
		this.flowLayoutPanel1.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion

	private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
	private System.Windows.Forms.ComboBox LanguageComboBox;
	private System.Windows.Forms.Label GameLanguageLabel;
	private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
	private System.Windows.Forms.Button CancelButton;
	private System.Windows.Forms.Button ConfirmButton;
	private System.Windows.Forms.ComboBox SkinComboBox;
	private System.Windows.Forms.Label InstallationPathLabel;
	private System.Windows.Forms.TextBox InstallationPathTextBox;
	private System.Windows.Forms.CheckBox SafeModeCheckBox;
	private System.Windows.Forms.ToolTip toolTip;
	private System.Windows.Forms.PictureBox TranslationProgressPictureBox;
	private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
	public System.Windows.Forms.Button helpButton;
	private System.Windows.Forms.Label UIScalingLabel;
	private System.Windows.Forms.ComboBox UIScalingComboBox;
	private System.Windows.Forms.Label UISkinLabel;
}
