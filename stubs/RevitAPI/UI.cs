// Stand-in for the Revit API's user interface (Autodesk.Revit.UI, .UI.Selection), which can't be
// had here. Only the members that the add-in, its tests and its example call. The host (tests,
// example) makes the running session, fills the user's clicks, and reads back the ribbon that the
// add-in built.
using Autodesk.Revit.DB;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData { }

    /// <summary>The running session; the last one made is the one that external events run with.</summary>
    public class UIApplication
    {
        internal static UIApplication? Running { get; private set; }

        public UIApplication() { Running = this; }

        /// <summary>Null when no document is open.</summary>
        public UIDocument? ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public enum ExternalEventRequest { Accepted, Denied }

    public class ExternalEvent : IDisposable
    {
        private IExternalEventHandler? _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

        /// <summary>Runs the handler with the running session at once, as Revit does when it is idle.</summary>
        public ExternalEventRequest Raise()
        {
            if (_handler == null || UIApplication.Running == null) return ExternalEventRequest.Denied;
            _handler.Execute(UIApplication.Running);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose() => _handler = null;
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new();

        /// <summary>Stand-in only: the tabs made so far, for the host to show.</summary>
        public IEnumerable<string> RibbonTabs => _tabs.Keys;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName))
                throw new Exceptions.ArgumentException($"A tab named '{tabName}' already exists.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.TryGetValue(tabName, out var panels))
                throw new Exceptions.ArgumentException($"There is no tab named '{tabName}'.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs[tabName].ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var button = new PushButton((PushButtonData)itemData);
            _items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItemData
    {
        private protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string? ToolTip { get; set; }
        public string? LongDescription { get; set; }
        public ImageSource? Image { get; set; }
        public ImageSource? LargeImage { get; set; }
    }

    public abstract class RibbonItem
    {
        private protected RibbonItem(string name, string itemText) { Name = name; ItemText = itemText; }
        public string Name { get; }
        public string ItemText { get; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Name, data.Text)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document _document;

        internal Selection(Document document) { _document = document; }

        /// <summary>Stand-in only: the elements the user will click, played by the next pick.</summary>
        public List<ElementId> Clicks { get; } = new();

        /// <summary>Keeps the clicked elements that the filter allows; with no click the user has pressed Escape.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (Clicks.Count == 0)
                throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            var picked = Clicks.Select(_document.GetElement)
                .Where(e => e != null && selectionFilter.AllowElement(e))
                .Select(e => new Reference(e!))
                .ToList();
            Clicks.Clear();
            return picked;
        }
    }
}
