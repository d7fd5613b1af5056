using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace DORTELOR.NET.IO;

public static class DortelorDirectory
{
    private static readonly Assembly _EntryAssembly = Assembly.GetEntryAssembly();
    private static readonly string _TempPath = Path.GetTempPath();
    private static readonly string _DirectorySeparatorCharAsString = Path.DirectorySeparatorChar.ToString();

    /// <summary>
    /// Generates the Application Temporary Directory Path by joining the system-default temporary directory <see cref="Path.GetTempPath"/> with the entry assembly name
    /// <example>Typically <c>C:\Users\<b>&lt;Username&gt;</b>\AppData\Local\Temp\<b>&lt;ApplicationName&gt;\</b></c></example>
    /// </summary>
    /// <param name="create">Whether the directory should be created if it doesn't exist. <c>true</c> will cause the directory to be created if it doesn't exist. Default <c>false</c></param>
    /// <returns>The path of the application's temporary directory</returns>
    public static string GetApplicationTempDirectory(bool create = false)
    {
        var appTempPath = Path.Combine(_TempPath, _EntryAssembly.GetName().Name);
        if (create && !Directory.Exists(appTempPath))
        {
            Directory.CreateDirectory(appTempPath);
        }
        return appTempPath + _DirectorySeparatorCharAsString;
    }

    /// <summary>
    /// Generates the Application Sub Folder Path by joining the current user's local application data directory <see cref="Environment.SpecialFolder.LocalApplicationData"/> with a directory named <c>"DORTELOR"</c> and the entry assembly name
    /// <example>Typically <c>C:\Users\<b>&lt;Username&gt;</b>\AppData\Local\<b>DORTELOR\&lt;ApplicationName&gt;\</b></c></example>
    /// </summary>
    /// <param name="create">Whether the directory should be created if it doesn't exist. <c>true</c> will cause the directory to be created if it doesn't exist. Default <c>false</c></param>
    /// <returns>The path of the application's local data directory in the format: <c><b>Environment.SpecialFolder.LocalApplicationData</b>\ICA\<b>&lt;ApplicationName&gt;\</b></c></returns>
    public static string GetApplicationLocalAppDataDirectory(bool create = false)
    {
        return GetApplicationLocalAppDataDirectory(_EntryAssembly.GetName().Name, create);
    }


    /// <summary>
    /// Generates the Application Sub Folder Path by joining the current user's local application data directory <see cref="Environment.SpecialFolder.LocalApplicationData"/> with a directory named <c>"DORTELOR"</c> and the given application name
    /// <example>Typically <c>C:\Users\<b>&lt;Username&gt;</b>\AppData\Local\<b>DORTELOR\&lt;ApplicationName&gt;\</b></c></example>
    /// </summary>
    /// <param name="appName">The name of the application's directory</param>
    /// <param name="create">Whether the directory should be created if it doesn't exist. <c>true</c> will cause the directory to be created if it doesn't exist. Default <c>false</c></param>
    /// <returns>The path of the application's local data directory in the format: <c><b>Environment.SpecialFolder.LocalApplicationData</b>\ICA\<b>&lt;ApplicationName&gt;\</b></c></returns>
    public static string GetApplicationLocalAppDataDirectory(string appName, bool create = false)
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORTELOR", appName);
        if (create && !Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path + _DirectorySeparatorCharAsString;
    }

    /// <summary>
    /// Returns the local application data directory for the username under <see cref="WindowsIdentity.GetCurrent()"/>
    /// <example>Typically <c>C:\Users\<b>&lt;Username&gt;</b>\AppData\Local\</c></example>
    /// </summary>    
    /// <returns>The path of the local application data directory for the username under <see cref="WindowsIdentity.GetCurrent()"/>, in the format: <c>C:\Users\<b>&lt;Username&gt;</b>\AppData\Local</c></returns>
    public static string GetLocalAppDataDirectory()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + _DirectorySeparatorCharAsString;
    }
    
    /// <summary>
    /// Returns the directory of the executable that started the current application, taken from the location of the entry assembly.
    /// </summary>    
    /// <returns>The directory of the executable that started the currently executing application. Returned in the format <c><b>&lt;Path&gt;</b>\</c></returns>
    public static string GetApplicationExeDirectory()
    {
        var exeFileInfo = new FileInfo(_EntryAssembly.Location);
        return exeFileInfo.DirectoryName + _DirectorySeparatorCharAsString;
    }
}
