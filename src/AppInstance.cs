/*
 * Enforces a single running instance with a named mutex and can bring the first copy's window
 * forward when a second copy starts. Exists creates or opens the mutex. If the mutex already
 * existed, it looks for another process with the same module name and executable path, then
 * restores or foregrounds that process's main window. The mutex is kept in a static field so it
 * stays referenced for the life of the process.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Obritix.MAXState.Properties;

namespace Obritix.MAXState
{
  /// <summary>
  /// A simple Application class that uses an object<see cref="mutex"/> to insure only one instance of the application is creatd.
  /// The object<see cref="mutex"/> is created only once for all instances, the first time the class is accessed.
  /// </summary>
  internal sealed class AppInstance
  {
    const int SW_RESTORE = 9;
    /// <summary>
    /// Holds the mutex from the latest Exists call and is replaced on every call.
    /// </summary>
    private static Mutex mutex;

    [DllImport("User32.dll")]
    private static extern bool SetForegroundWindow(System.IntPtr hWnd);

    [DllImport("User32.dll")]
    private static extern bool IsIconic(System.IntPtr hWnd);

    [DllImport("User32.dll")]
    private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

    /// <summary>
    /// Determines whether a previous instance of the application exists.
    /// </summary>
    /// <param name="activateFirstInstance">true if the currently running instance of the app should be activated; otherwise false.</param>
    /// <param name="mutexName">The object mutex.</param>
    /// <returns>
    /// true if a previous instance exists; otherwise false.
    /// </returns>
    public static bool Exists(bool activateFirstInstance, string mutexName)
    {
      bool createdMutex;
      // initiallyOwned is false, so the mutex only marks that an instance exists and is never
      // acquired. createdMutex comes back false when another process already holds a mutex with
      // this name.
      mutex = new Mutex(false, mutexName, out createdMutex);

      // not created = previous instance of the mutex exists -> app is already running
      if (!createdMutex)
      {
        if (!activateFirstInstance)
          return true;
        
        // idenitfy the process by path
        var current = Process.GetCurrentProcess();
        var moduleName = current.MainModule.ModuleName;
        // GetProcessesByName takes the name without its extension, so a module named app.exe is
        // searched for as app.
        moduleName = moduleName.Substring(0, moduleName.IndexOf(".exe"));
        
        // get the other instance
        foreach (Process p in Process.GetProcessesByName(moduleName))
        {
          // Comparing the full file path as well excludes unrelated programs that only share the
          // executable's name. Skipping the own Id leaves only the earlier instance.
          if (p.Id != current.Id && p.MainModule.FileName == current.MainModule.FileName)
          {
            // if it has a different ID, and it has the same fileName as the current app, then it is the other instance.
            // If other instance is iconic (minimized), it needed to be restored...
            if (IsIconic(p.MainWindowHandle))
            {
              // A minimized window is only restored here and not also foregrounded. Either branch
              // stops after the first matching process.
              ShowWindow(p.MainWindowHandle, SW_RESTORE);
              break;
            }
            
            // set the other instance in forgrount windows
            SetForegroundWindow(p.MainWindowHandle);
            break;
          }
        }
        // Returns true whenever the mutex already existed, even if no matching process or window
        // was found.
        return true;
      }
      return false;
    }
}
}
