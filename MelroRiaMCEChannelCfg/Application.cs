/*
 * Starts a WPF application that first shows the progress window. Once StartSynchronization is
 * called, it runs one MCConfigProvider job chosen by the first argument: switching the EPG
 * background scan, removing satellites from every tuner, or exporting the store to an MXF file.
 * With any other argument or none, it prepares a synchronization and shows the wizard in a
 * navigation window. Every path ends in Finish, which cleans up the provider and shuts the
 * application down. Because shutdown is explicit, hiding or closing windows alone never ends the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Navigation;

namespace MelroRiaMCEChannelCfg {
  // The program's start: the progress window, then MCConfigProvider's job that the command line names
  // (none: synchronize the channels through the wizard).
  public class Application : System.Windows.Application {
    private String[] _args;
    private ProgressWindow _progressWindow;
    private NavigationWindow _wizardWindow;
    private MCConfigProvider _provider;

    [STAThread]
    public static void Main( String[] args ) {
      new Application( args ).Run();
    }

    public Application( String[] args ) {
      _args = args;
      // The progress window is hidden while the wizard runs, so only Finish's Shutdown call ends
      // the application.
      ShutdownMode = ShutdownMode.OnExplicitShutdown;
    }

    protected override void OnStartup( StartupEventArgs e ) {
      base.OnStartup( e );
      _progressWindow = new ProgressWindow( this );
      _progressWindow.Show();
    }

    public void StartSynchronization() {
      _provider = new MCConfigProvider();
      // A failed Initialize ends the run with the provider's error, and Finish still calls
      // CleanupSystem on that provider.
      if( !_provider.Initialize() ) {
        ShowMessage( _provider.ErrorMessage );
        Finish();
        return;
      }

      // Commands are matched case-insensitively, but the MXF path is later cut from the unlowered
      // argument, so its case is kept.
      String command = _args.Length > 0 ? _args[ 0 ].ToLowerInvariant() : "";
      if( command == "/epgscan:on" || command == "/epgscan:off" ) {
        // The message reports IsEPGBackgroundScanEnabled as read after the change, not the state
        // that was asked for.
        if( _provider.SetEPGScanProperties( command == "/epgscan:on" ? Constants.EPGEnableBackgroundScan : Constants.EPGDisableBackgroundScan ) )
          ShowMessage( "EPG background scan is " + ( _provider.IsEPGBackgroundScanEnabled ? "on." : "off." ) );
        else
          ShowMessage( _provider.ErrorMessage );
        Finish();
      }
      else if( command == "/removesatellites" ) {
        // A null tuner list counts as empty, so the message then reports 0 tuners.
        System.Collections.ArrayList tuners = _provider.GetAllTunersWithActiveSats() ?? new System.Collections.ArrayList();
        foreach( String tuner in tuners ) {
          _provider.DeleteSatelliteForTuner( tuner );
        }
        ShowMessage( "MelroRia satellites removed from Media Center for " + tuners.Count + " tuner(s)." );
        Finish();
      }
      else if( command.StartsWith( "/exportmxf:" ) ) {
        // Substring(11) drops the 11 characters of /exportmxf:, so /exportmxf:C:\guide.mxf exports
        // to C:\guide.mxf.
        ShowMessage( new MCDatabase().ExportMxf( _args[ 0 ].Substring( 11 ) ) ? "Media Center store exported." : "Export failed." );
        Finish();
      }
      else {
        WizardData wizardData;
        // PrepareSynchronize fills the WizardData the wizard shows, and on failure the wizard
        // never opens.
        if( !_provider.PrepareSynchronize( out wizardData ) ) {
          ShowMessage( _provider.ErrorMessage );
          Finish();
          return;
        }
        WizardLauncher launcher = new WizardLauncher( wizardData );
        launcher.WizardReturn += new WizardReturnEventHandler( WizardReturned );
        _wizardWindow = new NavigationWindow();
        _wizardWindow.Title = MelroRiaMCEChannelCfg.Resources.DialogCaption;
        _wizardWindow.Closed += WizardClosed; // closed by the user: as Cancel
        _wizardWindow.Navigate( launcher );
        _progressWindow.Hide();
        _wizardWindow.Show();
      }
    }

    private void WizardClosed( object sender, EventArgs e ) {
      Finish();
    }

    private void WizardReturned( object sender, WizardReturnEventArgs e ) {
      _wizardWindow.Closed -= WizardClosed; // the wizard ends here, not when Shutdown closes its window
      _wizardWindow.Hide();
      // Any result but Finished skips the synchronization and goes straight to Finish.
      if( e.Result == WizardResult.Finished ) {
        // The progress window comes back with the second step's text while Synchronize runs.
        _progressWindow.progressInfo.Text = Constants.ProgressStep2;
        _progressWindow.Show();
        Dictionary<String, String> addChannels;
        Dictionary<String, String> deleteChannels;
        if( _provider.Synchronize( ( WizardData )e.Data, out addChannels, out deleteChannels ) ) {
          StringBuilder sb = new StringBuilder( "Synchronization finished.\n" );
          // There is one line per device in addChannels: a device absent from deleteChannels shows
          // 0 deleted, as in "Tuner1: 5 channel(s) added, 0 deleted", and a device only in
          // deleteChannels is not listed.
          foreach( var device in addChannels ) {
            String deleted;
            deleteChannels.TryGetValue( device.Key, out deleted );
            sb.AppendFormat( "\n{0}: {1} channel(s) added, {2} deleted", device.Key, device.Value, deleted ?? "0" );
          }
          ShowMessage( sb.ToString() );
        }
        else {
          ShowMessage( _provider.ErrorMessage );
        }
      }
      Finish();
    }

    private void ShowMessage( String text ) {
      MessageBox.Show( text, MelroRiaMCEChannelCfg.Resources.DialogCaption );
    }

    /// <summary>
    /// CleanupSystem runs whenever a provider was created, even if its Initialize failed, before
    /// Shutdown ends the application.
    /// </summary>
    private void Finish() {
      if( _provider != null ) {
        _provider.CleanupSystem();
      }
      Shutdown();
    }
  }
}
