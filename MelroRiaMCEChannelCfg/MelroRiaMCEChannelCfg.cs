/*
 * Configures Media Center TV channels for MelroRia tuners by combining a native provider library
 * with the MCDatabase object. MCConfigProvider.Initialize loads the library from the install path
 * stored in the registry and creates the MCDatabase. PrepareSynchronize compares each active
 * tuner's stored channels with the server's channel list by frequency, and packs devices, guide
 * channels and lineups into a WizardData. WizardLauncher navigates to the wizard pages with that
 * WizardData and passes it back with the result. Synchronize then adds the channels attached to
 * guide channels, binds them and deletes channels the server no longer lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Input;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;

namespace MelroRiaMCEChannelCfg {
  /// <summary>
  /// Turns a channel id into a font style for bound text: negative ids give Normal, zero or
  /// positive give Italic. For example, -1 gives Normal and 42 gives Italic.
  /// </summary>
  internal class FontStyleConverter : System.Windows.Data.IValueConverter {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      // The bound value must be a boxed long, because unboxing a boxed int to long throws
      // InvalidCastException.
      long id = ( long )value;
      if( id < 0 )
        return System.Windows.FontStyles.Normal;
      else
        return System.Windows.FontStyles.Italic;
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      throw new Exception( "The method or operation is not implemented." );
    }
  }

  /// <summary>
  /// Groups one tuner's channels as PrepareSynchronize classifies them. allChannels holds the
  /// database channels plus the new server channels, oldChannels and newChannels split the server
  /// list, and delChannels holds database channels the server no longer has.
  /// </summary>
  public class DeviceInfo {
    private String _name;
    private int _number;

    public List<PhysicalChannelInfo> allChannels;
    public List<PhysicalChannelInfo> oldChannels;
    public List<PhysicalChannelInfo> changeChannels;
    public List<PhysicalChannelInfo> newChannels;
    public List<PhysicalChannelInfo> delChannels;

    public DeviceInfo( String name, int devIndex ) {
      _name = name;
      // devIndex is the tuner's position in the provider's active-tuner list, not a count of
      // DeviceInfo objects, so numbers can be skipped when a tuner is not found in the database.
      _number = devIndex;
      allChannels = new List<PhysicalChannelInfo>();
      oldChannels = new List<PhysicalChannelInfo>();
      changeChannels = new List<PhysicalChannelInfo>();
      newChannels = new List<PhysicalChannelInfo>();
      delChannels = new List<PhysicalChannelInfo>();
    }

    public String Name {
      get {
        return _name;
      }
    }

    public int Number {
      get {
        return _number;
      }
    }
  }

  /// <summary>
  /// One channel on one tuner. channelFreq is the key used to match server channels against
  /// database channels. This is a struct, so items read from a list are copies.
  /// </summary>
  public struct PhysicalChannelInfo {
    public String deviceName;
    public int deviceIndex;
    public String channelName;
    public int channelNum;
    public uint channelFreq;
    public long channelId;
    public MCDatabase.ServiceType channelType;
  }

  /// <summary>
  /// A guide channel together with the physical channels to bind to it. Synchronize uses ID when it
  /// is above zero and otherwise creates a guide channel from WMISChannelID, Number and Name.
  /// </summary>
  public class LogicalChannelInfo {
    private String _channelName;
    private int _channelNum;
    private long _channelId;
    private long _wmisChannelId;

    public List<PhysicalChannelInfo> physChannels;

    public LogicalChannelInfo( String name, long id, int number ) {
      _channelName = name;
      _channelNum = number;
      _channelId = id;
      // -1 is the default until a lineup service is assigned through WMISChannelID.
      _wmisChannelId = -1;
      physChannels = new List<PhysicalChannelInfo>();
    }

    public String Name {
      get {
        return _channelName;
      }
    }

    public int Number {
      get {
        return _channelNum;
      }
    }

    public long ID {
      get {
        return _channelId;
      }
    }

    public long WMISChannelID {
      get {
        return _wmisChannelId;
      }
      set {
        _wmisChannelId = value;
      }
    }
  }

  /// <summary>
  /// One channel of a lineup, as read in PrepareSynchronize; wmisChannelId is the database id of
  /// that lineup channel.
  /// </summary>
  public struct ServiceInfo {
    public String channelName;
    public int channelNumber;
    public long wmisChannelId;
  }

  public class LineupInfo {
    private String _name;
    private long _id;

    public List<ServiceInfo> services;

    public LineupInfo( String name, long id ) {
      _name = name;
      _id = id;
      services = new List<ServiceInfo>();
    }

    public String Name {
      get {
        return _name;
      }
    }

    public long ID {
      get {
        return _id;
      }
    }
  }

  /// <summary>
  /// Page function that runs the channel wizard starting at a ChannelInfo page and raises
  /// WizardReturn with the result and the same WizardData that was passed in.
  /// </summary>
  public class WizardLauncher : System.Windows.Navigation.PageFunction<WizardResult> {
    WizardData _wizardData = null;

    public WizardLauncher( WizardData wizardData ) : base() {
      _wizardData = wizardData;
    }

    protected override void Start() {
      base.Start();
      // KeepAlive keeps this page instance alive while navigation moves on, so its WizardFinished
      // handler and _wizardData are still there when the wizard returns.
      KeepAlive = true;
      ChannelInfo info = new ChannelInfo( _wizardData );
      info.Return += new ReturnEventHandler<WizardResult>( WizardFinished );
      this.NavigationService.Navigate( info );
    }

    void WizardFinished( object sender, ReturnEventArgs<WizardResult> e ) {
      if( WizardReturn != null ) {
        WizardReturn( this, new WizardReturnEventArgs( e.Result, _wizardData ) );
      }
      // Ends this page function after subscribers have been notified, which returns navigation
      // past the launcher.
      OnReturn( null );
    }

    public event WizardReturnEventHandler WizardReturn;
  }

  public delegate void WizardReturnEventHandler( object sender, WizardReturnEventArgs e );
  public enum WizardResult { Finished = 0, Canceled }

  /// <summary>
  /// Interaction logic for progresswindow.xaml
  /// </summary>
  public partial class ProgressWindow : Window {
    private Application _application;

    public ProgressWindow( Application app ) {
      _application = app;
      this.InitializeComponent();
      // Set after InitializeComponent, because progressInfo exists only once the XAML has been
      // loaded.
      progressInfo.Text = Constants.ProgressStep1;
    }

    private void ProgressWindowLoaded( object sender, RoutedEventArgs e ) {
      // Synchronization starts only after the window is loaded, so the progress text is already on
      // screen when the work begins.
      _application.StartSynchronization();
    }
  }

  /// <summary>
  /// Chooses a text brush for a tuner number by comparing it with the four tuner constants; any
  /// other number gets black.
  /// </summary>
  internal class ForegroundConverter : System.Windows.Data.IValueConverter {
    public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      int tunerNumber = ( int )value;
      SolidColorBrush retVal = new SolidColorBrush( System.Windows.Media.Colors.Black );
      if( tunerNumber == Constants.Tuner1 )
        retVal = new SolidColorBrush( Constants.Tuner1Color );
      else if( tunerNumber == Constants.Tuner2 )
        retVal = new SolidColorBrush( Constants.Tuner2Color );
      else if( tunerNumber == Constants.Tuner3 )
        retVal = new SolidColorBrush( Constants.Tuner3Color );
      else if( tunerNumber == Constants.Tuner4 )
        retVal = new SolidColorBrush( Constants.Tuner4Color );
      return retVal;
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
      throw new Exception( "The method or operation is not implemented." );
    }
  }
  
  /// <summary>
  /// Wraps the native MCConfigProvider.dll functions and the MCDatabase. Initialize must succeed
  /// before the other public methods are called, because it sets the EPG registry key and creates
  /// m_tvSetup.
  /// </summary>
  class MCConfigProvider {
    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "Update" )]
    private static extern int Update();

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getSatelliteName" )]
    private static extern int getSatelliteName( int nTuner, System.Text.StringBuilder namebuf, int buf_size );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getAliveSatelliteName" )]
    private static extern int getAliveSatelliteName( int nTuner, System.Text.StringBuilder namebuf, int buf_size );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getChannelCount" )]
    private static extern int getChannelCount( int nSatOrder );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getChannelName" )]
    private static extern int getChannelName( int nSatOrder, int intChOrder, System.Text.StringBuilder namebuf, int buf_size );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getChannelFreq" )]
    private static extern int getChannelFreq( int nSatOrder, int intChOrder );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getChannelType" )]
    private static extern int getChannelType( int nSatOrder, int intChOrder );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getChannelNumber" )]
    private static extern int getChannelNumber( int nSatOrder, int intChOrder );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getTunerCount" )]
    private static extern int getTunerCount();

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getTunerName" )]
    private static extern int getTunerName( int nTuner, System.Text.StringBuilder tuner_namebuf, int buf_size );

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getAliveTunerCount" )]
    private static extern int getAliveTunerCount();

    [DllImport( "MCConfigProvider.dll", CharSet = CharSet.Unicode, EntryPoint = "getAliveTunerName" )]
    private static extern int getAliveTunerName( int nTuner, System.Text.StringBuilder tuner_namebuf, int buf_size );

    [DllImport( "kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true )]
    static extern IntPtr LoadLibrary( string sName );

    [DllImport( "kernel32.dll", EntryPoint = "FreeLibrary" )]
    static extern int FreeLibrary( IntPtr h );

    private string sError;
	private MCDatabase m_tvSetup;

    /// <summary>
    /// Both paths end in a backslash so that "EPG" can be appended to form a subkey path.
    /// </summary>
    private const String RKEY_MELRORIA_X64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\TorteTix\MelroRia\";
    private const String RKEY_MELRORIA_X86 = @"HKEY_LOCAL_MACHINE\SOFTWARE\TorteTix\MelroRia\";

    private const String RKEY_MELRORIA_VALUE_INSTALL_PATH = "Install Path";
    private const String MC_CONFIG_PROVIDER_DLL_NAME = "MCConfigProvider.dll";

    private IntPtr hLib = IntPtr.Zero;

    private String MCEEPGScanPeriodKey;

	/////////////////////////////
	//
	// Registry path retrieval
	//
	///////////////////////////// 
    private String GetMelroRiaRegistryPath() {
      String retVal = null;
      // An 8-byte IntPtr means a 64-bit process, which reads the install data under the
      // Wow6432Node subtree; a 32-bit process uses the plain path.
      if( IntPtr.Size == 8 ) // 64 bit machine
      {
        retVal = RKEY_MELRORIA_X64;
      }
      else {
        retVal = RKEY_MELRORIA_X86;
      }
      return retVal;
    }

    /// <summary>
    /// Loads the provider DLL by its full path from the registry, so that the DllImport
    /// declarations, which name only the file, bind to this copy already loaded in the process. On
    /// failure it sets sError and logs it. Once hLib is set, later calls return true without
    /// loading again or calling Update.
    /// </summary>
    private bool LoadMCConfigProviderDll() {
      bool retVal = true;
      if( hLib == IntPtr.Zero ) {
        try {
          Object setupInstallPath = Microsoft.Win32.Registry.GetValue( GetMelroRiaRegistryPath(), RKEY_MELRORIA_VALUE_INSTALL_PATH, null );
          if( setupInstallPath == null || ( ( String )setupInstallPath ).Length == 0 ) {
            sError = "MelroRia installation path was not found in registry";
            retVal = false;
          }
          else {
            String installFolder = ( String )setupInstallPath;

            // For example, "C:\Prog" becomes "C:\Prog\", so the DLL path is
            // "C:\Prog\MCConfigProvider.dll".
            if( !installFolder.EndsWith( @"\" ) ) {
              installFolder += @"\";
            }
            String dllFilePath = installFolder + MC_CONFIG_PROVIDER_DLL_NAME;

            if( !File.Exists( dllFilePath ) ) {
              sError = "Library file '" + dllFilePath + "' was not found. Please verify your MelroRia installation.";
              retVal = false;
            }
            else {
              hLib = LoadLibrary( dllFilePath );
              if( hLib == IntPtr.Zero ) {
                // The Win32 error is formatted as eight hex digits, so 126 would read
                // "0x0000007E".
                sError = "Failed to load library file '" + dllFilePath + "': 0x" + System.Runtime.InteropServices.Marshal.GetLastWin32Error().ToString( "X8" );
                retVal = false;
              }
              else {
                // the next call defines that tuners are started. It's actually for the dll internal usage in the initialization code.
                retVal = ( Update() >= 1 );
                if( retVal == false ) {
                  sError = "No running MelroRia sources were found. Please check whether MelroRia Server is started.";
                  retVal = false;
                }
              }
            }
          }
        }
        catch( Exception ex ) {
          sError = ex.ToString();
          retVal = false;
        }
      }

      if( retVal == false ) {
        WriteLog( "Failed to load library 'MCConfigProvider.dll': " + sError );
      }
      return retVal;
    }

    /// <summary>
    /// Resets the handle after freeing it, so a later load reads the registry again, loads the
    /// library again and calls Update again.
    /// </summary>
    public void CleanupSystem() {
      if( hLib != IntPtr.Zero ) {
        FreeLibrary( hLib );
      }
      hLib = IntPtr.Zero;
    }
		
    public String ErrorMessage {
      get {
        return sError;
      }
    }
		
    // the saved scan period; a missing EPG key reads as the default, scan on
    private int EPGScanPeriodSec {
      get {
        // Registry.GetValue returns null when the key itself is missing and returns the default
        // when only the value is missing, so the ?? covers the first case. The stored value must
        // be a DWORD so that the cast to int succeeds.
        return ( int )( Microsoft.Win32.Registry.GetValue( MCEEPGScanPeriodKey, Constants.MCEEPGScanPeriodName, Constants.EPGEnableBackgroundScan ) ?? Constants.EPGEnableBackgroundScan );
      }
    }

    /// <summary>
    /// True only when the stored period equals the EPGEnableBackgroundScan constant exactly; any
    /// other stored number reads as disabled.
    /// </summary>
    public bool IsEPGBackgroundScanEnabled {
      get {
        int scanPeriodSec = EPGScanPeriodSec;
        if( scanPeriodSec == Constants.EPGEnableBackgroundScan ) {
          return true;
        }
        else {
          return false;
        }
      }
    }

    public bool Initialize() {
		
      // The EPG subkey is built before anything can fail, so later reads and writes of the scan
      // period have a key path even if loading fails.
      MCEEPGScanPeriodKey = GetMelroRiaRegistryPath() + "EPG";

      bool result;
      try {
        //
        // we need to load the library file, MCConfigProvider.dll, so that we
        // can use its functions
        //	
        result = LoadMCConfigProviderDll();
        if( result == false ) {
          return result;
        }

        int nTunerCount = getTunerCount();
        // A negative count and a zero count both fail, but with different messages.
        if( nTunerCount < 0 ) {
          sError = "MelroRia Server is not installed";
          return false;
        }
        if( nTunerCount == 0 ) {
          sError = "MelroRia Server is not installed or not started";
          return false;
        }
        // The database is opened only after the library loads and reports tuners; if Initialize
        // fails earlier, m_tvSetup stays null.
        m_tvSetup = new MCDatabase();
      }
      catch( Exception e ) {
        sError = e.ToString();
        return false;
      }

      // TV Setup bug detection
      if( AreMelroRiaTunersCoupled() ) {
        sError = "MelroRia configuration error. One or more MelroRia tuners were configured at once during TV Setup. Please re-run TV Setup and configure all MelroRia tuners one by one";
        result = false;
      }
      else {
        result = true;
      }
      return result;
    }

    private bool GetMelroRiaActiveDeviceNames( out List<String> deviceNames ) {
      bool retVal = true;
      deviceNames = new List<string>();
      // can return -1: "MelroRia Server is not installed"
      // can return    0: "No active device(s) found" ("Wrong license key" || "MelroRia Server in not started")
      // can return    >0: "OK"
      int nTunerCount = getAliveTunerCount();
      if( nTunerCount <= 0 ) {
        sError = "No active device(s) found";
        retVal = false;
      }
      else {
        // The index i is the active-tuner order that later calls such as getChannelCount and
        // getAliveSatelliteName use for the same tuner. Each name is read into a buffer of 1024
        // characters, and the return value of the native call is ignored.
        for( int i = 0; i < nTunerCount; i++ ) {
          StringBuilder sb = new StringBuilder( 1024 );
          getAliveTunerName( i, sb, 1024 );
          String deviceName = sb.ToString();
          deviceNames.Add( deviceName );
        }
      }
      return retVal;
    }

    /// <summary>
    /// Like the active-tuner lookup, but lists every installed tuner, active or not, using
    /// getTunerCount and getTunerName.
    /// </summary>
    private bool GetMelroRiaDeviceNames( out List<String> deviceNames ) {
      bool retVal = true;
      deviceNames = new List<string>();
      int nTunerCount = getTunerCount();
      if( nTunerCount <= 0 ) {
        sError = "No MelroRia devices are installed";
        retVal = false;
      }
      else {
        for( int i = 0; i < nTunerCount; i++ ) {
          StringBuilder sb = new StringBuilder( 1024 );
          getTunerName( i, sb, 1024 );
          String deviceName = sb.ToString();
          deviceNames.Add( deviceName );
        }
      }
      return retVal;
    }

    /// <summary>
    /// Builds the WizardData for the wizard. It first runs Sync_Cleanup, then classifies each
    /// active tuner's channels by frequency and collects the guide channels and lineups. It returns
    /// false with sError set when no tuner is active or none of them is found in the database.
    /// </summary>
    public bool PrepareSynchronize( out WizardData wizardData ) {
      wizardData = null;
      Sync_Cleanup();
      List<String> allDeviceNames;
      if( GetMelroRiaActiveDeviceNames( out allDeviceNames ) ) {
        List<DeviceInfo> devices = new List<DeviceInfo>();
        int TvTunerCount = 0;
        // The saved scan period is applied again to every tuner found in the database.
        int scanPeriodSec = EPGScanPeriodSec;

        foreach( var deviceName in allDeviceNames ) {
          long devId;
          if( m_tvSetup.FindDevice( deviceName, out devId ) ) {
            m_tvSetup.UpdateDeviceScanProperties( devId, scanPeriodSec );
            List<long> deviceChannels;
            if( m_tvSetup.GetDeviceChannels( devId, out deviceChannels ) ) {
              DeviceInfo deviceInfo = new DeviceInfo( deviceName, TvTunerCount );

              Dictionary<uint, long> existingChannelsFreqs = new Dictionary<uint, long>();
              foreach( var chId in deviceChannels ) {
                MCDatabase.SatChannelDesc channel;
                m_tvSetup.GetSatChannelParams( chId, out channel );
                // Maps frequency to database id; if two stored channels share a frequency, the
                // later one wins.
                existingChannelsFreqs[ channel.frequency ] = channel.channelId;
                PhysicalChannelInfo pInfo = new PhysicalChannelInfo();
                pInfo.deviceName = deviceName;
                pInfo.deviceIndex = TvTunerCount;
                pInfo.channelName = channel.name;
                pInfo.channelNum = channel.number;
                pInfo.channelFreq = channel.frequency;
                pInfo.channelId = channel.channelId;
                // Stored channels are always recorded as Tv here, whatever their stored type.
                pInfo.channelType = MCDatabase.ServiceType.Tv;
                deviceInfo.allChannels.Add( pInfo );
              }

              // detecting all channels for the current tuner
              List<PhysicalChannelInfo> serverChannels = new List<PhysicalChannelInfo>();
              List<uint> existingFreqs = new List<uint>();
              int serverChannelCount = getChannelCount( TvTunerCount );
              for( int i = 0; i < serverChannelCount; i++ ) {
                StringBuilder sb = new StringBuilder( 1024 );
                getChannelName( TvTunerCount, i, sb, 1024 );
                PhysicalChannelInfo pInfo = new PhysicalChannelInfo();
                pInfo.deviceName = deviceName;
                pInfo.deviceIndex = TvTunerCount;
                pInfo.channelName = sb.ToString();
                pInfo.channelFreq = ( uint )getChannelFreq( TvTunerCount, i );
                existingFreqs.Add( pInfo.channelFreq );
                pInfo.channelType = ( MCDatabase.ServiceType )( getChannelType( TvTunerCount, i ) );
                // Any type other than Tv or Radio from the server is recorded as Tv.
                if( pInfo.channelType != MCDatabase.ServiceType.Tv && pInfo.channelType != MCDatabase.ServiceType.Radio ) {
                  pInfo.channelType = MCDatabase.ServiceType.Tv;
                }
                pInfo.channelNum = getChannelNumber( TvTunerCount, i );
                serverChannels.Add( pInfo );
              }

              // detecting deleted channels for the current tuner
              foreach( var channel in deviceInfo.allChannels ) {
                // For example, if the database holds channels at frequencies 100 and 200 and the
                // server lists 200 and 300, the channel at 100 goes to delChannels. The channel at
                // 300 is new, and the one at 200 goes to oldChannels.
                if( !existingFreqs.Contains( channel.channelFreq ) ) {
                  deviceInfo.delChannels.Add( channel );
                }
              }

              // detecting new channels for the current tuner
              foreach( var channel in serverChannels ) {
                if( !existingChannelsFreqs.ContainsKey( channel.channelFreq ) ) {
                  deviceInfo.newChannels.Add( channel );
                  // New channels are also appended to allChannels, so that list covers both stored
                  // and new channels.
                  deviceInfo.allChannels.Add( channel );
                  continue;
                }
                else {
                  deviceInfo.oldChannels.Add( channel );
                }
              }
              devices.Add( deviceInfo );
            }
          }
          // Incremented for every active tuner, even one missing from the database, so the index
          // stays aligned with the provider's tuner order.
          TvTunerCount++;
        }

        // trying to find new services
        if( devices.Count > 0 ) {
          List<LogicalChannelInfo> logChannels = new List<LogicalChannelInfo>();

          List<long> mainChannels;
          // Each main channel becomes a LogicalChannelInfo with its real database id, and its
          // physChannels list starts empty.
          m_tvSetup.GetMainChannels( out mainChannels );
          foreach( var channelId in mainChannels ) {
            MCDatabase.GenericChannelDesc mergedChannel;
            m_tvSetup.GetMergedChannelParams( channelId, out mergedChannel );
            LogicalChannelInfo logChannel = new LogicalChannelInfo( mergedChannel.name, channelId, mergedChannel.number );
            logChannels.Add( logChannel );
          }

          List<LineupInfo> lineups = new List<LineupInfo>();
          List<long> wmisLineups;
          m_tvSetup.GetWmisLineups( out wmisLineups );
          foreach( var lId in wmisLineups ) {
            MCDatabase.LineupDescription desc;
            m_tvSetup.GetLineupParams( lId, out desc );
            LineupInfo lInfo = new LineupInfo( desc.Name, lId );

            List<long> lineupChannels;
            m_tvSetup.GetLineupChannels( lId, out lineupChannels );
            foreach( var channelId in lineupChannels ) {
              MCDatabase.GenericChannelDesc channelDesc;
              m_tvSetup.GetChannelParams( channelId, out channelDesc );
              ServiceInfo sInfo = new ServiceInfo();
              sInfo.channelName = channelDesc.name;
              sInfo.channelNumber = channelDesc.number;
              sInfo.wmisChannelId = channelId;
              lInfo.services.Add( sInfo );
            }
            lineups.Add( lInfo );
          }

          // WizardData takes the device, guide-channel and lineup lists; the wizard works on this
          // same object, which is later passed to Synchronize.
          wizardData = new WizardData( devices, logChannels, lineups );
          return true;
        }
        else {
          sError = "MelroRia server is not properly installed. Reinstall MelroRia server and try again";
        }
      }
      else {
        sError = "MelroRia server is not properly installed. Reinstall MelroRia server and try again";
      }
      return false;
    }

    /// <summary>
    /// Writes the wizard's choices to the database. For each active tuner found there, it makes
    /// sure the tuner's satellite exists and is active, adds the physical channels tagged with that
    /// tuner's index and subscribes the tuner to every lineup. It then binds the added channels to
    /// guide channels and deletes each device's delChannels. The out dictionaries map device name
    /// to a count written as text.
    /// </summary>
    public bool Synchronize( WizardData wizardData, out Dictionary<String, String> addChannels, out Dictionary<String, String> deleteChannels ) {

      addChannels = new Dictionary<string, string>();
      deleteChannels = new Dictionary<string, string>();
      List<String> allDeviceNames;
      if( GetMelroRiaActiveDeviceNames( out allDeviceNames ) ) {
        int TvTunerCount = 0;
        Dictionary<LogicalChannelInfo, List<long>> idsToBind = new Dictionary<LogicalChannelInfo, List<long>>();
        foreach( var deviceName in allDeviceNames ) {
          long devId;
          if( m_tvSetup.FindDevice( deviceName, out devId ) ) {
            StringBuilder sb = new StringBuilder( 1024 );
            // The satellite name is read by the same active-tuner index used to tag channels in
            // PrepareSynchronize.
            getAliveSatelliteName( TvTunerCount, sb, 1024 );
            String satelliteName = sb.ToString();
            long satId;
            bool satFound = m_tvSetup.FindSatellite( satelliteName, out satId );
            if( !satFound ) {
              if( !m_tvSetup.CreateSatellite( satelliteName, out satId ) ) {
                sError = "Error while creating MelroRia satellite";
                // Returns at once; channels already added for earlier tuners stay in the database
                // and the dictionaries are left partly filled.
                return false;
              }
            }
            else {
              m_tvSetup.ActivateSatellite( satId );
            }
            int devChannels = 0;
            foreach( var logChannel in wizardData.LogicalChannels ) {
              foreach( var chInfo in logChannel.physChannels ) {
                // Only channels whose deviceIndex equals this tuner's position in the active list
                // are added here.
                if( chInfo.deviceIndex != TvTunerCount ) {
                  continue;
                }
                ushort onid;
                ushort nid;
                ushort tid;
                ushort sid;
                GetChannelParamsFromFreq( chInfo.channelFreq, out onid, out nid, out tid, out sid );
                long channelId;
                // A channel counts only if AddChannel succeeds; its new id is collected under its
                // guide channel so that all tuners' copies are bound together after the loop.
                if( m_tvSetup.AddChannel( chInfo.channelName, devId, satId, chInfo.channelFreq, chInfo.channelNum, tid, nid, nid, sid, chInfo.channelType, out channelId ) ) {
                  devChannels++;
                  if( idsToBind.ContainsKey( logChannel ) ) {
                    idsToBind[ logChannel ].Add( channelId );
                  }
                  else {
                    List<long> idsToAdd = new List<long>();
                    idsToAdd.Add( channelId );
                    idsToBind[ logChannel ] = idsToAdd;
                  }
                }
              }
            }
            // Dictionary.Add throws if two active tuners have the same name.
            addChannels.Add( deviceName, devChannels.ToString() );
            SubscribeDeviceToWmisLineups( devId );                
          }

          TvTunerCount++;
        }

        foreach( var logChIdsPair in idsToBind ) {
          // An id above zero means the guide channel exists and the new channels join it;
          // otherwise a guide channel is created from the lineup service id, number and name.
          if( logChIdsPair.Key.ID > 0 ) {
            m_tvSetup.AddChannelToGuide( logChIdsPair.Key.ID, logChIdsPair.Value );
          }
          else {
            m_tvSetup.AddNewGuideChannel( logChIdsPair.Key.WMISChannelID, logChIdsPair.Key.Number, logChIdsPair.Key.Name, logChIdsPair.Value );
          }
        }

        // delete channels that were deleted on server
        int delCount = 0;
        foreach( var dInfo in wizardData.Devices ) {
          long devId;
          if( m_tvSetup.FindDevice( dInfo.Name, out devId ) ) {
            // Deletion uses the channel ids recorded in PrepareSynchronize, and every attempt is
            // counted whatever DeleteChannel returns.
            delCount = 0;
            foreach( var chInfo in dInfo.delChannels ) {
              m_tvSetup.DeleteChannel( devId, chInfo.channelId );
              delCount++;
            }
            deleteChannels.Add( dInfo.Name, delCount.ToString() );
          }
        }
        return true;
      }
      sError = "MelroRia server is not properly installed. Reinstall MelroRia server and try again";
      return false;
    }

    /// <summary>
    /// The period is saved to the registry before tuners are checked, so it is stored even when the
    /// method returns false. Only active tuners found in the database get the new value.
    /// </summary>
    public bool SetEPGScanProperties( int timeSec ) {
      Microsoft.Win32.Registry.SetValue( MCEEPGScanPeriodKey, Constants.MCEEPGScanPeriodName, timeSec );
      List<String> allDeviceNames;
      if( GetMelroRiaActiveDeviceNames( out allDeviceNames ) ) {
        foreach( var deviceName in allDeviceNames ) {
          long devId;
          if( m_tvSetup.FindDevice( deviceName, out devId ) ) {
            m_tvSetup.UpdateDeviceScanProperties( devId, timeSec );
          }
        }
        return true;
      }
      sError = "MelroRia server is not properly installed. Reinstall MelroRia server and try again";
      return false;
    }

    /// <summary>
    /// All four ids are the frequency divided by 10000, truncated to ushort. For example, 11727000
    /// gives 1172 for each, and in the default unchecked context 700000000 gives 70000, which wraps
    /// to 4464.
    /// </summary>
    private void GetChannelParamsFromFreq( uint melroria_freq, out ushort onid, out ushort nid, out ushort tid, out ushort sid ) {
      onid = ( ushort )( melroria_freq / 10000 );
      nid = ( ushort )( melroria_freq / 10000 );
      tid = ( ushort )( melroria_freq / 10000 );
      sid = ( ushort )( melroria_freq / 10000 );
    }
    
    /// <summary>
    /// Checks every installed tuner, not only active ones. The first lineup id seen twice returns
    /// true; tuners missing from the database or without readable parameters are skipped.
    /// </summary>
    private bool AreMelroRiaTunersCoupled() {
      bool result = false;
      Dictionary<long, long> existingLineups = new Dictionary<long, long>();
      List<String> deviceNames;
      if( GetMelroRiaDeviceNames( out deviceNames ) ) {
        foreach( var deviceName in deviceNames ) {
          long devId;
          MCDatabase.DeviceDescription deviceDesc;
          if( m_tvSetup.FindDevice( deviceName, out devId ) && m_tvSetup.GetDeviceParams( devId, out deviceDesc ) ) {
            if( existingLineups.ContainsKey( deviceDesc.lineupId ) ) {
              result = true; // there are several MelroRia tuners attached to one lineup. Invalid configuration
              break;
            }
            existingLineups[ deviceDesc.lineupId ] = deviceDesc.lineupId;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Deletes every stored MelroRia channel whose nid, tsid or sid differs from the values derived
    /// from its frequency, and every channel whose parameters cannot be read. For example, a
    /// channel at 11727000 is kept only if all three equal 1172. It always returns true.
    /// </summary>
    private bool Sync_Cleanup() {
      List<String> deviceNames;
      if( GetMelroRiaDeviceNames( out deviceNames ) ) {
        foreach( var deviceName in deviceNames ) {
          long devId;
          if( m_tvSetup.FindDevice( deviceName, out devId ) ) {
            List<long> channelIds;
            if( m_tvSetup.GetDeviceChannels( devId, out channelIds ) ) {
              foreach( var channelId in channelIds ) {
                MCDatabase.SatChannelDesc satChannel;
                if( m_tvSetup.GetSatChannelParams( channelId, out satChannel ) ) {
                  ushort onid, nid, tid, sid;
                  GetChannelParamsFromFreq( satChannel.frequency, out onid, out nid, out tid, out sid );
                  if( satChannel.nid != nid || satChannel.tsid != tid || satChannel.sid != sid ) {
                    // the channel parameters are incorrect - delete it
                    m_tvSetup.DeleteChannel( devId, channelId );
                  }
                }
                else {
                  m_tvSetup.DeleteChannel( devId, channelId );
                }
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Deletes the satellite of every installed tuner whose name matches, after removing all of
    /// that tuner's channels. A lookup or delete failure is logged and that tuner is skipped.
    /// </summary>
    public void DeleteSatelliteForTuner( String tunerName ) {
      int nTunerCount = getTunerCount();
      for( int i = 0; i < nTunerCount; i++ ) {
        StringBuilder tuner_namebuf = new StringBuilder( 1024 );
        getTunerName( i, tuner_namebuf, 1024 );
        String currTunerName = tuner_namebuf.ToString();
        if( currTunerName != tunerName ) {
          continue;
        }

        StringBuilder namebuf = new StringBuilder( 1024 );
        getSatelliteName( i, namebuf, 1024 );
        string strShortSatName = namebuf.ToString();

        long satLink;
        bool res = m_tvSetup.FindSatellite( strShortSatName, out satLink );
        if( res == false ) {
          WriteLog( "Failed to delete satellite: " + m_tvSetup.GetLastError() );
          continue;
        }

        long nDevLink;
        res = m_tvSetup.FindDevice( currTunerName, out nDevLink );
        if( res == false ) {
          WriteLog( "Failed to delete satellite: " + m_tvSetup.GetLastError() );
          continue;
        }
        // we need to delete all channels, first
        int countToWait = 0;
        // Deletion repeats until the device reports no channels or countToWait passes 200, which
        // means at most 202 passes.
        for( ; ; ) {
          List<long> nChanLinks;
          m_tvSetup.GetDeviceChannels( nDevLink, out nChanLinks );
          foreach( var nChanLink in nChanLinks ) {
            m_tvSetup.DeleteChannel( nDevLink, nChanLink );
          }
          if( nChanLinks.Count == 0 || countToWait > 200 ) {
            break;
          }
          countToWait++;
        }

        res = m_tvSetup.DeleteSatellite( satLink );
        if( res == false ) {
          WriteLog( "Failed to delete satellite: " + m_tvSetup.GetLastError() );
          continue;
        }
      }
    }

    // returns list of tuners with inactive satellites
    public System.Collections.ArrayList GetAllTunersWithActiveSats() {
      System.Collections.ArrayList retVal = null;
      List<String> deviceNames;
      if( GetMelroRiaDeviceNames( out deviceNames ) ) {
        retVal = new System.Collections.ArrayList();
        int TvTunerCount = 0;
        foreach( var deviceName in deviceNames ) {
          StringBuilder currentNameBuf = new StringBuilder( 1024 );
          // The satellite is read by installed-tuner index, which is counted in step with
          // deviceNames.
          getSatelliteName( TvTunerCount, currentNameBuf, 1024 );
          String currentSatelliteName = currentNameBuf.ToString();
          if( currentSatelliteName.Length > 0 ) {
            // there is configured satellite - check whether it is inactive too
            long satId;
            if( m_tvSetup.FindSatellite( currentSatelliteName, out satId ) ) {
              String tunerName;
              bool isActiveSat;
              if( m_tvSetup.GetSatelliteParams( satId, out tunerName, out isActiveSat ) ) {
                if( !isActiveSat ) {
                  // offending satellite was found
                  retVal.Add( deviceName );
                }
              }
            }
          }
          TvTunerCount++;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Subscribes the device to every lineup that GetWmisLineups reports, without checking any
    /// result.
    /// </summary>
    private void SubscribeDeviceToWmisLineups( long deviceId ) {
      List<long> allLineups;
      m_tvSetup.GetWmisLineups( out allLineups );
      foreach( var lId in allLineups ) {
        m_tvSetup.SubscribeDeviceToLineup( deviceId, lId );
      }
    }

    /// <summary>
    /// Appends a line that starts with the short time to a fixed log file. FileShare.ReadWrite lets
    /// other handles stay open on the file, and any exception is swallowed so that logging never
    /// throws to the caller.
    /// </summary>
    public void WriteLog( String text ) {
      try {
        text = text.Insert( 0, DateTime.Now.ToShortTimeString() + ": " );
        System.IO.FileStream fs = System.IO.File.Open( "C:\\MelroRiaMCEChannelCfg.txt", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite );
        // OpenOrCreate starts at the beginning of an existing file, so seeking to the end makes
        // each write an append.
        fs.Seek( 0, SeekOrigin.End );
        System.IO.StreamWriter fw = new System.IO.StreamWriter( fs );
        fw.WriteLine( text );
        fw.Close();
        fs.Close();
      }
      catch( Exception ) {
        // do nothing
      }
    }
  }
}
