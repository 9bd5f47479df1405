/*
 * Runs a four-page install wizard: page one picks and checks an original game folder, page two
 * picks an empty, writable target folder, page three shows patching progress, and page four
 * reports success. The caller supplies the checking and patching work through the CheckFiles and
 * PatchFiles delegates. Each delegate runs on a pool thread and reports progress through a
 * callback that marshals onto the UI thread. The handlers enable a Next button only after its
 * folder passes the checks, and both folder text boxes are read-only, so they hold only accepted
 * paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Forms;

public class ClientInstallWizard : Form
{
	FolderBrowserDialog OriginalGameFolderBrowserDialog;
	FolderBrowserDialog TargetGameFolderBrowserDialog;
	NoTabKeyTabControl WizardPages;
	TabPage WizardPage1;
	Button Page1CancelButton;
	Button Page1NextButton;
	TabPage WizardPage2;
	TabPage WizardPage3;
	Button Page2BackButton;
	Button Page2NextButton;
	TextBox OriginalGameFolderTextBox;
	Label OriginalGameFolderLabel;
	Button ChooseOriginalGameFolderButton;
	Button Page2CancelButton;
	Button FinishButton;
	public TextBox TargetGameFolderTextBox;
	Label TargetGameFolderLabel;
	Button ChooseTargetGameFolderButton;
	Button Page3CancelButton;
	TabPage WizardPage4;
	Label PatchingProgressBarLabel;
	ProgressBar PatchingProgressBar;
	Label PatchingSuccessLabel;
	ProgressBar CheckingFilesProgressBar;
	Label CheckingFilesLabel;
	Label Page1Label4;
	LinkLabel Page1Label2;
	Label Page1Label1;
	Label Page1Label3;
	Label Page2Label1;
	Label Page2Label2;
	TableLayoutPanel tableLayoutPanel1;
	Panel panel1;
	Panel panel2;
	TableLayoutPanel tableLayoutPanel2;
	Panel panel3;
	
	/// <summary>
	/// Called with the chosen original folder and a progress callback, and returns true when the
	/// folder is accepted. When it is unset, the result falls back to false and the folder is
	/// rejected.
	/// </summary>
	public Func<string, Action<int, int>, bool> CheckFiles { get; set; }
	
	/// <summary>
	/// Called with the original folder, the target folder and a progress callback. Returning
	/// without an exception counts as success.
	/// </summary>
	public Action<string, string, Action<int, int>> PatchFiles { get; set; }
	
	private readonly FileAccessChecker _fileAccessChecker = new FileAccessChecker();
	
	private System.ComponentModel.IContainer components = null;
	
	public ClientInstallWizard()
	{
		InitializeComponent();
		// These texts are assigned after InitializeComponent, so they replace any text that
		// ApplyResources set there.
		Text = ClientInstallWizardResources.Title;
		CheckingFilesLabel.Text = ClientInstallWizardResources.CheckingFilesLabelText;
		ChooseOriginalGameFolderButton.Text = ClientInstallWizardResources.ChooseOriginalGameFolderButtonText;
		ChooseTargetGameFolderButton.Text = ClientInstallWizardResources.ChooseTargetGameFolderButtonText;
		FinishButton.Text = ClientInstallWizardResources.FinishButtonText;
		OriginalGameFolderBrowserDialog.Description = ClientInstallWizardResources.OriginalGameFolderBrowserDialogDescription;
		OriginalGameFolderLabel.Text = ClientInstallWizardResources.OriginalGameFolderLabelText;
		Page1CancelButton.Text = ClientInstallWizardResources.Page1CancelButtonText;
		Page1Label1.Text = ClientInstallWizardResources.Page1Label1Text;
		Page1Label2.Text = ClientInstallWizardResources.Page1Label2Text;
		// The link span is stored as two resource strings. int.Parse throws FormatException if
		// either one is not an integer, and that makes the constructor fail.
		Page1Label2.LinkArea = new LinkArea(
			int.Parse(ClientInstallWizardResources.Page1Label2LinkAreaStart),
			int.Parse(ClientInstallWizardResources.Page1Label2LinkAreaLength));
		Page1Label3.Text = ClientInstallWizardResources.Page1Label3Text;
		Page1Label4.Text = ClientInstallWizardResources.Page1Label4Text;
		Page1NextButton.Text = ClientInstallWizardResources.Page1NextButtonText;
		Page2BackButton.Text = ClientInstallWizardResources.Page2BackButtonText;
		Page2CancelButton.Text = ClientInstallWizardResources.Page2CancelButtonText;
		Page2Label1.Text = ClientInstallWizardResources.Page2Label1Text;
		Page2Label2.Text = ClientInstallWizardResources.Page2Label2Text;
		Page2NextButton.Text = ClientInstallWizardResources.Page2NextButtonText;
		Page3CancelButton.Text = ClientInstallWizardResources.Page3CancelButtonText;
		PatchingProgressBarLabel.Text = ClientInstallWizardResources.PatchingProgressBarLabelText;
		PatchingSuccessLabel.Text = ClientInstallWizardResources.PatchingSuccessLabelText;
		TargetGameFolderBrowserDialog.Description = ClientInstallWizardResources.TargetGameFolderBrowserDialogDescription;
		TargetGameFolderLabel.Text = ClientInstallWizardResources.TargetGameFolderLabelText;
	}
	
	private void Page1NextButton_Click(object sender, EventArgs e)
	{
		WizardPages.SelectedIndex++;
	}
	
	/// <summary>
	/// Moves from the target page (index 1) to the patching page (2) before the work starts. It
	/// moves on to the finish page (3) only when PatchFiles returns without throwing; after an
	/// exception the wizard stays on the patching page.
	/// </summary>
	private async void Page2NextButton_Click(object sender, EventArgs e)
	{
		WizardPages.SelectedIndex++;
		bool patchResult = false;
		// The folders are captured into locals here because the worker lambda must not touch the
		// text boxes.
		string originalFolder = OriginalGameFolderTextBox.Text;
		string targetFolder = TargetGameFolderTextBox.Text;
		// Patching runs on a pool thread so the form keeps repainting; the folders are read above,
		// on the UI thread. Progress reaches the bar through Invoke.
		await Task.Run(() =>
		               	{
		               		try
		               		{
		               			PatchFiles?.Invoke(originalFolder, targetFolder, PatchProgress);
		               			patchResult = true;
		               		}
		               		catch (Exception ex)
		               		{
		               			MessageBox.Show(ex.Message, StringTableResources.Error,
		               				MessageBoxButtons.OK, MessageBoxIcon.Error);
		               		}
		               	});
		if (patchResult)
			WizardPages.SelectedIndex++;
	}
	
	private void Page2BackButton_Click(object sender, EventArgs e)
	{
		WizardPages.SelectedIndex--;
	}
	
	/// <summary>
	/// If CheckFiles throws, its message is shown, and then, because result is still false, the
	/// incorrect-directory message is shown too. In both cases the path is not stored and Next
	/// stays as it was.
	/// </summary>
	private async void Page1ChooseOriginalGameFolderButton_Click(object sender, EventArgs e)
	{
		if (OriginalGameFolderBrowserDialog.ShowDialog() == DialogResult.OK)
		{
			string selectedPath = OriginalGameFolderBrowserDialog.SelectedPath;
			CheckingFilesLabel.Visible = true;
			CheckingFilesProgressBar.Visible = true;
			try
			{
				bool result = false;
				await Task.Run(() =>
				               	{
				               		try
				               		{
				               			result = CheckFiles?.Invoke(selectedPath, CheckFilesProgress) ?? false;
				               		}
				               		catch (Exception ex)
				               		{
				               			MessageBox.Show(ex.Message, StringTableResources.Error,
				               				MessageBoxButtons.OK, MessageBoxIcon.Error);
				               		}
				               	});
				
				if (!result)
				{
					MessageBox.Show(StringTableResources.IncorrectOriginalGameDirectory, StringTableResources.Error,
					                MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				OriginalGameFolderTextBox.Text = selectedPath;
				Page1NextButton.Enabled = true;
			}
			finally
			{
				CheckingFilesLabel.Visible = false;
				CheckingFilesProgressBar.Visible = false;
			}
		}
	}
	
	/// <summary>
	/// Accepts the target only if it exists, contains no files or subfolders, and the access
	/// checker reports Write rights. Existence is tested first because enumerating a missing
	/// directory throws.
	/// </summary>
	private void Page2ChooseTargetGameFolderButton_Click(object sender, EventArgs e)
	{
		if (TargetGameFolderBrowserDialog.ShowDialog() == DialogResult.OK)
		{
			var dirInfo = new DirectoryInfo(TargetGameFolderBrowserDialog.SelectedPath);
			if (!dirInfo.Exists)
			{
				MessageBox.Show(StringTableResources.InvalidDirectorySelected, StringTableResources.Error,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (Directory.EnumerateFileSystemEntries(dirInfo.FullName).Any())
			{
				MessageBox.Show(StringTableResources.FolderShouldBeEmpty, StringTableResources.Error,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (!_fileAccessChecker.HasDirectoryAccess(dirInfo, FileSystemRights.Write))
			{
				MessageBox.Show(StringTableResources.TargetInstallDirectoryNotWritable, StringTableResources.Error,
				                MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				TargetGameFolderTextBox.Text = dirInfo.FullName;
				Page2NextButton.Enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Marks the link as visited and opens the link string from the resources through the shell.
	/// </summary>
	private void Page1Label2LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		Page1Label2.LinkVisited = true;
		Process.Start(StringTableResources.ModDefinitionLink);
	}
	
	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		// Brings the wizard to the foreground when it is first displayed.
		Activate();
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
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClientInstallWizard));
		this.OriginalGameFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
		this.TargetGameFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
		this.WizardPages = new NoTabKeyTabControl();
		this.WizardPage1 = new System.Windows.Forms.TabPage();
		this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
		this.Page1Label2 = new System.Windows.Forms.LinkLabel();
		this.Page1Label1 = new System.Windows.Forms.Label();
		this.Page1Label3 = new System.Windows.Forms.Label();
		this.panel1 = new System.Windows.Forms.Panel();
		this.OriginalGameFolderLabel = new System.Windows.Forms.Label();
		this.OriginalGameFolderTextBox = new System.Windows.Forms.TextBox();
		this.ChooseOriginalGameFolderButton = new System.Windows.Forms.Button();
		this.panel2 = new System.Windows.Forms.Panel();
		this.CheckingFilesLabel = new System.Windows.Forms.Label();
		this.CheckingFilesProgressBar = new System.Windows.Forms.ProgressBar();
		this.Page1Label4 = new System.Windows.Forms.Label();
		this.Page1NextButton = new System.Windows.Forms.Button();
		this.Page1CancelButton = new System.Windows.Forms.Button();
		this.WizardPage2 = new System.Windows.Forms.TabPage();
		this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
		this.Page2Label1 = new System.Windows.Forms.Label();
		this.Page2Label2 = new System.Windows.Forms.Label();
		this.panel3 = new System.Windows.Forms.Panel();
		this.TargetGameFolderLabel = new System.Windows.Forms.Label();
		this.TargetGameFolderTextBox = new System.Windows.Forms.TextBox();
		this.ChooseTargetGameFolderButton = new System.Windows.Forms.Button();
		this.Page2BackButton = new System.Windows.Forms.Button();
		this.Page2NextButton = new System.Windows.Forms.Button();
		this.Page2CancelButton = new System.Windows.Forms.Button();
		this.WizardPage3 = new System.Windows.Forms.TabPage();
		this.PatchingProgressBarLabel = new System.Windows.Forms.Label();
		this.PatchingProgressBar = new System.Windows.Forms.ProgressBar();
		this.Page3CancelButton = new System.Windows.Forms.Button();
		this.WizardPage4 = new System.Windows.Forms.TabPage();
		this.PatchingSuccessLabel = new System.Windows.Forms.Label();
		this.FinishButton = new System.Windows.Forms.Button();
		this.WizardPages.SuspendLayout();
		this.WizardPage1.SuspendLayout();
		this.tableLayoutPanel1.SuspendLayout();
		this.panel1.SuspendLayout();
		this.panel2.SuspendLayout();
		this.WizardPage2.SuspendLayout();
		this.tableLayoutPanel2.SuspendLayout();
		this.panel3.SuspendLayout();
		this.WizardPage3.SuspendLayout();
		this.WizardPage4.SuspendLayout();
		this.SuspendLayout();
		// 
		// OriginalGameFolderBrowserDialog
		// 
		resources.ApplyResources(this.OriginalGameFolderBrowserDialog, "OriginalGameFolderBrowserDialog");
		this.OriginalGameFolderBrowserDialog.ShowNewFolderButton = false;
		// 
		// TargetGameFolderBrowserDialog
		// 
		resources.ApplyResources(this.TargetGameFolderBrowserDialog, "TargetGameFolderBrowserDialog");
		// 
		// WizardPages
		// 
		this.WizardPages.Controls.Add(this.WizardPage1);
		this.WizardPages.Controls.Add(this.WizardPage2);
		this.WizardPages.Controls.Add(this.WizardPage3);
		this.WizardPages.Controls.Add(this.WizardPage4);
		resources.ApplyResources(this.WizardPages, "WizardPages");
		this.WizardPages.Name = "WizardPages";
		this.WizardPages.SelectedIndex = 0;
		// 
		// WizardPage1
		// 
		this.WizardPage1.BackColor = System.Drawing.Color.Transparent;
		this.WizardPage1.Controls.Add(this.tableLayoutPanel1);
		this.WizardPage1.Controls.Add(this.Page1NextButton);
		this.WizardPage1.Controls.Add(this.Page1CancelButton);
		resources.ApplyResources(this.WizardPage1, "WizardPage1");
		this.WizardPage1.Name = "WizardPage1";
		// 
		// tableLayoutPanel1
		// 
		resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
		this.tableLayoutPanel1.Controls.Add(this.Page1Label2, 0, 1);
		this.tableLayoutPanel1.Controls.Add(this.Page1Label1, 0, 0);
		this.tableLayoutPanel1.Controls.Add(this.Page1Label3, 0, 2);
		this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 4);
		this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 5);
		this.tableLayoutPanel1.Controls.Add(this.Page1Label4, 0, 3);
		this.tableLayoutPanel1.Name = "tableLayoutPanel1";
		// 
		// Page1Label2
		// 
		resources.ApplyResources(this.Page1Label2, "Page1Label2");
		this.Page1Label2.Name = "Page1Label2";
		this.Page1Label2.TabStop = true;
		this.Page1Label2.UseCompatibleTextRendering = true;
		this.Page1Label2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Page1Label2LinkClicked);
		// 
		// Page1Label1
		// 
		resources.ApplyResources(this.Page1Label1, "Page1Label1");
		this.Page1Label1.Name = "Page1Label1";
		// 
		// Page1Label3
		// 
		resources.ApplyResources(this.Page1Label3, "Page1Label3");
		this.Page1Label3.Name = "Page1Label3";
		// 
		// panel1
		// 
		resources.ApplyResources(this.panel1, "panel1");
		this.panel1.Controls.Add(this.OriginalGameFolderLabel);
		this.panel1.Controls.Add(this.OriginalGameFolderTextBox);
		this.panel1.Controls.Add(this.ChooseOriginalGameFolderButton);
		this.panel1.Name = "panel1";
		// 
		// OriginalGameFolderLabel
		// 
		resources.ApplyResources(this.OriginalGameFolderLabel, "OriginalGameFolderLabel");
		this.OriginalGameFolderLabel.Name = "OriginalGameFolderLabel";
		// 
		// OriginalGameFolderTextBox
		// 
		resources.ApplyResources(this.OriginalGameFolderTextBox, "OriginalGameFolderTextBox");
		this.OriginalGameFolderTextBox.Name = "OriginalGameFolderTextBox";
		this.OriginalGameFolderTextBox.ReadOnly = true;
		// 
		// ChooseOriginalGameFolderButton
		// 
		resources.ApplyResources(this.ChooseOriginalGameFolderButton, "ChooseOriginalGameFolderButton");
		this.ChooseOriginalGameFolderButton.Name = "ChooseOriginalGameFolderButton";
		this.ChooseOriginalGameFolderButton.UseVisualStyleBackColor = true;
		this.ChooseOriginalGameFolderButton.Click += new System.EventHandler(this.Page1ChooseOriginalGameFolderButton_Click);
		// 
		// panel2
		// 
		resources.ApplyResources(this.panel2, "panel2");
		this.panel2.Controls.Add(this.CheckingFilesLabel);
		this.panel2.Controls.Add(this.CheckingFilesProgressBar);
		this.panel2.Name = "panel2";
		// 
		// CheckingFilesLabel
		// 
		resources.ApplyResources(this.CheckingFilesLabel, "CheckingFilesLabel");
		this.CheckingFilesLabel.Name = "CheckingFilesLabel";
		// 
		// CheckingFilesProgressBar
		// 
		resources.ApplyResources(this.CheckingFilesProgressBar, "CheckingFilesProgressBar");
		this.CheckingFilesProgressBar.Name = "CheckingFilesProgressBar";
		this.CheckingFilesProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		// 
		// Page1Label4
		// 
		resources.ApplyResources(this.Page1Label4, "Page1Label4");
		this.Page1Label4.Name = "Page1Label4";
		// 
		// Page1NextButton
		// 
		resources.ApplyResources(this.Page1NextButton, "Page1NextButton");
		this.Page1NextButton.Name = "Page1NextButton";
		this.Page1NextButton.UseVisualStyleBackColor = true;
		this.Page1NextButton.Click += new System.EventHandler(this.Page1NextButton_Click);
		// 
		// Page1CancelButton
		// 
		resources.ApplyResources(this.Page1CancelButton, "Page1CancelButton");
		this.Page1CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.Page1CancelButton.Name = "Page1CancelButton";
		this.Page1CancelButton.UseVisualStyleBackColor = true;
		// 
		// WizardPage2
		// 
		this.WizardPage2.BackColor = System.Drawing.Color.Transparent;
		this.WizardPage2.Controls.Add(this.tableLayoutPanel2);
		this.WizardPage2.Controls.Add(this.Page2BackButton);
		this.WizardPage2.Controls.Add(this.Page2NextButton);
		this.WizardPage2.Controls.Add(this.Page2CancelButton);
		resources.ApplyResources(this.WizardPage2, "WizardPage2");
		this.WizardPage2.Name = "WizardPage2";
		// 
		// tableLayoutPanel2
		// 
		resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
		this.tableLayoutPanel2.Controls.Add(this.Page2Label1, 0, 0);
		this.tableLayoutPanel2.Controls.Add(this.Page2Label2, 0, 1);
		this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 2);
		this.tableLayoutPanel2.Name = "tableLayoutPanel2";
		// 
		// Page2Label1
		// 
		resources.ApplyResources(this.Page2Label1, "Page2Label1");
		this.Page2Label1.Name = "Page2Label1";
		// 
		// Page2Label2
		// 
		resources.ApplyResources(this.Page2Label2, "Page2Label2");
		this.Page2Label2.Name = "Page2Label2";
		// 
		// panel3
		// 
		resources.ApplyResources(this.panel3, "panel3");
		this.panel3.Controls.Add(this.TargetGameFolderLabel);
		this.panel3.Controls.Add(this.TargetGameFolderTextBox);
		this.panel3.Controls.Add(this.ChooseTargetGameFolderButton);
		this.panel3.Name = "panel3";
		// 
		// TargetGameFolderLabel
		// 
		resources.ApplyResources(this.TargetGameFolderLabel, "TargetGameFolderLabel");
		this.TargetGameFolderLabel.Name = "TargetGameFolderLabel";
		// 
		// TargetGameFolderTextBox
		// 
		resources.ApplyResources(this.TargetGameFolderTextBox, "TargetGameFolderTextBox");
		this.TargetGameFolderTextBox.Name = "TargetGameFolderTextBox";
		this.TargetGameFolderTextBox.ReadOnly = true;
		// 
		// ChooseTargetGameFolderButton
		// 
		resources.ApplyResources(this.ChooseTargetGameFolderButton, "ChooseTargetGameFolderButton");
		this.ChooseTargetGameFolderButton.Name = "ChooseTargetGameFolderButton";
		this.ChooseTargetGameFolderButton.UseVisualStyleBackColor = true;
		this.ChooseTargetGameFolderButton.Click += new System.EventHandler(this.Page2ChooseTargetGameFolderButton_Click);
		// 
		// Page2BackButton
		// 
		resources.ApplyResources(this.Page2BackButton, "Page2BackButton");
		this.Page2BackButton.Name = "Page2BackButton";
		this.Page2BackButton.UseVisualStyleBackColor = true;
		this.Page2BackButton.Click += new System.EventHandler(this.Page2BackButton_Click);
		// 
		// Page2NextButton
		// 
		resources.ApplyResources(this.Page2NextButton, "Page2NextButton");
		this.Page2NextButton.Name = "Page2NextButton";
		this.Page2NextButton.UseVisualStyleBackColor = true;
		this.Page2NextButton.Click += new System.EventHandler(this.Page2NextButton_Click);
		// 
		// Page2CancelButton
		// 
		resources.ApplyResources(this.Page2CancelButton, "Page2CancelButton");
		this.Page2CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.Page2CancelButton.Name = "Page2CancelButton";
		this.Page2CancelButton.UseVisualStyleBackColor = true;
		// 
		// WizardPage3
		// 
		this.WizardPage3.BackColor = System.Drawing.Color.Transparent;
		this.WizardPage3.Controls.Add(this.PatchingProgressBarLabel);
		this.WizardPage3.Controls.Add(this.PatchingProgressBar);
		this.WizardPage3.Controls.Add(this.Page3CancelButton);
		resources.ApplyResources(this.WizardPage3, "WizardPage3");
		this.WizardPage3.Name = "WizardPage3";
		// 
		// PatchingProgressBarLabel
		// 
		resources.ApplyResources(this.PatchingProgressBarLabel, "PatchingProgressBarLabel");
		this.PatchingProgressBarLabel.Name = "PatchingProgressBarLabel";
		// 
		// PatchingProgressBar
		// 
		resources.ApplyResources(this.PatchingProgressBar, "PatchingProgressBar");
		this.PatchingProgressBar.Name = "PatchingProgressBar";
		this.PatchingProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		// 
		// Page3CancelButton
		// 
		this.Page3CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		resources.ApplyResources(this.Page3CancelButton, "Page3CancelButton");
		this.Page3CancelButton.Name = "Page3CancelButton";
		this.Page3CancelButton.UseVisualStyleBackColor = true;
		// 
		// WizardPage4
		// 
		this.WizardPage4.BackColor = System.Drawing.Color.Transparent;
		this.WizardPage4.Controls.Add(this.PatchingSuccessLabel);
		this.WizardPage4.Controls.Add(this.FinishButton);
		resources.ApplyResources(this.WizardPage4, "WizardPage4");
		this.WizardPage4.Name = "WizardPage4";
		// 
		// PatchingSuccessLabel
		// 
		resources.ApplyResources(this.PatchingSuccessLabel, "PatchingSuccessLabel");
		this.PatchingSuccessLabel.Name = "PatchingSuccessLabel";
		// 
		// FinishButton
		// 
		resources.ApplyResources(this.FinishButton, "FinishButton");
		this.FinishButton.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.FinishButton.Name = "FinishButton";
		this.FinishButton.UseVisualStyleBackColor = true;
		// 
		// ClientInstallWizard
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.Controls.Add(this.WizardPages);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.Name = "ClientInstallWizard";
		this.ShowIcon = false;
		this.WizardPages.ResumeLayout(false);
		this.WizardPage1.ResumeLayout(false);
		this.WizardPage1.PerformLayout();
		this.tableLayoutPanel1.ResumeLayout(false);
		this.tableLayoutPanel1.PerformLayout();
		this.panel1.ResumeLayout(false);
		this.panel1.PerformLayout();
		this.panel2.ResumeLayout(false);
		this.WizardPage2.ResumeLayout(false);
		this.WizardPage2.PerformLayout();
		this.tableLayoutPanel2.ResumeLayout(false);
		this.tableLayoutPanel2.PerformLayout();
		this.panel3.ResumeLayout(false);
		this.panel3.PerformLayout();
		this.WizardPage3.ResumeLayout(false);
		this.WizardPage4.ResumeLayout(false);
		this.WizardPage4.PerformLayout();
		this.ResumeLayout(false);
	}
	
	/// <summary>
	/// Called from the patching thread; Invoke blocks that thread until the UI thread has updated
	/// the bar. Maximum is set before Value because a Value outside 0..Maximum throws. For example,
	/// count 3 with total 10 sets Maximum to 10 and then Value to 3.
	/// </summary>
	private void PatchProgress(int count, int total)
	{
		Invoke(new MethodInvoker(() =>
		                      	{
		                      		PatchingProgressBar.Maximum = total;
		                      		PatchingProgressBar.Value = count;
		                      	}));
	}
	
	/// <summary>
	/// Works like PatchProgress, but drives the folder-check bar on page one.
	/// </summary>
	private void CheckFilesProgress(int count, int total)
	{
		Invoke(new MethodInvoker(() =>
		                      	{
		                      		CheckingFilesProgressBar.Maximum = total;
		                      		CheckingFilesProgressBar.Value = count;
		                      	}));
	}
}
