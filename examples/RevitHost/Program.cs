// Plays the host's part, and no more, on the Revit stand-in: an open project, the add-in loaded
// through its manifest, its start-up, its ribbon button's command, the message loop while its
// window is open, and its shut-down.
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

internal static class Program
{
    [STAThread]
    private static int Main()
    {
        // 1. The open project: a level, two rooms, a ceiling type and a wall type (feet).
        var doc = new Document();
        var level = new Level(doc, "RDC", 0);
        AddRoom(level, "Salon", 0, 0, 20, 13);
        AddRoom(level, "Chambre", 20, 0, 12, 13);
        _ = new CeilingType(doc, "Plafond plâtre");
        _ = new WallType(doc, "Cloison 72/48");
        _ = new UIApplication { ActiveUIDocument = new UIDocument(doc) };
        // WPF's dispatcher, which Revit's own message loop runs.
        var wpf = new Application { ShutdownMode = ShutdownMode.OnLastWindowClose };

        // 2. The manifest, the assembly it names and the application class it gives.
        var folder = AppContext.BaseDirectory;
        var addIn = XDocument.Load(Path.Combine(folder, "DorvaVan.addin")).Root!
            .Elements("AddIn").Single(a => (string?)a.Attribute("Type") == "Application");
        var assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")!));
        var application = (IExternalApplication)Activator.CreateInstance(
            assembly.GetType((string)addIn.Element("FullClassName")!, throwOnError: true)!)!;

        // 3. Start-up, and the ribbon the add-in built.
        var controlled = new UIControlledApplication();
        var started = application.OnStartup(controlled);
        Console.WriteLine($"OnStartup: {started}");
        if (started != Result.Succeeded) return 1;
        PushButton? button = null;
        foreach (var tab in controlled.RibbonTabs)
            foreach (var panel in controlled.GetRibbonPanels(tab))
                foreach (var item in panel.GetItems().OfType<PushButton>())
                {
                    Console.WriteLine($"Tab '{tab}', panel '{panel.Name}', button '{item.ItemText.Replace('\n', ' ')}': {item.ClassName}");
                    button ??= item;
                }

        // 4. The button's command, as Revit runs it, then the message loop while its window is open.
        var result = Result.Failed;
        if (button != null)
        {
            var command = (IExternalCommand)Activator.CreateInstance(
                Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, throwOnError: true)!)!;
            var message = string.Empty;
            result = command.Execute(new ExternalCommandData(), ref message, new ElementSet());
            Console.WriteLine($"{button.ClassName}: {result} {message}");
            if (result == Result.Succeeded && wpf.Windows.Count > 0) wpf.Run();
        }
        Console.WriteLine($"OnShutdown: {application.OnShutdown(controlled)}");
        return result == Result.Succeeded ? 0 : 1;

        void AddRoom(Level on, string name, double x, double y, double width, double depth)
            => _ = new Room(on, name, new XYZ(x, y, 0), new XYZ(x + width, y, 0),
                new XYZ(x + width, y + depth, 0), new XYZ(x, y + depth, 0));
    }
}
