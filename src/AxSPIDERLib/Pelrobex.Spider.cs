/*
 * Carries loader download progress in two small event classes and unpacks a compressed file into a
 * folder through the Windows Shell. Extract copies the archive's items into a fresh GUID-named
 * subfolder, waits for them to appear, moves its top-level files up into the output folder and
 * then deletes the subfolder.
 */
using System;
using System.IO;
using AxSPIDERLib;
using EvdeVel.Common;
using System.Runtime.CompilerServices;

namespace AxSPIDERLib
{
    /// <summary>
    /// Holds overall progress as file number fileNo of totalFiles, with a text description.
    /// </summary>
    public class ILoaderEvents_OnDownloadProgressEvent
    {
        public int fileNo;
        public int totalFiles;
        public String description;

        public ILoaderEvents_OnDownloadProgressEvent(int fileNo, int totalFiles, String description)
        {
            this.fileNo = fileNo;
            this.totalFiles = totalFiles;
            this.description = description;
        }
    }

    /// <summary>
    /// Holds the progress of a single file as a percentage.
    /// </summary>
    public class ILoaderEvents_OnFileDownloadProgressEvent
    {
        public int percentage;

        public ILoaderEvents_OnFileDownloadProgressEvent(int percentage)
        {
            this.percentage = percentage;
        }
    }
}

namespace EvdeVel.Spider
{
    public static class CabUtility
    {
        public static String Extract(String compressedFile, String outputFolder)
        {
            // The new GUID-named folder holds only this extraction, so the later file listing sees
            // none of outputFolder's existing files.
            String uniqueDirName = Guid.NewGuid().ToString();
            String extractDir = Path.Combine(outputFolder, uniqueDirName);
            Directory.CreateDirectory(extractDir);

            Type shellApplicationType = Type.GetTypeFromProgID("Shell.Application");
            Object shell = Activator.CreateInstance(shellApplicationType);

            // CopyHere needs to be ran on an actual Folder object and not a string
            Object desFolder = shellApplicationType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, shell, new Object[] { extractDir });

            // CopyHere Options
            const int FOF_SILENT = 0x0004;
            const int FOF_NOCONFIRMATION = 0x0010;
            const int FOF_NOCONFIRMMKDIR = 0x0200;
            // The flags are distinct bits, so adding them gives the same value as OR: 0x0004 +
            // 0x0010 + 0x0200 = 0x0214.
            const int UseYesForAll = FOF_SILENT + FOF_NOCONFIRMATION + FOF_NOCONFIRMMKDIR;

            // CopyHere needs to be ran on an actual Folder object, so:
            Object srcFolder = shellApplicationType.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, shell, new Object[] { compressedFile });
            Shell32.Folder srcFiles = (Shell32.Folder)srcFolder;
            Shell32.Folder destination = (Shell32.Folder)desFolder;

            // CopyHere may return before the copy finishes, so wait until every item is there.
            int itemCount = 0;
            foreach (var file in srcFiles.Items())
            {
                destination.CopyHere(file, UseYesForAll);
                itemCount++;
            }
            // Polls every 100 ms and counts both files and folders, so it can be compared with the
            // items copied from the archive's top level.
            while (Directory.GetFileSystemEntries(extractDir).Length < itemCount)
            {
                System.Threading.Thread.Sleep(100);
            }

            DirectoryInfo parentDir = new DirectoryInfo(extractDir);
            FileInfo[] fileList = parentDir.GetFiles();
            String moveFileName = String.Empty;
            String destFilePath = String.Empty;
            foreach (FileInfo fileInfo in fileList)
            {
                moveFileName = Path.GetFileName(fileInfo.FullName);
                destFilePath = Path.Combine(outputFolder, moveFileName);

                // File.Move throws if the destination exists, so an earlier file of the same name
                // is deleted first.
                if (File.Exists(destFilePath))
                {
                    File.Delete(destFilePath);
                }
                File.Move(fileInfo.FullName, destFilePath);
            }

            // Deletes the temporary folder with anything left in it, such as subfolders the shell
            // copied out of the archive.
            parentDir.Delete(true);

            // Only the last moved file's name is returned, and it stays String.Empty when there
            // are no top-level files.
            return moveFileName;
        }
    }
}
