/*
 * Carries the levels, ceiling types, wall types and rooms read from a Revit document, with rooms
 * grouped under their level's ElementId.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DorvaVan.ExternalEvents
{
    /// <summary>
    /// Holds project data collected from Revit.
    /// </summary>
    public class ProjectData
    {
        public List<Level> Levels { get; set; } = new();
        public List<CeilingType> CeilingTypes { get; set; } = new();
        public List<WallType> WallTypes { get; set; } = new();
        public Dictionary<ElementId, List<Room>> RoomsByLevel { get; set; } = new();
    }
}
