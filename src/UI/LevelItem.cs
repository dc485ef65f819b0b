/*
 * List entry that pairs a Revit level's id with its name and elevation for display.
 */
using Autodesk.Revit.DB;

namespace DorvaVan.UI
{
    /// <summary>Elément de liste pour les niveaux</summary>
    public class LevelItem
    {
        public ElementId LevelId { get; set; }
        public string Name { get; set; }
        public double Elevation { get; set; }
        /// <summary>
        /// Elevation is in feet, Revit's internal unit, so 3.0 ft × 304.8 = 914.4, shown as 914 mm.
        /// </summary>
        public string DisplayText => $"{Name}  (élév. {Elevation * 304.8:F0} mm)";
    }
}
