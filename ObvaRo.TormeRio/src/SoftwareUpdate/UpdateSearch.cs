using System;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using ObvaRo.Config;

namespace ObvaRo.TormeRio.SoftwareUpdate
{
	using CustomMessageBox = global::ObvaRo.TormeRio.CustomMessageBox.CustomMessageBox;

	/// <summary>
	/// The class responsible for searching and downloading software updates.
	/// </summary>
    public class UpdateSearch
    {
		[DllImport("user32.dll", EntryPoint = "SetWindowLong")] 
		private static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

		private readonly HostAppWrapper parentWrapper;
		private readonly Assembly assembly;
		private readonly string assemblyTitle;
		private readonly string appName;
		private readonly string appNameFull;
		private readonly bool autoSearch;
		private readonly Icon icon;

		private ConfigValue updateRegKey;
		private SoftwareUpdateSearch swUpdateSearch;

		private UpdateSearchDialog downloadUpdateForm;

		private bool disableAutoUpdate;
		private bool updateDownloaded;

		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="parentWrapper">wrapper of the window owning this dialog</param>
		/// <param name="appName">the name used in registry and to search for software updates (e.g. ObvaRoIrDb)</param>
		/// <param name="appNameFull">the name used in dialogs to the user (e.g. ObvaRo IR Database)</param>
		/// <param name="autoSearch">true if searching automatically because of application startup. If true, then a window will only appear if an update is found</param>
		/// <param name="icon">icon that should be used for dialog windows.</param>
		public UpdateSearch(HostAppWrapper parentWrapper, string appName, string appNameFull, bool autoSearch, Icon icon = null)
		{
			this.parentWrapper = parentWrapper;
			this.appName = appName;
			this.appNameFull = appNameFull;
			this.autoSearch = autoSearch;
			this.icon = icon;

			assembly = parentWrapper.GetProgramAssembly();
			AssemblyTitleAttribute[] assemblyTitleAttributes = (AssemblyTitleAttribute[])assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
			// Assumes the program assembly carries an AssemblyTitleAttribute; without one,
			// indexing the empty array throws.
			assemblyTitle = assemblyTitleAttributes[0].Title;
		}

		/// <summary>
		/// Starts the search for software updates. 
		/// </summary>
		/// <remarks>If autoSearch is true, then a 1500 ms sleep will occur before the search begins.</remarks>
		public void DoSearch()
		{
			// Only the startup search waits; a search the user starts runs at once.
			if(autoSearch)
				Thread.Sleep(1500); //Wait to avoid too much network traffic on startup

			//Read config from registry (enabled / disabled)
			updateRegKey = Configuration.Provider.GetOrCreateValue(appName, "DisableAutoUpdate", "False");
			// Defaults are reset on every call so a failed registry read leaves auto-update
			// enabled.
			disableAutoUpdate = false;
			updateDownloaded = false;
			try
			{
				disableAutoUpdate = updateRegKey.BooleanValue;
			}
			catch(Exception e) 
			{ 
				new ExceptionMessageBox("Unable to read auto-update value from the registry: " + e.Message +
										"The application will always search for a software update on start-up.", e).ShowDialog();
			}

			// The stored setting only suppresses the startup search; a search the user starts
			// always runs.
			if (autoSearch && disableAutoUpdate)
				return;

			BeginSearch();
		}
		
