/*
 * Describes one central coffer: its offset from the room walls, given either as one uniform value
 * or as four per-side values chosen by OffsetMode, plus its own height and ceiling type, all in
 * millimetres.
 */
using Autodesk.Revit.DB;

namespace DorvaVan.Models
{
    public class CentralCaissonConfig
    {
        public CentralOffsetMode OffsetMode { get; set; } = CentralOffsetMode.Uniform;

        // Uniform offset — all 4 sides equal (used when OffsetMode == Uniform)
        public double UniformOffsetMm { get; set; } = 300;

        // Per-side offsets (used when OffsetMode == PerSide)
        public double OffsetNorthMm { get; set; } = 300;
        public double OffsetSouthMm { get; set; } = 300;
        public double OffsetEastMm { get; set; } = 300;
        public double OffsetWestMm { get; set; } = 300;

        public double HeightFromFloorMm { get; set; } = 2500;
        public ElementId CeilingTypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Builds the list label. For a uniform offset of 300 and a height of 2500 it gives
        /// "Caisson — décalage 300 mm × H=2500 mm", and F0 rounds 312.6 to 313. The per-side form
        /// leaves out the height.
        /// </summary>
        public string DisplayName =>
            OffsetMode == CentralOffsetMode.Uniform
                ? $"Caisson — décalage {UniformOffsetMm:F0} mm × H={HeightFromFloorMm:F0} mm"
                : $"Caisson N{OffsetNorthMm:F0}/S{OffsetSouthMm:F0}/E{OffsetEastMm:F0}/O{OffsetWestMm:F0} mm";
    }
}
