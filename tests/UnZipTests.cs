/*
 * Tests UnZipFloClass.unZipFile on archives built by Zip, whose entries each hold their own name
 * as UTF-8 text, so a file's content shows it came from the right entry.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

public class UnZipTests
{
    static string Zip(string folder, params string[] names)
    {
        string file = Path.Combine(folder, "test.zip");
        using (ZipOutputStream zip = new ZipOutputStream(File.Create(file)))
        {
            foreach (string name in names)
            {
                zip.PutNextEntry(new ZipEntry(name));
                zip.Write(Encoding.UTF8.GetBytes(name));
            }
        }
        return file;
    }

    [Fact]
    public void UnpacksEveryFileIntoItsOwnFolderTwiceAndReturnsTheTopFile()
    {
        string root = Directory.CreateTempSubdirectory().FullName, dir = root + "/out";
        string[] names = { "top.txt", "a/b/x", "a/c/y", "a/b/z" };
        string zip = Zip(root, names);
        Directory.CreateDirectory(dir);

        // A second extraction into the same folder must return the same name and still leave
        // exactly four files, so existing files are overwritten.
        for (int run = 0; run < 2; run++)
        {
            Assert.Equal("top.txt", UnZipFloClass.unZipFile(zip, dir));
            foreach (string name in names)
            {
                Assert.Equal(name, File.ReadAllText(dir + "/" + name));
            }
        }
        Assert.Equal(4, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void MissingArchiveAndClimbingEntry()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        // A missing archive yields a result starting with "1; " rather than a file name.
        Assert.StartsWith("1; ", UnZipFloClass.unZipFile(root + "/missing.zip", root));

        Directory.CreateDirectory(root + "/out");
        // The entry "../out.txt" would land in root if followed; the test requires that nothing is
        // written there.
        UnZipFloClass.unZipFile(Zip(root, "../out.txt"), root + "/out");
        Assert.False(File.Exists(root + "/out.txt"));
    }
}
