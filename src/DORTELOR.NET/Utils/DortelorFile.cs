/*
 * Opens a folder in the Windows shell with one item selected, reads a whole file into unmanaged
 * memory, and formats a byte count with a binary-unit suffix. The shell method turns each path
 * into an item ID list with SHParseDisplayName, passes them to SHOpenFolderAndSelectItems and then
 * frees them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Versioning;

namespace DORTELOR.NET.IO
{
    public static class DortelorFile
    {
[System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
    static extern int SHOpenFolderAndSelectItems(
        IntPtr pidlFolder,
        uint cidl,
        [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
        IntPtr[] apidl,
        uint dwFlags);

    [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
    static extern void SHParseDisplayName(
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string name,
        IntPtr bindingContext,
        [System.Runtime.InteropServices.Out] out IntPtr pidl,
        uint sfgaoIn,
        [System.Runtime.InteropServices.Out] out uint psfgaoOut);

    [SupportedOSPlatform("windows")]
    public static void OpenFolderAndSelectItem(string folderPath, string safeFileName)
    {
        IntPtr nativeFolder, nativeFile;
        IntPtr[] fileArray;

        uint psfgaoOut;

        SHParseDisplayName(folderPath, IntPtr.Zero, out nativeFolder, 0, out psfgaoOut);

        // A zero ID list means the folder path could not be parsed.
        if (nativeFolder == IntPtr.Zero)
        {
            throw new DirectoryNotFoundException($"Cannot find directory specified in parameter '{nameof(folderPath)}'. Parameter value '{folderPath}'");
        }

        SHParseDisplayName(Path.Combine(folderPath, safeFileName), IntPtr.Zero, out nativeFile, 0, out psfgaoOut);

        // A missing file is not an error: an empty array opens the folder with nothing selected.
        if (nativeFile == IntPtr.Zero)
        {
            fileArray = new IntPtr[] { };
        }
        else
        {
            fileArray = new IntPtr[] { nativeFile };
        }
        SHOpenFolderAndSelectItems(nativeFolder, (uint)fileArray.Length, fileArray, 0);

        // Both ID lists come from the shell and are freed with the COM task allocator, the file
        // list only if one was made.
        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(nativeFolder);
        if (nativeFile != IntPtr.Zero)
        {
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(nativeFile);
        }
    }

    /// <summary>
    /// Returns a pointer to an AllocHGlobal block holding the file's bytes; nothing here frees it,
    /// so the caller owns it and releases it with Marshal.FreeHGlobal.
    /// </summary>
    public static IntPtr ReadToHGlobal(string path, out int length)
    {
        using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192, FileOptions.None))
        {
            // Larger files are rejected because the length is returned as an int.
            if (file.Length > int.MaxValue)
                throw new IOException("File Size Exceeds Limit (2GB)");

            var pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(new IntPtr(file.Length));

            int x;
            // Write the file data directly to the Pointer
            while ((x = file.ReadByte()) != -1)
                System.Runtime.InteropServices.Marshal.WriteByte(pointer, (int)file.Position - 1, Convert.ToByte(x));

            length = (int)file.Length;

            return pointer;
        }
    }

    public static string LengthToString(long? length)
    {
        if (length == null) return null;
        long lengthInBytes = length.Value;

        string suffix;
        double readable;
        // Each case shifts by ten bits less than its unit, and the division by 1024 below finishes
        // the scaling with two decimals: 1536 bytes hits KB and gives 1.5 KB; 3145728 bytes hits
        // MB, shifts to 3072 and gives 3 MB.
        switch (Math.Abs(lengthInBytes))
        {
            case >= 0x1000000000000000: // Exabyte
                suffix = "EB";
                readable = (lengthInBytes >> 50);
                break;
            case >= 0x4000000000000:    // Petabyte
                suffix = "PB";
                readable = (lengthInBytes >> 40);
                break;
            case >= 0x10000000000:      // Terabyte
                suffix = "TB";
                readable = (lengthInBytes >> 30);
                break;
            case >= 0x40000000:         // Gigabyte
                suffix = "GB";
                readable = (lengthInBytes >> 20);
                break;
            case >= 0x100000:           // Megabyte
                suffix = "MB";
                readable = (lengthInBytes >> 10);
                break;
            case >= 0x400:              // Kilobyte
                suffix = "KB";
                readable = lengthInBytes;
                break;
            default:
                // Below 1024 the count is printed whole, e.g. 512 gives 512 B.
                return lengthInBytes.ToString("0 B");
        }
        
        // Divide by 1024 to get fractional value
        return (readable / 1024).ToString("0.## ", CultureInfo.InvariantCulture) + suffix;
    }
    }
}
