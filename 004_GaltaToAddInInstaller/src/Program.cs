using System.Reflection;
using System.Security;

namespace GaltaTo.AddInInstaller;

internal class Program
{
    /// <summary>
    /// CommonApplicationData is machine-wide, so writing or deleting here usually needs elevated
    /// rights.
    /// </summary>
    private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    /// <summary>
    /// Plug-in libraries are expected in per-version subfolders beside this installer, e.g.
    /// &lt;installer dir&gt;\Revit2024\GaltaTo.Toolbar.dll.
    /// </summary>
    private static readonly string? GardeniaRootDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// One template serves every version; only the Assembly element differs between the written
    /// files.
    /// </summary>
    private const string BaseText = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<RevitAddIns>\r\n    <AddIn Type=\"Application\">\r\n        <FullClassName>GaltaTo.Toolbar.Toolbar</FullClassName>\r\n        <ClientId>d7d9251f-d7e1-42d9-bbdd-5f61c390309f</ClientId>\r\n        <Name>GaltaToProjectSetup</Name>\r\n        <Assembly>ADD_IN_DIR</Assembly>\r\n        <VendorId>AECS</VendorId>\r\n        <VendorDescription>GaltaTo, galtato.com</VendorDescription>\r\n    </AddIn>\r\n</RevitAddIns>";

    public static void Main(string[] args)
    {
        // Only an exact, lowercase "remove" as the first argument uninstalls; any other arguments,
        // or none, install.
        if (args.Length != 0 && args[0] == "remove")
        {
            TryRemove();
            return;
        }

        Console.WriteLine("Creating manifest files... Please wait.");

        // Prints the template with the placeholder still unfilled.
        Console.WriteLine(BaseText);

        WriteFile2023();
        WriteFile2024();
        WriteFile2025();
        WriteFile2026();
    }

    private static void TryRemove()
    {
        var removeFile2023 = AppData + @"\Autodesk\Revit\Addins\2023\GARDENIAToolbar.addin";
        var removeFile2024 = AppData + @"\Autodesk\Revit\Addins\2024\GARDENIAToolbar.addin";
        var removeFile2025 = AppData + @"\Autodesk\Revit\Addins\2025\GARDENIAToolbar.addin";
        var removeFile2026 = AppData + @"\Autodesk\Revit\Addins\2026\GARDENIAToolbar.addin";

        var files = new List<string>();

        files.Add(removeFile2023);
        files.Add(removeFile2024);
        files.Add(removeFile2025);
        files.Add(removeFile2026);

        foreach(var file in files)
        {
            try
            {
                // File.Delete does nothing when the file is absent but its folder exists, so only
                // a missing version folder throws here. Any other exception, such as access
                // denied, is not caught and stops the remaining deletions.
                File.Delete(file);
            }
            catch (DirectoryNotFoundException)
            {
                // the manifest directory does not exist, this Revit version is probably not installed
            }
        }
    }

    private static void WriteFile2023()
    {
        var dllPath = GardeniaRootDir + @"\Revit2023\GaltaTo.Toolbar.dll";

        var filePath = AppData + @"\Autodesk\Revit\Addins\2023\GARDENIAToolbar.addin";

        // Fills the single ADD_IN_DIR placeholder with the full library path for this version, escaped
        // for XML.
        var text = BaseText.Replace("ADD_IN_DIR", SecurityElement.Escape(dllPath));

        Console.WriteLine(text);

        try
        {
            // WriteAllText overwrites an existing manifest but does not create folders, so a
            // missing version folder raises DirectoryNotFoundException, which is taken as "not
            // installed". Other failures propagate and skip the later versions.
            File.WriteAllText(filePath, text);
        }
        catch (DirectoryNotFoundException)
        {
            // could not find the manifest directory, Revit 2023 is probably not installed
        }
    }

    private static void WriteFile2024()
    {
        var dllPath = GardeniaRootDir + @"\Revit2024\GaltaTo.Toolbar.dll";

        var filePath = AppData + @"\Autodesk\Revit\Addins\2024\GARDENIAToolbar.addin";

        var text = BaseText.Replace("ADD_IN_DIR", SecurityElement.Escape(dllPath));

        Console.WriteLine(text);

        try
        {
            File.WriteAllText(filePath, text);
        }
        catch (DirectoryNotFoundException)
        {
            // could not find the manifest directory, Revit 2024 is probably not installed
        }
    }

    private static void WriteFile2025()
    {
        var dllPath = GardeniaRootDir + @"\Revit2025\GaltaTo.Toolbar.dll";

        var filePath = AppData + @"\Autodesk\Revit\Addins\2025\GARDENIAToolbar.addin";

        var text = BaseText.Replace("ADD_IN_DIR", SecurityElement.Escape(dllPath));

        Console.WriteLine(text);

        try
        {
            File.WriteAllText(filePath, text);
        }
        catch (DirectoryNotFoundException)
        {
            // could not find the manifest directory, Revit 2025 is probably not installed
        }
    }

    private static void WriteFile2026()
    {
        var dllPath = GardeniaRootDir + @"\Revit2026\GaltaTo.Toolbar.dll";

        var filePath = AppData + @"\Autodesk\Revit\Addins\2026\GARDENIAToolbar.addin";

        var text = BaseText.Replace("ADD_IN_DIR", SecurityElement.Escape(dllPath));

        Console.WriteLine(text);

        try
        {
            File.WriteAllText(filePath, text);
        }
        catch (DirectoryNotFoundException)
        {
            // could not find the manifest directory, Revit 2026 is probably not installed
        }
    }
}
