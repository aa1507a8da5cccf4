/*
 * Creates and deletes .lnk files on the current user's desktop. CreateDesktopShortcut late-binds
 * to the WScript.Shell COM object through reflection. It asks that object for a shortcut object at
 * the desktop path, sets the shortcut's fields, and writes the file only when Save is invoked.
 * Both methods build the path the same way, so shortcutName is the full file name, extension
 * included.
 */
using System;
using System.IO;
using System.Reflection;

namespace BrilaLix.Common
{
    /// <summary>
    /// Desktop shortcuts (.lnk), written through the Windows shell's WScript.Shell object.
    /// </summary>
    public static class ShortcutHelper
    {
        public static void CreateDesktopShortcut(string shortcutName, string iconPath, string targetPath, string args, string workingDir)
        {
            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
            object link = Call(shell, "CreateShortcut", BindingFlags.InvokeMethod, DesktopPath(shortcutName));
            Call(link, "TargetPath", BindingFlags.SetProperty, targetPath);
            Call(link, "Arguments", BindingFlags.SetProperty, args);
            Call(link, "IconLocation", BindingFlags.SetProperty, iconPath);
            Call(link, "WorkingDirectory", BindingFlags.SetProperty, workingDir);
            Call(link, "Save", BindingFlags.InvokeMethod);
        }

        public static void DeleteDesktopShortcut(string shortcutName)
        {
            File.Delete(DesktopPath(shortcutName));
        }

        private static string DesktopPath(string shortcutName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), shortcutName);
        }

        /// <summary>
        /// Invokes a COM member by name; the flags select whether it is a method call or a property
        /// set.
        /// </summary>
        private static object Call(object target, string member, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(member, flags, null, target, args);
        }
    }
}
