using CefSharp.WinForms;
using PelmeVel.Properties;

partial class MainForm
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
        // components owns the tool tip and the options menu, because both were created with it as
        // their container.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        // The base call also disposes child controls, which includes Browser through
        // WebBrowserFrame, so Browser is not tracked in components.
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.closeButton = new ImageButton();
        this.forumsButton = new ImageButton();
        this.toolTip = new System.Windows.Forms.ToolTip(this.components);
        this.startButton = new ImageButton();
        this.optionsButton = new ImageButton();
        this.discordButton = new ImageButton();
        this.downloadProgressBar = new ImageProgressBar();
        this.processProgressBar = new ImageProgressBar();
        this.WebBrowserFrame = new System.Windows.Forms.Panel();
        this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.gameOptionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.repairFilesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.ClearCookiesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.contextMenuStrip1.SuspendLayout();
        this.SuspendLayout();
        // 
        // closeButton
        // 
        this.closeButton.BackgroundImage = Resources.button_close_normal;
        this.closeButton.SetDisabledImage(Resources.button_close_disabled);
        this.closeButton.SetPressImage(Resources.button_close_down);
        this.closeButton.SetHoverImage(Resources.button_close_hover);
        resources.ApplyResources(this.closeButton, "CloseButton");
        this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.closeButton.FlatAppearance.BorderSize = 0;
        this.closeButton.Name = "CloseButton";
        this.toolTip.SetToolTip(this.closeButton, resources.GetString("CloseButton.ToolTip"));
        this.closeButton.UseVisualStyleBackColor = true;
        this.closeButton.Click += new System.EventHandler(this.CloseButton_Click);
        // 
        // forumsButton
        // 
        this.forumsButton.BackColor = System.Drawing.Color.Transparent;
        this.forumsButton.BackgroundImage = Resources.button_forums_normal;
        this.forumsButton.SetDisabledImage(Resources.button_forums_disabled);
        this.forumsButton.SetPressImage(Resources.button_forums_down);
        this.forumsButton.SetHoverImage(Resources.button_forums_hover);
        resources.ApplyResources(this.forumsButton, "ForumsButton");
        this.forumsButton.FlatAppearance.BorderSize = 0;
        this.forumsButton.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.forumsButton.Name = "ForumsButton";
        this.toolTip.SetToolTip(this.forumsButton, resources.GetString("ForumsButton.ToolTip"));
        this.forumsButton.UseVisualStyleBackColor = false;
        // 
        // toolTip
        // 
        this.toolTip.AutoPopDelay = 5000;
        this.toolTip.InitialDelay = 200;
        this.toolTip.ReshowDelay = 100;
        // 
        // startButton
        // 
        this.startButton.BackgroundImage = Resources.button_start_normal;
        this.startButton.SetDisabledImage(Resources.button_start_disabled);
        this.startButton.SetPressImage(Resources.button_start_down);
        this.startButton.SetHoverImage(Resources.button_start_hover);
        resources.ApplyResources(this.startButton, "StartButton");
        this.startButton.FlatAppearance.BorderSize = 0;
        this.startButton.Name = "StartButton";
        this.toolTip.SetToolTip(this.startButton, resources.GetString("StartButton.ToolTip"));
        this.startButton.UseVisualStyleBackColor = true;
        // 
        // optionsButton
        // 
        this.optionsButton.BackColor = System.Drawing.Color.Transparent;
        this.optionsButton.BackgroundImage = Resources.button_option_normal;
        this.optionsButton.SetDisabledImage(Resources.button_option_disabled);
        this.optionsButton.SetPressImage(Resources.button_option_down);
        this.optionsButton.SetHoverImage(Resources.button_option_hover);
        resources.ApplyResources(this.optionsButton, "OptionsButton");
        this.optionsButton.FlatAppearance.BorderSize = 0;
        this.optionsButton.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.optionsButton.Name = "OptionsButton";
        this.toolTip.SetToolTip(this.optionsButton, resources.GetString("OptionsButton.ToolTip"));
        this.optionsButton.UseVisualStyleBackColor = false;
        this.optionsButton.Click += new System.EventHandler(this.OptionsButton_Click);
        // 
        // discordButton
        // 
        this.discordButton.BackColor = System.Drawing.Color.Transparent;
        this.discordButton.BackgroundImage = Resources.button_discord_normal;
        this.discordButton.SetDisabledImage(Resources.button_discord_disabled);
        this.discordButton.SetPressImage(Resources.button_discord_down);
        this.discordButton.SetHoverImage(Resources.button_discord_hover);
        resources.ApplyResources(this.discordButton, "DiscordButton");
        this.discordButton.FlatAppearance.BorderSize = 0;
        this.discordButton.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
        this.discordButton.Name = "DiscordButton";
        this.toolTip.SetToolTip(this.discordButton, resources.GetString("DiscordButton.ToolTip"));
        this.discordButton.UseVisualStyleBackColor = false;
        // 
        // downloadProgressBar
        // 
        resources.ApplyResources(this.downloadProgressBar, "DownloadProgressBar");
        this.downloadProgressBar.SetMaximum(100);
        this.downloadProgressBar.SetMinimum(0);
        this.downloadProgressBar.Name = "DownloadProgressBar";
        this.downloadProgressBar.SetBackImage(Resources.progressbar_download_background);
        this.downloadProgressBar.SetFillImage(Resources.progressbar_download_foreground);
        this.downloadProgressBar.SetForeColor(System.Drawing.Color.FromArgb(64, 64, 64));
        this.downloadProgressBar.SetTextFont(new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))));
        this.downloadProgressBar.SetTextOutlineColor(System.Drawing.Color.White);
        this.downloadProgressBar.SetValue(0);
        // 
        // processProgressBar
        // 
        resources.ApplyResources(this.processProgressBar, "ProcessProgressBar");
        this.processProgressBar.SetMaximum(100);
        this.processProgressBar.SetMinimum(0);
        this.processProgressBar.Name = "ProcessProgressBar";
        this.processProgressBar.SetBackImage(Resources.progressbar_process_background);
        this.processProgressBar.SetFillImage(Resources.progressbar_process_foreground);
        this.processProgressBar.SetForeColor(System.Drawing.Color.FromArgb(64, 64, 64));
        this.processProgressBar.SetTextFont(new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0))));
        this.processProgressBar.SetTextOutlineColor(System.Drawing.Color.White);
        this.processProgressBar.SetValue(0);
        // 
        // WebBrowserFrame
        // 
        this.WebBrowserFrame.BackColor = System.Drawing.Color.Transparent;
        resources.ApplyResources(this.WebBrowserFrame, "WebBrowserFrame");
        this.WebBrowserFrame.Name = "WebBrowserFrame";
        // 
        // contextMenuStrip1
        // 
        this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.gameOptionsMenuItem,
        this.repairFilesMenuItem,
        this.toolStripSeparator1,
        this.ClearCookiesMenuItem});
        this.contextMenuStrip1.Name = "contextMenuStrip1";
        resources.ApplyResources(this.contextMenuStrip1, "OptionsContextMenuStrip");
        // 
        // gameOptionsMenuItem
        // 
        this.gameOptionsMenuItem.Image = Resources.menu_icon_settings;
        this.gameOptionsMenuItem.Name = "GameOptionsMenuItem";
        resources.ApplyResources(this.gameOptionsMenuItem, "GameOptionsMenuItem");
        // 
        // repairFilesMenuItem
        // 
        resources.ApplyResources(this.repairFilesMenuItem, "RepairFilesMenuItem");
        this.repairFilesMenuItem.Image = Resources.menu_icon_repair_files;
        this.repairFilesMenuItem.Name = "RepairFilesMenuItem";
        // 
        // toolStripSeparator1
        // 
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
        // 
        // ClearCookiesMenuItem
        // 
        this.ClearCookiesMenuItem.Name = "ClearCookiesMenuItem";
        resources.ApplyResources(this.ClearCookiesMenuItem, "ClearCookiesMenuItem");
        this.ClearCookiesMenuItem.Click += new System.EventHandler(this.ClearCookiesMenuItem_Click);
        // 
        // MainForm
        // 
        this.AcceptButton = this.startButton;
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.Color.Fuchsia;
        this.BackgroundImage = Resources.background;
        this.CancelButton = this.closeButton;
        this.Controls.Add(this.discordButton);
        this.Controls.Add(this.WebBrowserFrame);
        this.Controls.Add(this.processProgressBar);
        this.Controls.Add(this.forumsButton);
        this.Controls.Add(this.downloadProgressBar);
        this.Controls.Add(this.optionsButton);
        this.Controls.Add(this.startButton);
        this.Controls.Add(this.closeButton);
        this.DoubleBuffered = true;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.MaximizeBox = false;
        this.MinimizeBox = false;

        this.Name = "MainForm";
        this.TransparencyKey = System.Drawing.Color.Fuchsia;
        this.contextMenuStrip1.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    #endregion

    /// <summary>
    /// Browser is created in the constructor rather than in InitializeComponent, so the designer
    /// does not manage it.
    /// </summary>
    public ChromiumWebBrowser Browser;
    private System.Windows.Forms.ToolTip toolTip;
    public ImageButton closeButton;
    public ImageButton forumsButton;
    public ImageButton startButton;
    public ImageButton optionsButton;
    public ImageButton discordButton;
    public ImageProgressBar downloadProgressBar;
    public ImageProgressBar processProgressBar;
    private System.Windows.Forms.Panel WebBrowserFrame;
    public System.Windows.Forms.ToolStripMenuItem repairFilesMenuItem;
    public System.Windows.Forms.ToolStripMenuItem gameOptionsMenuItem;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripMenuItem ClearCookiesMenuItem;
}
