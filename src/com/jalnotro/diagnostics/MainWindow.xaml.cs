/*
 * Builds the main window of a diagnostics tool that edits another application's startup memory
 * setting and log settings, and clears its cache and logs. The constructor first asks a preloader
 * connector to stop the preloader. It then wires the support-package button and creates the log,
 * startup-ini and cache connectors in static fields. Only if all three connectors are created does
 * it copy their current values into the slider and checkbox. Button and checkbox handlers forward
 * to those connectors and show any exception in a message box. Closing the window asks the
 * preloader connector to put back whatever it changed at startup.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using com.jalnotro.diagnostics.connectors;
using com.jalnotro.diagnostics.Properties;

namespace com.jalnotro.diagnostics
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept so OnClosing can undo what stopping the preloader changed. It stays null if the
        /// PreloaderConnector constructor throws, but is set if only ensurePreloaderNotRunning
        /// fails.
        /// </summary>
        private static PreloaderConnector preloaderConnector = null;
        private static LogConnector logConnector = null;
        /// <summary>
        /// Static because the static isiMM7Running calls tryCloseIMM on it, including when called
        /// from CreateSupportPackageAction. It is null until InitialiseConnectors succeeds.
        /// </summary>
        private static StartupIniConnector startupIniConnector = null;
        private static CacheConnector cacheConnector = null;

        public MainWindow()
        {
	    try
	    {
		RunPreloadChecks();
	    }
	    catch (Exception e)
	    {
		// Any failure while finding or stopping the preloader is only reported, and the window
		// still opens.
		MessageBox.Show("To use some features of " +
			"this tool you may need to exit the preloader by right " +
			"clicking the iMindMap Preloader icon in the system tray and choosing exit."
			, 
			"Could not stop the iMindMap Preloader"); 		
	    }
		// InitializeComponent must run before InitialiseActions and InitialiseDefaults, because
		// both use controls it creates.
		InitializeComponent();
		InitialiseActions();
		if (InitialiseConnectors())
		{
			InitialiseDefaults();
		}
        }

	private void RunPreloadChecks()
	{
		preloaderConnector = new PreloaderConnector();
		preloaderConnector.ensurePreloaderNotRunning();
	}

	private void InitialiseActions()
	{
	    this.buttonCreateSupportPackage.Click
		+= new System.Windows.RoutedEventHandler(
			com.jalnotro.diagnostics.actions.CreateSupportPackageAction.runAction);
	}

	private bool InitialiseConnectors()
	{
	    // If any connector constructor throws, its message is shown, the application is asked
	    // to exit with code 2 and false is returned, so the defaults are not read.
	    try
	    {
		logConnector = new LogConnector();
		startupIniConnector = new StartupIniConnector();
		cacheConnector = new CacheConnector();
		return true;
	    }
	    catch (Exception e)
	    {
		System.Windows.MessageBox.Show(e.Message);
		System.Windows.Application.Current.Shutdown(2);
		return false;
	    }	    
	}

	private void InitialiseDefaults()
	{
		// Setting the slider here fires memorySlider_ValueChanged, so the label shows the loaded
		// value.
		this.memorySlider.Value = startupIniConnector.MemoryAllowance;	
		this.checkBoxLogDebugMode.IsChecked = logConnector.DebugMode;
	}

	/// <summary>
	/// The slider value is rounded to an integer and set through MemoryAllowance, which only edits
	/// the text in memory; Save then writes the whole ini file. Example: a slider value of 1023.6
	/// writes -Xmx1024M.
	/// </summary>
	private void memorySaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	    try
	    {
		startupIniConnector.MemoryAllowance = Convert.ToInt32(this.memorySlider.Value);		
		startupIniConnector.Save();
	    }
	    catch (Exception ex)
	    { 
		System.Windows.MessageBox.Show(ex.Message); 
	    }
	}

	private void memorySlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
	{
		// A null label is skipped, so the handler does nothing if it runs before the label exists.
		if (this.memAmountLabel != null)
		{
			try
			{
				// Example: a slider value of 511.4 shows as 511M.
				this.memAmountLabel.Content = Convert.ToInt32(this.memorySlider.Value) + "M";
			}
			catch (Exception ex)
			{System.Windows.MessageBox.Show(ex.Message); }
		}
	}


	private void clearCacheButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		// Nothing is cleared while the target application is still running after the close
		// attempt.
		if (isiMM7Running())
		{ return; }
		try
		{
		    // The checkbox chooses between deleting the whole cache folder and deleting only its
		    // cache subfolder.
		    cacheConnector.ClearCache(this.checkBoxFullClear.IsChecked.Value);
		}
		catch (Exception ex)
		{ System.Windows.MessageBox.Show(ex.Message); }
	}

	private void clearLogsButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
		if (isiMM7Running())
		{ return; }
	    try
	    {
		logConnector.ClearLogs();
	    }
	    catch (Exception ex)
	    { System.Windows.MessageBox.Show(ex.Message); }
	}


	/// <summary>
	/// Writing DebugMode at once rewrites and saves the logger properties file, switching both the
	/// root level and the maximum log size.
	/// </summary>
	private void logDebugMode_Checked(object sender, System.Windows.RoutedEventArgs e)
	{
	    try
	    {
		logConnector.DebugMode = this.checkBoxLogDebugMode.IsChecked.Value;
	    }
	    catch (Exception ex)
	    { System.Windows.MessageBox.Show(ex.Message); }
	}

	
	/// <summary>
	/// The null check covers the case where the PreloaderConnector constructor threw and no
	/// connector was kept.
	/// </summary>
	protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
	{
		if (preloaderConnector != null)
		{
			preloaderConnector.restorePreloaderState();
		}
		base.OnClosing(e);
	}

	// to stop collection of log files by iMindMap
	public static bool isiMM7Running()
	{
		// If the application is running, it is asked to close. The check repeats once a second for
		// up to 5 tries, then a final check shows the message. If the request can't be made, the
		// final check runs at once.
		if ( isiMM7Running(false) ) 
		{
			if (startupIniConnector.tryCloseIMM()) 
			{
                               for (int i = 0; i < 5; i++)
                               {
                                       try
                                       {
                                               Thread.Sleep(1000);
                                       }
                                       catch (Exception e) { }
                                       if (!isiMM7Running(false))
                                       { return false; }
                               }
			}
			return isiMM7Running(true);
		}
		return false;
	}

	/// <summary>
	/// Matches the process name exactly, including case. Any exception while listing processes
	/// returns the result found so far.
	/// </summary>
	private static bool isiMM7Running(bool showMessage)
	{
	    bool result = false;
	    try
	    {
	        string processName = "iMindMap 7";
		System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
		foreach(Process p in processes)
		{
		    if (p.ProcessName.Equals(processName))
		    { 
                	result = true;
			break;
		    }
		}
		if (result)
		{
		    if (showMessage)
		    {
	   	        System.Windows.MessageBox.Show("Please ensure iMindMap is closed and " +
				"try this action again in a few seconds", 
				"iMindMap 7 is Running");
		    }
		}
		return result;
	    }
	    catch (Exception e)
	    { return result; }
	}

    }
}
