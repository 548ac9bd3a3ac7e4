/*
 * Wraps a native bridge library loaded from the source's directory and exposes its trial-status,
 * registration-info and registration-dialog exports as managed methods. The three-argument
 * constructor loads the library and the finalizer frees it. Each bridge method looks up its export
 * by name with GetProcAddress and turns it into a stdcall delegate on every call. ConfigureSource
 * opens a configuration dialog and passes it this instance plus MethodInfo objects looked up by
 * name through reflection, so those public method names must stay as they are. When no library is
 * loaded, the bridge methods return defaults instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelroRia.nortemex
{
  public class Configuration
  {

    private string sourceName;
    private string sourceRegPath;
    private string sourceDirPath;
    /// <summary>
    /// Module handle from LoadLibraryW. Zero means no library, which the parameterless constructor
    /// leaves in place and every bridge method and the finalizer check first.
    /// </summary>
    private IntPtr m_ControlDLL;
    private static string moduleFile = "NorteMexBridge.dll";

    [DllImport("kernel32.dll")]
    public static extern IntPtr LoadLibraryW([In] [MarshalAs(UnmanagedType.LPWStr)] string lpLibFileName);
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);
    [DllImport("kernel32.dll")]
    private static extern bool FreeLibrary(IntPtr lib);

    /// <summary>
    /// Both StringBuilders are marshalled as wide-character buffers for the native side to fill,
    /// with each capacity passed alongside.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate Int32 DVBSBridge_GetRegistrationInfo([MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder namebuf, Int32 namebuf_size,
                                                          [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder keybuf, Int32 keybuf_size);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate Int32 DVBSBridge_IsTrialVersion(ref UInt32 daysLeft);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate Int32 DVBSBridge_RegisterDialog(IntPtr parentWnd);
    
    public Configuration()
    {
      m_ControlDLL = IntPtr.Zero;
    }

    public Configuration(string source_name, string reg_path, string dir_path)
    {
      sourceName = source_name;
      sourceRegPath = reg_path;
      sourceDirPath = dir_path;
      // For dir_path "C:\Src" this yields "C:\Src\NorteMexBridge.dll". A trailing backslash in
      // dir_path produces a doubled separator.
      string full_path = sourceDirPath + @"\" + moduleFile;
      m_ControlDLL = LoadLibraryW(full_path);
    }

    /// <summary>
    /// No Dispose exists, so the library is only released when the garbage collector finalizes this
    /// instance.
    /// </summary>
    ~Configuration()
    {
      if (m_ControlDLL != IntPtr.Zero)
        FreeLibrary(m_ControlDLL);
    }
    
    public bool InstallSource(string template_reg_path, string template_dir_path)
    {
      return true;
    }

    public bool PreConfigureSource()
    {
      return true;
    }

    public bool PreDeleteSource()
    {
      return true;
    }

    public bool ConfigureSource()
    {
      Type me = this.GetType();
      // GetMethod returns null for any name that no longer matches a public method here.
      MelroRia.Config.SourceConfigDlg dlg = new MelroRia.Config.SourceConfigDlg(sourceName, this, 
                                                                       me.GetMethod("SaveConfiguration"), 
                                                                       me.GetMethod("LoadConfiguration"),
                                                                       me.GetMethod("IsTrialVersion"),
                                                                       me.GetMethod("GetRegistrationInfo"),
                                                                       me.GetMethod("RegisterKeyDialog"));
      dlg.ShowDialog();
      // A form shown with ShowDialog is not disposed on close, hence the explicit Dispose.
      dlg.Dispose();
      return true;
    }

    /// <summary>
    /// Reports a trial unless the library is loaded and its export returns 0. daysLeft is only
    /// written by native code.
    /// </summary>
    public bool IsTrialVersion(ref UInt32 daysLeft)
    {
      bool trial = true;
      if (m_ControlDLL != IntPtr.Zero)
      {
        IntPtr aux = GetProcAddress(m_ControlDLL, "DVBSBridge_IsTrialVersion");
        DVBSBridge_IsTrialVersion fun = (DVBSBridge_IsTrialVersion)Marshal.GetDelegateForFunctionPointer(aux, typeof(DVBSBridge_IsTrialVersion));
        Int32 res = fun(ref daysLeft);
        if (res == 0)
          trial = false;
      }
      return trial;
    }

    public void RegisterKeyDialog(IntPtr parentWnd)
    {
      if (m_ControlDLL != IntPtr.Zero)
      {
        IntPtr aux = GetProcAddress(m_ControlDLL, "DVBSBridge_RegisterDialog");
        DVBSBridge_RegisterDialog fun = (DVBSBridge_RegisterDialog)Marshal.GetDelegateForFunctionPointer(aux, typeof(DVBSBridge_RegisterDialog));
        fun(parentWnd);
      }
    }

    /// <summary>
    /// Returns the export's result, or 0 with the buffers untouched when no library is loaded.
    /// </summary>
    public Int32 GetRegistrationInfo(ref System.Text.StringBuilder userName, Int32 userNameSize,
                                    ref System.Text.StringBuilder key, Int32 keySize)
    {
      if (m_ControlDLL != IntPtr.Zero)
      {
        IntPtr aux = GetProcAddress(m_ControlDLL, "DVBSBridge_GetRegistrationInfo");
        DVBSBridge_GetRegistrationInfo fun = (DVBSBridge_GetRegistrationInfo)Marshal.GetDelegateForFunctionPointer(aux, typeof(DVBSBridge_GetRegistrationInfo));
        return fun(userName, userNameSize, key, keySize);
      }
      return 0;
    }

    /// <summary>
    /// Intentionally empty, invoked by the dialog through reflection.
    /// </summary>
    public void LoadConfiguration()
    { 
    }

    public void SaveConfiguration()
    {
    }
  }
}
