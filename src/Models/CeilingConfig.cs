/*
 * Holds every setting needed to build ceilings for the selected Revit rooms: the mode, the main
 * ceiling, peripheral and central coffers, and closing walls. Values are stored in millimetres,
 * and the feet properties are computed on each read, so they always follow the current millimetre
 * values. Each type id stays InvalidElementId until a type is chosen.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace DorvaVan.Models
{
    public class CeilingConfig
    {
        public CeilingMode Mode { get; set; } = CeilingMode.Simple;
        public List<ElementId> SelectedRoomIds { get; set; } = new List<ElementId>();

        // Main ceiling
        public ElementId MainCeilingTypeId { get; set; } = ElementId.InvalidElementId;
        public double MainHeightFromFloorMm { get; set; } = 2800;
        /// <summary>
        /// Dividing by 304.8, the millimetres in one foot, turns the default 2800 mm into about
        /// 9.186 ft, the unit Revit uses internally.
        /// </summary>
        public double MainHeightFeet => MainHeightFromFloorMm / 304.8;

        // Peripheral coffers
        public bool HasPeripheralCaissons { get; set; } = true;
        public OffsetMode PeripheralOffsetMode { get; set; } = OffsetMode.Uniform;
        public double UniformOffsetMm { get; set; } = 500;
        public double OffsetNorthMm { get; set; } = 500;
        public double OffsetSouthMm { get; set; } = 500;
        public double OffsetEastMm { get; set; } = 500;
        public double OffsetWestMm { get; set; } = 500;
        // Peripheral ceiling (at lower height)
        public ElementId PeripheralCeilingTypeId { get; set; } = ElementId.InvalidElementId;
        public double PeripheralHeightFromFloorMm { get; set; } = 2500;
        public double PeripheralHeightFeet => PeripheralHeightFromFloorMm / 304.8;
        public double UniformOffsetFeet => UniformOffsetMm / 304.8;

        // Central coffers
        public bool HasCentralCaissons { get; set; } = false;
        public List<CentralCaissonConfig> CentralCaissons { get; set; } = new List<CentralCaissonConfig>();

        // Perimeter wall
        public bool HasPeripheralWall { get; set; } = true;
        public ElementId PeripheralWallTypeId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Derived as the gap between the two ceiling heights, so 2800 − 2500 gives 300 mm (about
        /// 0.984 ft) by default; it becomes negative when the peripheral height is above the main
        /// height.
        /// </summary>
        public double WallHeightMm => MainHeightFromFloorMm - PeripheralHeightFromFloorMm;
        public double WallHeightFeet => WallHeightMm / 304.8;
        public bool HasCentralWall { get; set; } = false;
        public ElementId CentralWallTypeId { get; set; } = ElementId.InvalidElementId;
    }
}
