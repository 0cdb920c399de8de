/*
 * Calls the installer's Program.Main through reflection, with no arguments to install and with
 * "remove" to uninstall, and checks the add-in manifest files it writes and deletes. The paths are
 * built from CommonApplicationData joined with backslash segments, one manifest per Revit version,
 * matching how the installer names them. Comparing against the files present before the run means
 * files already in the folder don't affect the test, and the finally block deletes the manifests
 * even when an assertion fails.
 */
using System.Reflection;
using System.Xml.Linq;

namespace GaltaTo.Tests.Installer;

public class InstallerTests
{
    /// <summary>
    /// Loading by assembly name needs the installer assembly to be resolvable from the test output.
    /// </summary>
    private static readonly Assembly Installer = Assembly.Load("GaltaTo.AddInInstaller");

    private static void Run(params string[] args) =>
        Installer.GetType("GaltaTo.AddInInstaller.Program")!.GetMethod("Main")!.Invoke(null, new object[] { args });

    [Fact]
    public void Install_writes_a_manifest_per_version_and_remove_deletes_them()
    {
        // The installer joins Windows paths to this machine's CommonApplicationData (/usr/share), so
        // here each manifest is one file in /usr named "share\Autodesk\Revit\Addins\<version>\...".
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        var versions = new[] { "2023", "2024", "2025", "2026" };
        var manifests = versions.Select(v => appData + @"\Autodesk\Revit\Addins\" + v + @"\GARDENIAToolbar.addin").ToArray();
        var folder = Path.GetDirectoryName(manifests[0])!;
        // A snapshot of the existing files, so that only the files this run adds are compared.
        var before = Directory.GetFiles(folder);
        try
        {
            Run();

            Assert.Equal(manifests.OrderBy(f => f), Directory.GetFiles(folder).Except(before).OrderBy(f => f));
            foreach (var (version, manifest) in versions.Zip(manifests))
            {
                var addIn = XDocument.Load(manifest).Root!.Element("AddIn")!;
                Assert.Equal("GaltaTo.Toolbar.Toolbar", addIn.Element("FullClassName")!.Value);
                // Each version points at its own build: the installer's folder, then
                // "Revit<version>", then the toolbar DLL.
                Assert.Equal(Path.GetDirectoryName(Installer.Location) + @"\Revit" + version + @"\GaltaTo.Toolbar.dll", addIn.Element("Assembly")!.Value);
            }

            Run("remove");

            Assert.Equal(before, Directory.GetFiles(folder));
        }
        finally
        {
            // File.Delete does not throw for a missing file, so cleanup works after a successful
            // remove too.
            foreach (var manifest in manifests) { File.Delete(manifest); }
        }
    }
}
