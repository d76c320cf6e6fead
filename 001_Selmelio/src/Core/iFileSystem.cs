/*
 * Declares the file system contract. It covers converting paths between local and public forms,
 * and creating, copying, moving, deleting and querying files and folders. It also covers directory
 * listings as DICTs, text, binary and JSON reads, and writes with or without an encoding or an out
 * error message. It states which file types and folders count as non-syncable.
 */
using System.Text;

namespace Selmelio.Core;

public interface iFileSystem
{
    string castURL(string fFilename);
    string Slash();
    /// <summary>
    /// Removes the byte order mark from the specified file 
    /// </summary>
    /// <param name="fURL">The file to fix</param>
    void bom_remove(string fURL);

        
    /// <summary>
    /// These three accept a path in either local or public form, and each returns a string path.
    /// </summary>
    string castLocalFile(string localOrPublicPath);
    string EnsureLocalPath(string localOrPublicPath);
    string EnsurePublicPath(string localOrPublicPath);

    bool copyFile(string fSource, string fDest);
    bool copyFolder(string sourceDirName, string destDirName);
    void createFolder(string fURL);
    void createFolderForFile(string fURL);
    void deleteFile(string fURL);
    void deleteFolder(string fURL);
    void doCreateFoldersForFile(string fURL);
    bool fileExists(string fURL);
    string filePrefix(string fFilename);
    DICT filesFoldersDict(string fRootFolder, bool fRecursive);
    string filesGetNewFilename(string fURL);
    bool filesIsFolderEmpty(string fFolder);
    bool folderExists(string fURL);
    string getFileExt(string fURL);
    DateTime getFileDate(string fURL);
    /// <summary>
    /// The result type depends on the fType string, so callers cast the object themselves.
    /// </summary>
    object getFileInfo(string fURL, string fType);
    string getFileName(string fURL);
    DICT getFolderDict(string fFolderPath);
    DICT getFilesDict(string fFolderPath);
    DICT getFilesDictRecursive(string fRootFolder);
    long getFileSize(string fURL);
    string getSizeFriendly(long fSize);
    string getURLFilename(string fURL);
    string getURLFolder(string fURL);
    string getURLFolderName(string fURL);
    bool isAllowedExt(string fURL);
    bool IsSyncableFileType(string ext);
    DICT ListFiles(string fFolder, string fExt);
    void moveFile(string fSource, string fDest);
    void moveFolder(string fSource, string fDest);
    string[] NonSyncableFileTypes();
    string[] NonSyncableFolders();

    byte[] ReadBinary(string url);
    /// <summary>
    /// ReadFile and readfile differ only by case: the first returns a StringBuilder, the second a
    /// string.
    /// </summary>
    StringBuilder ReadFile(string url);

    string readfile(string fURL);

    /// <summary>
    /// Returns a DICT read from a JSON file
    /// </summary>
    /// <param name="fURL">The path of the JSON file</param>
    /// <returns></returns>
    DICT readJSON(string fURL);

    void trashFile(string fURL);

    void writeFileBinary(string fURL, byte[] fBytes);
    /// <summary>
    /// Overloads that take errorMessage report failure through it alongside the bool, and the first
    /// also lets the caller choose the text encoding.
    /// </summary>
    bool WriteFile(string localOrPublicPath, string text, Encoding encoding, out string errorMessage);
    bool WriteFile(string localOrPublicPath, string text, out string errorMessage);
    bool WriteFile(string fURL, string fData);
    bool writeFileURL(string fURL, string fData);
    long FreeSpace();
}