		private void BeginSearch() 
		{
			try 
			{
				swUpdateSearch = new SoftwareUpdateSearch(assembly, appName);
			}
			catch (WebException e) 
			{
				CustomMessageBox.Show(e.Message, "Search for software updates failed", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
				return;
			}
			catch (ArgumentException e) 
			{
				CustomMessageBox.Show(e.Message, "Search for software updates failed", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Error);
				return;
			}

			// A null LatestVersion means the search failed; in that case the error dialog is shown
			// even during the startup search, while a successful "no update" result stays silent.
			if (autoSearch && !swUpdateSearch.UpdateAvailable && swUpdateSearch.LatestVersion != null)
				return;
			
			downloadUpdateForm = CreateUpdateSearchDialog(swUpdateSearch.LatestVersion, swUpdateSearch.UpdateAvailable, swUpdateSearch.DownloadFile, swUpdateSearch.ChangeHistoryUrl);
			downloadUpdateForm.Icon = icon;
			downloadUpdateForm.StartPosition = FormStartPosition.Manual;
			downloadUpdateForm.FormClosed += DownloadUpdateFormClosed;

			// The dialog is positioned and shown on the host's UI thread, since DoSearch may run
			// on another thread.
			parentWrapper.Invoke(() =>
			{
				switch (parentWrapper.AppType)
				{
					case  HostAppWrapper.AppTypeEnum.WindowsForms :
						{
							var formOwner = (Form)parentWrapper.Parent;
							// Centres the dialog on the owner, e.g. an owner at X 100 with width
							// 800 and a dialog width 400 gives X 300.
							downloadUpdateForm.Location = new Point(formOwner.Location.X + (formOwner.Width - downloadUpdateForm.Width) / 2,
																	formOwner.Location.Y + (formOwner.Height - downloadUpdateForm.Height) / 2);
							downloadUpdateForm.Show(formOwner);
							break;
						}
					case HostAppWrapper.AppTypeEnum.Wpf:
						{
							var winOwner = (System.Windows.Window)parentWrapper.Parent;
							// WPF Left, Top and Width are doubles, so the centred position is
							// truncated to whole pixels.
							downloadUpdateForm.Location = new Point((int)(winOwner.Left + (winOwner.Width - downloadUpdateForm.Width) / 2),
																	(int)(winOwner.Top + (winOwner.Height - downloadUpdateForm.Height) / 2));
							SetWpfOwner(downloadUpdateForm, winOwner);
							downloadUpdateForm.Show();
							break;
						}
				}
			});
		}

		static void SetWpfOwner(System.Windows.Forms.IWin32Window winFormChild, System.Windows.Window wpfOwner)
		{
			var windowInteropHelper = new WindowInteropHelper(wpfOwner);
			// Index -8 is GWL_HWNDPARENT; it makes the WPF window the owner of the Windows Forms
			// dialog so it stays above it.
			SetWindowLong(new HandleRef(winFormChild, winFormChild.Handle), -8, windowInteropHelper.Handle.ToInt32());
		}

		private void DownloadUpdateFormClosed(object sender, FormClosedEventArgs e)
		{
			// The install dialog is offered only when the closed download dialog reports a
			// finished download.
			updateDownloaded = downloadUpdateForm.UpdateDownloaded;

			if(!updateDownloaded) return;
			
			//Show dialog asking the user to install now or later 
			var installOrSaveUpdateForm = CreateUpdateSearchDialog(swUpdateSearch.LatestVersion, swUpdateSearch.UpdateAvailable);
			installOrSaveUpdateForm.Icon = icon;

			parentWrapper.Invoke(() =>
			{
				switch(parentWrapper.AppType)
				{
					case HostAppWrapper.AppTypeEnum.WindowsForms:
						installOrSaveUpdateForm.Show((Form)parentWrapper.Parent);
						break;
					case HostAppWrapper.AppTypeEnum.Wpf:
						SetWpfOwner(installOrSaveUpdateForm, (System.Windows.Window)parentWrapper.Parent);
						installOrSaveUpdateForm.Show();
						break;
				}
			});
		}


		/// <summary>
		/// Location property for the update search dialog
		/// </summary>
		public static Point UpdateSearchDialogLoc { get; set; }


		/// <summary>
		/// The order of checks matters: an unknown version shows an error, no update shows up to
		/// date, and a download that already finished shows the install dialog before the download
		/// dialog is considered.
		/// </summary>
		public UpdateSearchDialog CreateUpdateSearchDialog(Version latestVersion, bool updateAvailable, string downloadFile = "", string changeHistoryUrl = "")
		{
			UpdateSearchDialog updateSearchDialog;
			if(latestVersion == null)
				updateSearchDialog = new UpdateSearchDialog(parentWrapper, UpdateSearchDialog.Instruction.ERROR, assemblyTitle, disableAutoUpdate, updateRegKey, null, null, "", "");
			else if(!updateAvailable)
				updateSearchDialog = new UpdateSearchDialog(parentWrapper, UpdateSearchDialog.Instruction.UP_TO_DATE, assemblyTitle, disableAutoUpdate, updateRegKey, null, null, "", "");
			else if(updateDownloaded)
				updateSearchDialog = new UpdateSearchDialog(parentWrapper, UpdateSearchDialog.Instruction.INSTALL_UPDATE, assemblyTitle, disableAutoUpdate, null, appNameFull, latestVersion, downloadFile, changeHistoryUrl);
			else
				updateSearchDialog = new UpdateSearchDialog(parentWrapper, UpdateSearchDialog.Instruction.DOWNLOAD_UPDATE, assemblyTitle, disableAutoUpdate, updateRegKey, appNameFull, latestVersion, downloadFile, changeHistoryUrl);
            return updateSearchDialog;
		}
    }
}
