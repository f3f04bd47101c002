/*
 * Finds uninstall entries for Silverlight out-of-browser applications whose names match the first
 * argument, or every application folder when it is "all", and launches each entry's uninstaller.
 * Candidate names come from folder names under the per-user OutOfBrowser directory plus matching
 * subkeys of the current user's Uninstall registry key. Each name is then looked up under that
 * key, and its UninstallString is split into an executable file name, resolved inside the
 * last-sorting Silverlight install directory, and its arguments. Any exception, including a
 * missing argument or no match, ends in an error message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;


namespace TWS_UninstallAllCaller
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                if (args.Length >= 1)
                {
                    List<string> _Uninstalls = new List<string>();
                    string _OutOfBrowserPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Silverlight\OutOfBrowser");
                    if (args[0] == "all")
                    {
                        _Uninstalls = Directory.GetDirectories(_OutOfBrowserPath).Select(u => Path.GetFileName(u)).ToList();
                    }
                    else
                    {
                        // Folder names are kept when they contain the argument, compared in lower
                        // case, so "srv" matches "App-SRV01".
                        _Uninstalls = Directory.GetDirectories(_OutOfBrowserPath).Where(u => Path.GetFileName(u).ToLower().Contains(args[0].ToLower())).Select(u => Path.GetFileName(u)).ToList();
                    }

                    RegistryKey _UninstallKey =
                            Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

                    // The registry names are filtered by the argument even when it is "all", so in
                    // that case only subkeys containing "all" are added.
                    foreach (string _EntryName in _UninstallKey.GetSubKeyNames().Where(u => u.ToLower().Contains(args[0].ToLower())))
                    {
                        if (!_Uninstalls.Contains(_EntryName)) _Uninstalls.Add(_EntryName);
                    }

                    if (_Uninstalls.Count() > 0)
                    {
                        foreach (string _Uninstall in _Uninstalls)
                        {
                            RegistryKey _ClientKey = _UninstallKey.OpenSubKey(_Uninstall);
                            // Folder names with no Uninstall subkey of the same name are skipped
                            // here.
                            if (_ClientKey != null)
                            {
                                string _UninstallString = (string)_ClientKey.GetValue("UninstallString");
                                // The executable's path, quoted or not, ends at ".exe": only its file
                                // name is kept, and the rest of the command is passed as its arguments.
                                int _End = _UninstallString.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4;
                                // For "C:\Dir\tool.exe" /x app, the first part becomes tool.exe
                                // and the second /x app.
                                string[] _Split = { Path.GetFileName(_UninstallString.Substring(0, _End).Trim('"')), _UninstallString.Substring(_End).TrimStart('"').Trim() };
                                string _Uninstaller = Path.Combine(
                                     Directory.GetDirectories(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Microsoft Silverlight")).OrderBy(u => u).Last(),
                                     _Split[0]);
                                string _Options = String.Join(" ", _Split.Skip(1));

                                // The process is not awaited, so several uninstallers may run at
                                // once.
                                Process.Start(_Uninstaller, _Options);
                                _ClientKey.Close();
                            }
                        }
                        _UninstallKey.Close();
                        return;
                    }
                    else

                        throw new Exception("No TWS Caller detect on the server " + args[0]);
                }
                else
                    throw new Exception("You must enter the name of the TWS server as a parameter.");
            }
            catch (Exception _Ex)
            {
                MessageBox.Show(_Ex.Message,"ERROR",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }
    }
}
