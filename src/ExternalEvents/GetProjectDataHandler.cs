/*
 * Collects ceiling types, wall types, levels and the rooms on each level from the active Revit
 * document into one ProjectData. It runs as an external event handler, so a modeless window can
 * request it from Revit's API context. Callers read the outcome from Result, Success and
 * ErrorMessage, or receive it through OnCompleted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorvaVan.Services;

namespace DorvaVan.ExternalEvents;

public class GetProjectDataHandler : IExternalEventHandler
{
    public ProjectData? Result { get; private set; }
    public bool Success { get; private set; }
    public string ErrorMessage { get; private set; } = string.Empty;
    public Action<ProjectData>? OnCompleted { get; set; }

    public void Execute(UIApplication app)
    {
        // Resetting first keeps an earlier run's data from looking valid when this run returns
        // early or throws.
        Success = false;
        Result = null;

        try
        {
            var doc = app.ActiveUIDocument?.Document;
            if (doc == null) { ErrorMessage = "Aucun document Revit actif."; return; }

            var data = new ProjectData
            {
                CeilingTypes = CeilingCreationService.GetAllCeilingTypes(doc),
                WallTypes    = CeilingCreationService.GetAllWallTypes(doc),
                Levels       = CeilingCreationService.GetAllLevels(doc)
            };

            foreach (var lv in data.Levels)
            {
                var rooms = CeilingCreationService.GetRoomsByLevel(doc, lv.Id);
                // Levels without rooms get no dictionary entry, so readers of RoomsByLevel must
                // handle a missing key.
                if (rooms.Count > 0)
                    data.RoomsByLevel[lv.Id] = rooms;
            }

            Result  = data;
            Success = true;
            OnCompleted?.Invoke(data);
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
    }

    public string GetName() => "GARLATOR_GetProjectData";
}
