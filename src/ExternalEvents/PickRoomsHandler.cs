/*
 * Lets the user click rooms in the Revit view through an external event and passes the chosen
 * element ids to OnCompleted. The filter admits only rooms with an area above zero. If there is no
 * active document, the user cancels, or the pick fails, the callback receives an empty list
 * instead of being skipped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DorvaVan.Services;

namespace DorvaVan.ExternalEvents;

public class RoomSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element elem)    => elem is Autodesk.Revit.DB.Architecture.Room r && r.Area > 0;
    /// <summary>
    /// Returning false blocks sub-element references such as faces or edges, so only whole room
    /// elements can be picked.
    /// </summary>
    public bool AllowReference(Reference reference, XYZ position) => false;
}

public class PickRoomsHandler : IExternalEventHandler
{
    public Action<IList<ElementId>>? OnCompleted { get; set; }

    public void Execute(UIApplication app)
    {
        var uidoc = app.ActiveUIDocument;
        if (uidoc == null) { OnCompleted?.Invoke(new List<ElementId>()); return; }

        List<ElementId>? ids = null;
        try
        {
            // The prompt is French only when the language is exactly "fr"; any other value gets
            // English.
            var msg  = Localizer.CurrentLanguage == "fr"
                ? "Cliquez sur les pièces à sélectionner — Appuyez sur Entrée pour valider"
                : "Click on rooms to select — Press Enter to confirm";

            var refs = uidoc.Selection.PickObjects(
                ObjectType.Element,
                new RoomSelectionFilter(),
                msg);

            ids = refs.Select(r => r.ElementId).ToList();
            OnCompleted?.Invoke(ids);
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            OnCompleted?.Invoke(new List<ElementId>());
        }
        catch (Exception)
        {
            // A callback that throws after the pick has already been called: it is not called
            // again.
            if (ids != null) throw;
            OnCompleted?.Invoke(new List<ElementId>());
        }
    }

    public string GetName() => "GARLATOR_PickRooms";
}
