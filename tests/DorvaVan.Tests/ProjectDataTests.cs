/*
 * These tests cover the data-loading handler, the room-picking handler and two static helpers on
 * CeilingCreationService. The handlers are raised through the shared event manager, and results
 * come back through their OnCompleted callbacks or their Success and ErrorMessage properties.
 * Rooms without a boundary are built alongside placed ones to show that they are left out.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorvaVan.ExternalEvents;
using DorvaVan.Services;

namespace DorvaVan.Tests;

public class ProjectDataTests : ModelTest
{
    [Fact]
    public void GetData_loads_levels_types_and_the_placed_rooms_of_each_level()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var bureau = RectRoom(Ground, "Bureau", 6000, 0, 3000, 4000);
        var chambre = RectRoom(Upper, "Chambre", 0, 0, 4000, 3000);
        // A room with no corners is unplaced and must not appear in RoomsByLevel.
        _ = new Room(Ground, "Non placée");
        _ = new Level(Doc, "Toiture", 6000 / Ft);

        ProjectData? data = null;
        Events.GetDataHandler!.OnCompleted = d => data = d;
        Events.EvtGetData!.Raise();

        Assert.True(Events.GetDataHandler.Success);
        // The levels were created upper first, yet they come back ordered by elevation: 0, 3000,
        // 6000.
        Assert.Equal(new[] { "RDC", "Étage 1", "Toiture" }, data!.Levels.Select(l => l.Name));
        // Ceiling types are ordered by name.
        Assert.Equal(new[] { "Caisson", "Caisson central", "Plafond principal" }, data.CeilingTypes.Select(t => t.Name));
        Assert.Equal(new[] { "Cloison" }, data.WallTypes.Select(t => t.Name));
        // Only levels with placed rooms get an entry, so the roof level has none.
        Assert.Equal(2, data.RoomsByLevel.Count);
        // Within a level, rooms are ordered by name, putting the office before the living room.
        Assert.Equal(new[] { bureau.Id, salon.Id }, data.RoomsByLevel[Ground.Id].Select(r => r.Id));
        Assert.Equal(new[] { chambre.Id }, data.RoomsByLevel[Upper.Id].Select(r => r.Id));
    }

    [Fact]
    public void GetData_without_an_open_document_sets_its_error_and_calls_nothing_back()
    {
        Session.ActiveUIDocument = null;
        var called = false;
        Events.GetDataHandler!.OnCompleted = _ => called = true;
        Events.EvtGetData!.Raise();

        // Without a document the callback is never called, so the error is read from the handler
        // itself.
        Assert.False(called);
        Assert.False(Events.GetDataHandler.Success);
        Assert.Equal("Aucun document Revit actif.", Events.GetDataHandler.ErrorMessage);
    }

    [Fact]
    public void Picking_gives_back_the_placed_rooms_clicked_only()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var chambre = RectRoom(Upper, "Chambre", 0, 0, 4000, 3000);
        var unplaced = new Room(Ground, "Non placée");
        // The clicks mix placed rooms, an unplaced room, a type and a level.
        Session.ActiveUIDocument!.Selection.Clicks.AddRange(new[] { salon.Id, unplaced.Id, WallType.Id, chambre.Id, Ground.Id });

        IList<ElementId>? picked = null;
        Events.PickRoomsHandler!.OnCompleted = ids => picked = ids;
        Events.EvtPickRooms!.Raise();

        // Only placed rooms survive, in the order they were clicked.
        Assert.Equal(new[] { salon.Id, chambre.Id }, picked);
    }

    [Fact]
    public void Picking_cancelled_with_Escape_gives_an_empty_list()
    {
        // No clicks are queued, which the picking treats as Escape.
        IList<ElementId>? picked = null;
        Events.PickRoomsHandler!.OnCompleted = ids => picked = ids;
        Events.EvtPickRooms!.Raise();

        Assert.NotNull(picked);
        // A cancelled pick gives an empty list, not null.
        Assert.Empty(picked);
    }

    [Fact]
    public void GetRoomCentroid_and_GetAllRooms()
    {
        var salon = RectRoom(Ground, "Salon", 1000, 2000, 6000, 4000);
        var chambre = RectRoom(Upper, "Chambre", 0, 0, 4000, 3000);
        var unplaced = new Room(Ground, "Archives");

        var centroid = CeilingCreationService.GetRoomCentroid(salon);
        // The room spans 1000 to 7000 and 2000 to 6000, so its centre is (4000, 4000).
        Assert.Equal(4000, centroid.X * Ft, 6);
        Assert.Equal(4000, centroid.Y * Ft, 6);
        // No boundary and no location point.
        Assert.Equal(0, CeilingCreationService.GetRoomCentroid(unplaced).X);

        // The unplaced archive room is left out, and the rest are ordered by name across levels.
        Assert.Equal(new[] { chambre.Id, salon.Id }, CeilingCreationService.GetAllRooms(Doc).Select(r => r.Id));
    }
}
