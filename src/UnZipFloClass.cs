/*
 * Extracts a zip archive into a directory with SharpZipLib, recreating its folders and copying
 * each file entry in 2048-byte chunks. IsInsideDir checks each entry's directory and file path
 * against the target directory, and entries that resolve outside it are skipped. Returns the name
 * of the last file at the archive's root, a single space if there is none, or "1; " plus the
 * message if an exception stops extraction.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// Zip解压类
/// </summary>
public class UnZipFloClass
{
    /// <summary>
    /// 解压文件到指定的目录中
    /// </summary>
    /// <param name="TargetFile">指定的目标文件</param>
    /// <param name="fileDir">解压到的目录</param>
    public static string unZipFile(string TargetFile, string  fileDir)
    {
        string rootFile = " ";
        try
        {
            //读取压缩文件(zip文件)，准备解压缩
            using ZipInputStream s = new ZipInputStream(File.OpenRead(TargetFile.Trim()));
            ZipEntry theEntry;
            // path carries over between entries and is only reassigned by the branches below.
            string path = fileDir;
            string rootDir = " ";
            while ((theEntry = s.GetNextEntry()) != null)
            {
                // rootDir is the entry's first folder segment plus a slash when the folder name
                // contains "/", otherwise the whole folder name.
                rootDir = Path.GetDirectoryName(theEntry.Name);  //得到根目录文件夹名
                if (rootDir.IndexOf("/") >= 0)
                {
                    rootDir = rootDir.Substring(0, rootDir.IndexOf("/") + 1);
                }
                string dir = Path.GetDirectoryName(theEntry.Name); //得到压缩文件的所有文件夹名
                string fileName = Path.GetFileName(theEntry.Name); //得到压缩文件的所有文件名
                if (!IsInsideDir(fileDir, fileDir + "/" + dir + "/"))
                {
                    continue;
                }
                //创建压缩文件中的文件夹目录
                if (dir != "")
                {
                    path = fileDir + "/" + dir;  //在指定的目录中创建该目录
                    if (!Directory.Exists(fileDir + "/" + dir))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                else if (dir == "" && fileName != String.Empty)  //在根目录中的文件
                {
                    // For a root entry such as "x.txt", dir and rootDir are both empty, so the
                    // check below resets path to fileDir plus "/".
                    path = fileDir;
                    rootFile = fileName;
                }
                else if (dir != "" && fileName != String.Empty)  //根目录下的文件夹下的文件
                {
                    if (dir.IndexOf("/") > 0)   //在根目录下的文件夹下再建文件夹
                    {
                        path = fileDir + "/" + dir;
                    }
                }
                if (dir == rootDir)  //指定文件保存的路径
                {
                    path = fileDir + "/" + rootDir;
                }
                //创建压缩文件中的文件
                if (fileName != String.Empty)
                {
                    if (!IsInsideDir(fileDir, path + "/" + fileName))
                    {
                        continue;
                    }
                    //解压压缩文件中的文件
                    using FileStream fs = File.Create(path + "/" + fileName);
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        // Read returns the bytes of the current entry only and 0 at its end, which
                        // ends this file's copy.
                        size = s.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            fs.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fs.Close();
                }
            }
            s.Close();
            return rootFile;
        }
        catch (Exception ex)
        {
            return "1; " + ex.Message;
        }
    }

    private static bool IsInsideDir(string baseDir, string target)
    {
        // The "/" added before resolving stops a sibling such as "out2" from matching base "out";
        // the ordinal StartsWith is case-sensitive.
        string basePath = Path.GetFullPath(baseDir + "/");
        string fullTarget = Path.GetFullPath(target);
        return fullTarget.StartsWith(basePath, StringComparison.Ordinal);
    }

}
