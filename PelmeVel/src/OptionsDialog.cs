/*
 * Lets the user pick game language, skin, UI scale and safe mode, moving values between the getter
 * and setter pairs and the dialog's controls. The caller sets the current selections, and may
 * supply the language and skin lists, before showing the dialog. On load, missing lists are built
 * from the install directory and each drop-down preselects the matching entry. When the dialog
 * closes with OK, the controls are read back into the same fields, and an experimental or outdated
 * language asks for confirmation, keeping the dialog open unless the user answers Yes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelmeVel.Models;
using PelmeVel.Properties;

/// <summary>
/// A dialog where the user can change preferences.
/// </summary>
internal partial class OptionsDialog : Form
{
	#region Fields & Properties

	private readonly string _installPath;
	private readonly UpdateInfo _updateInfo;

	/// <summary>
	/// Null until OptionsDialog_Load fills it from installed language folders; a caller that sets
	/// it beforehand skips that scan.
	/// </summary>
	private ICollection<UpdateInfoLanguage> _gameLanguages;
	private ICollection<string> _skinNames;
	/// <summary>
	/// Written by the caller before showing and again by ConfirmButton_Click; when a drop-down has
	/// no selected item, the earlier value stays.
	/// </summary>
	private int _selectedLanguageCode;
	private string _selectedSkin;
	private int _selectedScale;
	private bool _safeMode;
	/// <summary>
	/// When true, load hides the installation path label and box and the safe mode check box.
	/// </summary>
	private bool _hideInstallOptions;

	public ICollection<UpdateInfoLanguage> GetGameLanguages()
	{
		return _gameLanguages;
	}

	public void SetGameLanguages(ICollection<UpdateInfoLanguage> value)
	{
		_gameLanguages = value;
	}

	public ICollection<string> GetSkinNames()
	{
		return _skinNames;
	}

	public void SetSkinNames(ICollection<string> value)
	{
		_skinNames = value;
	}

	public int GetSelectedLanguageCode()
	{
		return _selectedLanguageCode;
	}

	public void SetSelectedLanguageCode(int value)
	{
		_selectedLanguageCode = value;
	}

	public string GetSelectedSkin()
	{
		return _selectedSkin;
	}

	public void SetSelectedSkin(string value)
	{
		_selectedSkin = value;
	}

	public int GetSelectedScale()
	{
		return _selectedScale;
	}

	public void SetSelectedScale(int value)
	{
		_selectedScale = value;
	}

	public bool GetSafeMode()
	{
		return _safeMode;
	}

	public void SetSafeMode(bool value)
	{
		_safeMode = value;
	}

	public bool GetHideInstallOptions()
	{
		return _hideInstallOptions;
	}

	public void SetHideInstallOptions(bool value)
	{
		_hideInstallOptions = value;
	}
	#endregion

	#region Constructor & design

	public OptionsDialog(string installPath, UpdateInfo updateInfo)
	{
		// The controls must exist before their texts are set below; these resource strings replace
		// the texts InitializeComponent applied.
		InitializeComponent();
		FormClosing += OptionsDialog_FormClosing;

		_installPath = installPath;
		_updateInfo = updateInfo;
		Text = OptionsDialogResources.Title;
		InstallationPathLabel.Text = OptionsDialogResources.InstallationPathLabelText;
		GameLanguageLabel.Text = OptionsDialogResources.GameLanguageLabelText;
		UIScalingLabel.Text = OptionsDialogResources.UIScalingLabelText;
		UISkinLabel.Text = OptionsDialogResources.UISkinLabelText;
		SafeModeCheckBox.Text = OptionsDialogResources.SafeModeCheckBoxText;
		ConfirmButton.Text = OptionsDialogResources.ConfirmButtonText;
		CancelButton.Text = OptionsDialogResources.CancelButtonText;

		toolTip.SetToolTip(helpButton, OptionsDialogResources.OptionsHelpButtonToolTip);
		toolTip.SetToolTip(SafeModeCheckBox, OptionsDialogResources.SafeModeCheckBoxToolTip);
		toolTip.SetToolTip(TranslationProgressPictureBox, OptionsDialogResources.TranslationProgressPictureBoxToolTip);
	}

	#endregion

	#region Eventhandlers

	private void OptionsDialog_Load(object sender, EventArgs e)
	{
		// Pre-select the values that are currently set.
		if (GetGameLanguages() == null)
		{
			// A fresh list is assigned before scanning, so a missing directory still leaves an
			// empty list, not null, for the loops below and for the closing check.
			SetGameLanguages(new List<UpdateInfoLanguage>());
			try
			{
				// Check which languages are already installed.
				string gameDir = Path.GetFullPath(Path.Combine(_installPath, LauncherConfig.LanguageDataPath));
				// A language counts as installed when a folder named after its FolderName exists
				// under the language data path of the install directory.
				foreach (UpdateInfoLanguage l in _updateInfo.GameLanguages)
				{
					if (Directory.Exists(Path.Combine(gameDir, l.FolderName)))
					{
						GetGameLanguages().Add(l);
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
		}

		// Get all the additional installed skins
		if (GetSkinNames() == null)
		{
			SetSkinNames(new List<string>());
			// The empty name stands for the default skin; it is listed first and shown as
			// DefaultSkinName.
			GetSkinNames().Add(string.Empty);

			try
			{
				// Each file in the install directory that matches the skin package pattern adds
				// its name without the extension.
				string[] files = Directory.GetFiles(_installPath, LauncherConfig.SkinPackagePattern);
				foreach (string file in files)
				{
					string skinName = Path.GetFileNameWithoutExtension(file);
					GetSkinNames().Add(skinName);
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
		}

		// Initiate language drop down
		int selectedLanguageIndex = 0;
		foreach (UpdateInfoLanguage lang in GetGameLanguages())
		{
			// Keeps the index of the entry whose code matches the current selection; with no match
			// the first entry is chosen, and with several matches the last one wins.
			int result = LanguageComboBox.Items.Add(lang);
			if (lang.LangCode == GetSelectedLanguageCode())
			{
				selectedLanguageIndex = result;
			}
		}

		// Setting SelectedIndex raises LanguageComboBox_SelectedIndexChanged, which loads the
		// translation badge; it is skipped on an empty list, where index 0 would be out of range.
		if (LanguageComboBox.Items.Count > 0)
		{
			LanguageComboBox.SelectedIndex = selectedLanguageIndex;
		}

		// Initiate GUI skins drop down
		int selectedSkinIndex = 0;
		foreach (string skin in GetSkinNames())
		{
			int result = SkinComboBox.Items.Add(new DisplayValue(skin, skin == string.Empty ? StringTableResources.DefaultSkinName : skin));
			if (skin == GetSelectedSkin())
			{
				selectedSkinIndex = result;
			}
		}

		if (SkinComboBox.Items.Count > 0)
		{
			SkinComboBox.SelectedIndex = selectedSkinIndex;
		}

		//Initiate UI Scaling
		var selectedScaleIndex = 0;
		foreach (KeyValuePair<int, string> zoomLevel in LauncherConfig.UiZoomLevels)
		{
			// The entry whose key equals the selected scale is preselected, falling back to the
			// first zoom level.
			int index = UIScalingComboBox.Items.Add(new ProgressPercent(zoomLevel.Key, zoomLevel.Value));
			if (zoomLevel.Key == GetSelectedScale())
			{
				selectedScaleIndex = index;
			}
		}
		if (UIScalingComboBox.Items.Count > 0)
		{
			UIScalingComboBox.SelectedIndex = selectedScaleIndex;
		}

		InstallationPathTextBox.Text = _installPath;
		SafeModeCheckBox.Checked = GetSafeMode();
		if (GetHideInstallOptions())
		{
			InstallationPathTextBox.Visible = false;
			InstallationPathLabel.Visible = false;
			SafeModeCheckBox.Visible = false;
		}
	}

	/// <summary>
	/// Runs before FormClosing on .NET; under Mono the button's Click comes after it, so FormClosing
	/// calls this first too. Either way the selections are stored before the warnings judge them,
	/// even if a warning then keeps the dialog open.
	/// </summary>
	private void ConfirmButton_Click(object sender, EventArgs e)
	{
		//grab the current selections from the drop downs. Set the fallback to the already set language.
		UpdateInfoLanguage selectedLanguage = LanguageComboBox.SelectedItem as UpdateInfoLanguage;
		// A null selection, as with an empty list, keeps the value the caller set.
		if (selectedLanguage != null)
		{
			SetSelectedLanguageCode(selectedLanguage.LangCode);
		}

		DisplayValue comboItemSkin = SkinComboBox.SelectedItem as DisplayValue;
		if (comboItemSkin != null)
		{
			SetSelectedSkin(comboItemSkin.Value);
		}

		ProgressPercent scaleItem = UIScalingComboBox.SelectedItem as ProgressPercent;
		if (scaleItem != null)
		{
			SetSelectedScale(scaleItem.Value);
		}

		SetSafeMode(SafeModeCheckBox.Checked);
	}

	private void OptionsDialog_FormClosing(object sender, FormClosingEventArgs e)
	{
		// Cancel leaves every stored selection unchanged; only OK reads the controls and checks
		// the language.
		if (DialogResult == DialogResult.OK)
		{
			ConfirmButton_Click(sender, e);
			// Check for cancellation conditions.
			UpdateInfoLanguage updateInfoLanguage = GetGameLanguages().FirstOrDefault(l => l.LangCode == GetSelectedLanguageCode());
			if (updateInfoLanguage != null)
			{
				// Experimental is checked first, so a language that is both experimental and
				// outdated gets only the experimental prompt.
				if (updateInfoLanguage.Experimental)
				{
					if (MessageBox.Show(StringTableResources.LanguageExperimentalWarningText, StringTableResources.LanguageExperimentalWarningTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
					{
						// Cancelling keeps the dialog open; pressing OK again repeats this check
						// with the current choice.
						e.Cancel = true;
					}
				}
				else if (updateInfoLanguage.Outdated)
				{
					if (MessageBox.Show(StringTableResources.LanguageOutdatedWarningText, StringTableResources.LanguageOutdatedWarningTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
					{
						e.Cancel = true;
					}
				}
			}
		}
	}

	private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Cleared first so the previous language's badge does not stay on display when nothing is
		// selected.
		TranslationProgressPictureBox.ImageLocation = null;
		UpdateInfoLanguage updateInfoLanguage = LanguageComboBox.SelectedItem as UpdateInfoLanguage;
		if (updateInfoLanguage != null)
		{
			// The badge location is TranslationBadgeUrl formatted with the language's folder name,
			// and the picture box loads the image from there.
			TranslationProgressPictureBox.ImageLocation = string.Format(LauncherConfig.TranslationBadgeUrl, updateInfoLanguage.FolderName);
		}
	}

	private void TranslationProgressPictureBox_Click(object sender, EventArgs e)
	{
		// Clicking the badge opens the translation page through the shell's default handler.
		Process.Start(LauncherConfig.TranslateUrl);
	}

	private void OptionsHelpButton_Click(object sender, EventArgs e)
	{
		Process.Start(StringTableResources.GameOptionsHelpUrl);
	}
	#endregion
}
