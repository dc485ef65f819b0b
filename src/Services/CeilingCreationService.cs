/*
 * Builds Revit ceilings, and optionally closing walls, for selected rooms: either one flat ceiling
 * per room at the main height, or a caisson layout made of a central panel inset from the room
 * outline, a peripheral ring ceiling between the outline and that inset, and central caisson
 * ceilings set into holes cut in the panel. CreateCeilings is the entry point; it dispatches each
 * room by mode and, in caisson mode, by uniform or per-side offset, and failures become messages
 * in one shared error list rather than stopping the run. The caisson path computes the inset loop
 * first and derives the caisson hole loops from it. It then creates the central panel with those
 * holes, the peripheral ring, the peripheral walls and finally the caissons from the same
 * precomputed loops. Geometry helpers normalise loops to counterclockwise, build inset loops and
 * rectangles, and measure areas and bounds in plan; the remaining public methods list ceiling
 * types, wall types, levels and rooms of the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorvaVan.Models;

namespace DorvaVan.Services
{
    /// <summary>
    /// All members are static and share only the unit constant, so calls are independent apart from
    /// the elements they add to the document.
    /// </summary>
    public static class CeilingCreationService
    {
        /// <summary>
        /// Feet per millimetre, that is 1 / 304.8, because Revit stores lengths in feet; for
        /// example 2600 mm times this value gives about 8.53 ft.
        /// </summary>
        private const double MmToFeet = 0.0032808398950131233;

        // --- Mode plafond simple ---

        public static (int created, List<string> errors) CreateCeilings(
            Document doc,
            CeilingConfig config)
        {
            // Returns the number of ceiling elements created across all selected rooms, with
            // readable messages for every room that was skipped or partly failed; walls are never
            // counted. Creating elements needs an open Revit transaction, which is not started
            // here, so the caller must provide one.
            var created = 0;
            var errors = new List<string>();

            // Rooms are processed independently in selection order; a failure in one only adds a
            // message and moves on to the next.
            foreach (var roomId in config.SelectedRoomIds)
            {
                // Ids that resolve to nothing or to a non-room element are reported and skipped
                // instead of throwing.
                var room = doc.GetElement(roomId) as Autodesk.Revit.DB.Architecture.Room;
                if (room == null)
                {
                    errors.Add($"Élément {roomId} introuvable ou n'est pas une pièce.");
                    continue;
                }

                try
                {
                    // Any mode other than Simple takes the caisson path.
                    if (config.Mode == CeilingMode.Simple)
                        created += CreateSimpleCeiling(doc, room, config, errors);
                    else
                        created += CreateCeilingsWithCaissons(doc, room, config, errors);
                }
                catch (Exception ex)
                {
                    // Exceptions not caught inside the helpers, such as those from boundary
                    // retrieval, end here tagged with the room name.
                    errors.Add($"Pièce '{room.Name}' : {ex.Message}");
                }
            }

            return (created, errors);
        }

        // ----------------------------------------------------------------
        // Création plafond simple
        // ----------------------------------------------------------------

        private static int CreateSimpleCeiling(
            Document doc,
            Autodesk.Revit.DB.Architecture.Room room,
            CeilingConfig config,
            List<string> errors)
        {
            // Only the first boundary loop returned for the room is used, so any further loops
            // give no openings in this ceiling.
            var loop = GetRoomOuterBoundary(room);
            if (loop == null)
            {
                errors.Add($"Pièce '{room.Name}' : impossible de récupérer le contour.");
                return 0;
            }

            var levelId = room.LevelId;
            var loops = new List<CurveLoop> { loop };

            // The ceiling is hosted on the room's level with the main type, and its height is then
            // set as an offset above that level.
            var ceiling = Ceiling.Create(doc, loops, config.MainCeilingTypeId, levelId);
            if (ceiling == null)
            {
                errors.Add($"Pièce '{room.Name}' : création du plafond échouée.");
                return 0;
            }

            SetCeilingHeight(ceiling, config.MainHeightFeet);
            return 1;
        }

        // ----------------------------------------------------------------
        // Mode plafond avec caissons
        // ----------------------------------------------------------------

        private static int CreateCeilingsWithCaissons(
            Document doc,
            Autodesk.Revit.DB.Architecture.Room room,
            CeilingConfig config,
            List<string> errors)
        {
            var created = 0;
            var outerLoop = GetRoomOuterBoundary(room);
            if (outerLoop == null)
            {
                errors.Add($"Pièce '{room.Name}' : impossible de récupérer le contour.");
                return 0;
            }

            var levelId = room.LevelId;


            // Uniform mode insets the outline by one distance on every side; any other offset mode
            // goes to the per-side path, which builds its own panel, ring, walls and caissons.
            if (config.PeripheralOffsetMode == OffsetMode.Uniform)
            {
                // Normalised once so the same counterclockwise outline feeds the inset and, later,
                // the outer boundary of the peripheral ring.
                var roomOuterLoop = EnsureCCW(outerLoop);
                // Null means the offset was zero or negative, or no smaller loop could be
                // produced, for example when twice the offset exceeds the room's width.
                var innerLoop = CreateInsetLoop(roomOuterLoop, config.UniformOffsetFeet);
                if (innerLoop == null)
                {
                    errors.Add($"Pièce '{room.Name}' : offset trop grand, aucun espace central disponible.");
                    return created;
                }
                innerLoop = EnsureCCW(innerLoop);

                // --- Plafond central à hauteur principale ---
                // Trous centraux : un par caisson central (trou dans le plafond principal)
                List<CurveLoop>? centralHoleLoops = null;
                // Hole loops are computed before the central panel exists because the panel is
                // created with its openings; the same list is reused later to place the caisson
                // ceilings, so holes and caissons share identical geometry.
                if (config.HasCentralCaissons && config.CentralCaissons.Count > 0)
                {
                    var (pxMin, pyMin, pxMax, pyMax) = GetRoomPlanBounds(room);
                    centralHoleLoops = new List<CurveLoop>();
                    foreach (var cfg in config.CentralCaissons)
                    {
                        var holeLoop = BuildCentralCaissonLoop(cfg, innerLoop, pxMin, pyMin, pxMax, pyMax);
                        // Null results are kept so list positions stay aligned with
                        // config.CentralCaissons; CreateCentralCaissons reads the list by that
                        // same index.
                        centralHoleLoops.Add(holeLoop!);
                    }
                    // When no caisson produced a loop, the list is dropped, so the central panel
                    // has no holes and no central caissons are created; this is reported.
                    if (centralHoleLoops.All(hl => hl == null))
                    {
                        errors.Add($"Pièce '{room.Name}' caisson central : décalage trop grand (pièce trop petite ou offset excessif).");
                        centralHoleLoops = null;
                    }
                }
                // The central panel is created whether or not caissons apply, and counts as one
                // ceiling when it succeeds.
                created += CreateCentralCeilingPanel(doc, innerLoop, config, levelId, errors,
                    $"Pièce '{room.Name}'", centralHoleLoops);

                // --- Caissons périphériques : uniquement si activés ---
                if (config.HasPeripheralCaissons)
                    created += CreatePeripheralCaissonCeiling(doc, roomOuterLoop, innerLoop, config, levelId, errors,
                        $"Pièce '{room.Name}'");

                // --- Fermeture périphérique (murs) ---
                if (config.HasPeripheralWall && config.WallHeightMm > 0)
                    CreatePeripheralWalls(doc, innerLoop, config, levelId, errors,
                        $"Pièce '{room.Name}'");

                // --- Caissons centraux A, B, ... (par-dessus le plafond central) ---
                if (centralHoleLoops != null)
                    created += CreateCentralCaissons(doc, room, config, levelId, errors,
                        $"Pièce '{room.Name}'", centralHoleLoops);

                // Walls add nothing to the count; for example a panel, a ring and two caissons
                // return 4.
                return created;
            }
            else
            {
                // Mode différencié : chaque side a son propre offset
                return CreateCeilingsWithCaissonsBySide(doc, room, outerLoop, levelId, config, errors);
            }
        }

        /// <summary>Crée le plafond central à hauteur principale. Supporte des trous via holeLoops.</summary>
        private static int CreateCentralCeilingPanel(
            Document doc, CurveLoop innerLoop, CeilingConfig config,
            ElementId levelId, List<string> errors, string context,
            List<CurveLoop>? holeLoops = null)
        {
            // Failures are caught here so the ring, walls and caissons can still be attempted for
            // the same room.
            try
            {
                // The outer boundary goes first and counterclockwise; each non-null hole is
                // normalised and then reversed so it runs clockwise, the opposite winding from the
                // boundary.
                var loops = new List<CurveLoop> { EnsureCCW(innerLoop) };
                if (holeLoops != null)
                {
                    foreach (var hl in holeLoops)
                    {
                        if (hl != null)
                            loops.Add(ReverseCurveLoop(EnsureCCW(hl)));
                    }
                }
                var ceiling = Ceiling.Create(doc, loops, config.MainCeilingTypeId, levelId);
                if (ceiling == null) { errors.Add($"{context} : création du plafond central échouée."); return 0; }
                // The panel's height is applied after creation, so it sits at MainHeightFeet above
                // the level.
                SetCeilingHeight(ceiling, config.MainHeightFeet);
                return 1;
            }
            catch (Exception ex)
            {
                errors.Add($"{context} plafond central : {ex.Message}");
                return 0;
            }
        }

        /// <summary>Crée le plafond périphérique (anneau entre innerLoop et outerLoop).</summary>
        private static int CreatePeripheralCaissonCeiling(
            Document doc, CurveLoop outerLoop, CurveLoop innerLoopCCW,
            CeilingConfig config, ElementId levelId, List<string> errors, string context)
        {
            try
            {
                // The ring is the room outline counterclockwise with the inset as its opening;
                // innerLoopCCW must already be counterclockwise, as both callers ensure, so that
                // reversing it gives the clockwise opening.
                var ocLoop = EnsureCCW(outerLoop);
                var icLoop = ReverseCurveLoop(innerLoopCCW); // innerLoop CW = trou
                var loops = new List<CurveLoop> { ocLoop, icLoop };

                // Uses the peripheral ceiling type and height, separate from those of the central
                // panel.
                var ceiling = Ceiling.Create(doc, loops, config.PeripheralCeilingTypeId, levelId);
                if (ceiling == null) { errors.Add($"{context} : création des caissons périphériques échouée."); return 0; }
                SetCeilingHeight(ceiling, config.PeripheralHeightFeet);
                return 1;
            }
            catch (Exception ex)
            {
                errors.Add($"{context} caissons périphériques : {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Crée les murs de fermeture périphérique le long du contour du plafond central.
        /// Hauteur = WallHeightMm, décalage de base = hauteur des caissons périphériques.
        /// Les murs sont joints entre eux (bout à bout).
        /// </summary>
        private static void CreatePeripheralWalls(
            Document doc, CurveLoop innerLoop, CeilingConfig config,
            ElementId levelId, List<string> errors, string context)
        {
            // Without a usable wall type nothing is built and a single message is added.
            if (config.PeripheralWallTypeId == null || config.PeripheralWallTypeId == ElementId.InvalidElementId)
            {
                errors.Add($"{context} : aucun type de mur sélectionné pour la fermeture périphérique.");
                return;
            }

            // The walls start at the peripheral ceiling height and rise by WallHeightFeet along
            // the edge of the central panel.
            var wallHeightFeet = config.WallHeightFeet;
            var wallBaseOffsetFeet = config.PeripheralHeightFeet;

            // Récupérer les segments du plafond central
            var centralCurves = new List<Curve>();
            var iter = innerLoop.GetCurveLoopIterator();
            while (iter.MoveNext())
            {
                var c = iter.Current;
                // Segments of 0.001 ft or less are skipped so no wall is attempted on a near-zero
                // curve.
                if (c.Length > 0.001) centralCurves.Add(c);
            }

            if (centralCurves.Count == 0) return;

            var wallIds = new List<ElementId>();

            // Each segment gets its own wall; a failing segment is reported and the remaining ones
            // are still built.
            foreach (var curve in centralCurves)
            {
                try
                {
                    // Wall.Create prend une courbe et crée un mur sur cette courbe
                    var wall = Wall.Create(doc, curve, config.PeripheralWallTypeId, levelId,
                        wallHeightFeet, wallBaseOffsetFeet, false, false);
                    if (wall != null) wallIds.Add(wall.Id);
                }
                catch (Exception ex)
                {
                    errors.Add($"{context} mur fermeture : {ex.Message}");
                }
            }

            // Joindre les murs bout à bout
            if (wallIds.Count < 2) return;
            // Regeneration comes before joining so the walls just created have current geometry
            // for the join calls.
            doc.Regenerate();
            for (int i = 0; i < wallIds.Count; i++)
            {
                // The modulo wraps the last wall back to the first, so with four walls the pairs
                // are 0-1, 1-2, 2-3 and 3-0.
                var nextIdx = (i + 1) % wallIds.Count;
                try
                {
                    var wallA = doc.GetElement(wallIds[i]);
                    var wallB = doc.GetElement(wallIds[nextIdx]);
                    // Pairs already joined are left as they are; a failed join leaves both walls
                    // in place.
                    if (!JoinGeometryUtils.AreElementsJoined(doc, wallA, wallB))
                        JoinGeometryUtils.JoinGeometry(doc, wallA, wallB);
                }
                catch { /* la jonction est optionnelle — ignorer les échecs */ }
            }
        }

        /// <summary>Construit la CurveLoop intérieure d'un caisson central maniable.</summary>
        private static CurveLoop? BuildCentralCaissonLoop(
            CentralCaissonConfig cfg, CurveLoop roomBoundary,
            double pxMin, double pyMin, double pxMax, double pyMax)
        {
            // Uniformisation : sens anti-horaire
            var roomCCW = EnsureCCW(roomBoundary);
            // Uniform mode insets the loop passed in, which callers give as either the central
            // panel outline or the room outline, by the caisson's own offset.
            if (cfg.OffsetMode == CentralOffsetMode.Uniform)
            {
                double offsetFeet = cfg.UniformOffsetMm * MmToFeet;
                return CreateInsetLoop(roomCCW, offsetFeet);
            }
            else
            {
                // Mode différencié : vérifier rectangle axis-aligné, sinon fallback uniforme min
                var curves = roomCCW.Cast<Curve>().ToList();
                // A loop counts as an axis-aligned rectangle when it has exactly four curves, all
                // lines whose direction has a near-zero X or Y component.
                bool isRect = curves.Count == 4 &&
                              curves.All(c => c is Line l && (Math.Abs(l.Direction.X) < 1e-6 || Math.Abs(l.Direction.Y) < 1e-6));
                if (isRect)
                {
                    // Offsets are measured from the room plan bounds passed in, not from the loop,
                    // which only decides the path; for example bounds 0..10 ft by 0..8 ft with
                    // West and South 304.8 mm and East and North 609.6 mm give a rectangle from
                    // (1, 1) to (8, 6).
                    var xMin = pxMin + cfg.OffsetWestMm * MmToFeet;
                    var xMax = pxMax - cfg.OffsetEastMm * MmToFeet;
                    var yMin = pyMin + cfg.OffsetSouthMm * MmToFeet;
                    var yMax = pyMax - cfg.OffsetNorthMm * MmToFeet;
                    // Returns null when the remaining width or depth is 0.0001 ft or less, which
                    // callers report as an excessive offset.
                    if (xMax <= xMin + 0.0001 || yMax <= yMin + 0.0001) return null;
                    // Corners run counterclockwise from the south-west corner at Z = 0.
                    var p1 = new XYZ(xMin, yMin, 0); var p2 = new XYZ(xMax, yMin, 0);
                    var p3 = new XYZ(xMax, yMax, 0); var p4 = new XYZ(xMin, yMax, 0);
                    var loop = new CurveLoop();
                    loop.Append(Line.CreateBound(p1, p2));
                    loop.Append(Line.CreateBound(p2, p3));
                    loop.Append(Line.CreateBound(p3, p4));
                    loop.Append(Line.CreateBound(p4, p1));
                    return loop;
                }
                else
                {
                    // For any other shape the smallest of the four side offsets is applied
                    // uniformly.
                    double minOffsetFeet = Math.Min(Math.Min(cfg.OffsetNorthMm, cfg.OffsetSouthMm),
                        Math.Min(cfg.OffsetEastMm, cfg.OffsetWestMm)) * MmToFeet;
                    return CreateInsetLoop(roomCCW, minOffsetFeet);
                }
            }
        }

        /// <summary>Crée les caissons A, B... (trous maniables dans le plafond central). Supporte des boucles pré-calculées.</summary>
        private static int CreateCentralCaissons(
            Document doc, Autodesk.Revit.DB.Architecture.Room room,
            CeilingConfig config, ElementId levelId, List<string> errors, string context,
            List<CurveLoop>? precomputedLoops = null)
        {
            var created = 0;
            CurveLoop? roomCCW = null;
            (double pxMin, double pyMin, double pxMax, double pyMax) pb = (0, 0, 0, 0);

            // Without precomputed loops the room outline and plan bounds are fetched here so each
            // caisson loop is built from the room; with them, roomCCW stays null.
            if (precomputedLoops == null)
            {
                var roomBoundary = GetRoomOuterBoundary(room);
                roomCCW = roomBoundary != null ? EnsureCCW(roomBoundary) : null;
                pb = GetRoomPlanBounds(room);
            }

            int loopIdx = 0;
            foreach (var cfg in config.CentralCaissons)
            {
                try
                {
                    // A caisson without its own valid ceiling type falls back to the peripheral
                    // ceiling type.
                    var typeId = cfg.CeilingTypeId != null && cfg.CeilingTypeId != ElementId.InvalidElementId
                        ? cfg.CeilingTypeId : config.PeripheralCeilingTypeId;

                    CurveLoop? loop;
                    // Loops are matched to caissons by position and loopIdx advances even for a
                    // null loop, so later caissons keep their own entries; when loops are
                    // supplied, a caisson beyond the end of the list gets no loop and is reported.
                    if (precomputedLoops != null && loopIdx < precomputedLoops.Count)
                    {
                        loop = precomputedLoops[loopIdx];
                    }
                    else if (roomCCW != null)
                    {
                        loop = BuildCentralCaissonLoop(cfg, roomCCW, pb.pxMin, pb.pyMin, pb.pxMax, pb.pyMax);
                    }
                    else { loop = null; }
                    loopIdx++;

                    if (loop == null) { errors.Add($"{context} caisson central : décalage trop grand (pièce trop petite ou offset excessif)."); continue; }

                    var loops = new List<CurveLoop> { loop };
                    var ceiling = Ceiling.Create(doc, loops, typeId, levelId);
                    if (ceiling == null) { errors.Add($"{context} caisson central : création échouée."); continue; }

                    // Each caisson has its own height, converted from millimetres and set above
                    // the level.
                    double heightFeet = cfg.HeightFromFloorMm * MmToFeet;
                    SetCeilingHeight(ceiling, heightFeet);

                    // Murs de fermeture du caisson central (A, B...) si activé
                    if (config.HasCentralWall && config.WallHeightMm > 0)
                    {
                        // Central walls use the central wall type when valid, otherwise the
                        // peripheral one; if neither is valid no walls are built and no message is
                        // added.
                        var wallTypeId = config.CentralWallTypeId != null && config.CentralWallTypeId != ElementId.InvalidElementId
                            ? config.CentralWallTypeId
                            : config.PeripheralWallTypeId;
                        if (wallTypeId != null && wallTypeId != ElementId.InvalidElementId)
                        {
                            // The walls only exist when the main ceiling is higher than the
                            // caisson. For example, a main ceiling at 2800 mm and a caisson at
                            // 2600 mm give a wall height of 200 mm (0.656 ft) on a base offset of
                            // 2600 mm (8.53 ft).
                            double wallHeight = (config.MainHeightFromFloorMm - cfg.HeightFromFloorMm) * MmToFeet;
                            double wallBaseOffset = cfg.HeightFromFloorMm * MmToFeet;
                            if (wallHeight > 0)
                            {
                                var cWallIds = new List<ElementId>();
                                // One wall per caisson edge of at least 0.001 ft, with failures
                                // reported per edge.
                                var cIter = loop.GetCurveLoopIterator();
                                while (cIter.MoveNext())
                                {
                                    var c = cIter.Current;
                                    if (c.Length < 0.001) continue;
                                    try
                                    {
                                        var w = Wall.Create(doc, c, wallTypeId, levelId, wallHeight, wallBaseOffset, false, false);
                                        if (w != null) cWallIds.Add(w.Id);
                                    }
                                    catch (Exception ex) { errors.Add($"{context} mur caisson central : {ex.Message}"); }
                                }
                                // Joined in a ring as for the peripheral walls, the last wall back
                                // to the first.
                                if (cWallIds.Count >= 2)
                                {
                                    doc.Regenerate();
                                    for (int wi = 0; wi < cWallIds.Count; wi++)
                                    {
                                        var ni = (wi + 1) % cWallIds.Count;
                                        try
                                        {
                                            var wA = doc.GetElement(cWallIds[wi]);
                                            var wB = doc.GetElement(cWallIds[ni]);
                                            if (!JoinGeometryUtils.AreElementsJoined(doc, wA, wB))
                                                JoinGeometryUtils.JoinGeometry(doc, wA, wB);
                                        }
                                        catch { /* jonction optionnelle */ }
                                    }
                                }
                            }
                        }
                    }

                    // The caisson counts once its ceiling exists, even if some of its walls
                    // failed.
                    created++;
                }
                catch (Exception ex) { errors.Add($"{context} caisson central : {ex.Message}"); }
            }
            return created;
        }

        /// <summary>
        /// Mode différencié : chaque côté a son propre offset.
        /// La forme périphérique peut être complexe (L, T), mais on suppose rectangulaire pour l'offset par côté.
        /// Si la pièce n'est pas rectangulaire, fallback sur l'offset minimum.
        /// </summary>
        private static int CreateCeilingsWithCaissonsBySide(
            Document doc,
            Autodesk.Revit.DB.Architecture.Room room,
            CurveLoop outerLoop,
            ElementId levelId,
            CeilingConfig config,
            List<string> errors)
        {
            var created = 0;
            var context = $"Pièce '{room.Name}'";

            // Normalised first so the per-side rebuild and the peripheral ring both start from a
            // counterclockwise outline.
            var roomCCW = EnsureCCW(outerLoop);
            // Null only when the fallback uniform inset also fails; a rectangle whose per-side
            // offsets cross is first retried with the smallest offset.
            var innerLoopCCW = OffsetLoopBySide(roomCCW, config);
            if (innerLoopCCW == null)
            {
                errors.Add($"{context} : offset par côté invalide, la pièce est trop petite.");
                return created;
            }
            innerLoopCCW = EnsureCCW(innerLoopCCW);

            // --- Caissons centraux : boucles intérieures ajustées sur le contour décalé ---
            List<CurveLoop>? centralHoleLoops = null;
            // Caisson loops are built from the per-side inset outline, with the same index
            // alignment and null handling as in the uniform path.
            if (config.HasCentralCaissons && config.CentralCaissons.Count > 0)
            {
                var (pxMin, pyMin, pxMax, pyMax) = GetRoomPlanBounds(room);
                centralHoleLoops = new List<CurveLoop>();
                foreach (var cfg in config.CentralCaissons)
                {
                    var holeLoop = BuildCentralCaissonLoop(cfg, innerLoopCCW, pxMin, pyMin, pxMax, pyMax);
                    centralHoleLoops.Add(holeLoop!);
                }
                if (centralHoleLoops.All(hl => hl == null))
                {
                    errors.Add($"{context} caisson central : décalage trop grand (pièce trop petite ou offset excessif).");
                    centralHoleLoops = null;
                }
            }

            // Plafond central rectangle (avec trous caissons centraux) à hauteur principale
            created += CreateCentralCeilingPanel(doc, innerLoopCCW, config, levelId, errors, context, centralHoleLoops);

            // Caissons périphériques si activés
            if (config.HasPeripheralCaissons)
                created += CreatePeripheralCaissonCeiling(doc, roomCCW, innerLoopCCW, config, levelId, errors, context);

            // Fermeture périphérique
            if (config.HasPeripheralWall && config.WallHeightMm > 0)
                CreatePeripheralWalls(doc, innerLoopCCW, config, levelId, errors, context);

            // Caissons centraux (A, B...)
            if (centralHoleLoops != null)
                created += CreateCentralCaissons(doc, room, config, levelId, errors, context, centralHoleLoops);

            // Counted as in the uniform path: panel, ring and caissons, without walls.
            return created;
        }

        /// <summary>
        /// Offset par côté : on identifie les côtés du contour et on les décale individuellement.
        /// Pour les rectangles on utilise l'AABB et on recentre les extrémités.
        /// </summary>
        private static CurveLoop? OffsetLoopBySide(CurveLoop outerLoop, CeilingConfig config)
        {
            var curves = outerLoop.Cast<Curve>().ToList();

            // Pour les rectangles alignés sur les axes, reconstruire en offsetant chaque direction
            bool isRect = curves.Count == 4 &&
                          curves.All(c => c is Line l && (Math.Abs(l.Direction.X) < 1e-6 || Math.Abs(l.Direction.Y) < 1e-6));

            // A non-rectangle cannot take a distinct offset per side here, so the smallest of the
            // four is applied everywhere; for example North 300, South 500, East 400 and West 600
            // mm give 300 mm on every side.
            if (!isRect)
            {
                // Fallback : offset minimum uniforme
                var minOffsetMm = Math.Min(
                    Math.Min(config.OffsetNorthMm, config.OffsetSouthMm),
                    Math.Min(config.OffsetEastMm, config.OffsetWestMm));
                return CreateInsetLoop(outerLoop, minOffsetMm * MmToFeet);
            }

            // When the offsets cross, RebuildRectangularLoop throws and the same minimum-offset
            // inset is used instead.
            try
            {
                return RebuildRectangularLoop(curves, config);
            }
            catch
            {
                var minOffsetMm = Math.Min(
                    Math.Min(config.OffsetNorthMm, config.OffsetSouthMm),
                    Math.Min(config.OffsetEastMm, config.OffsetWestMm));
                return CreateInsetLoop(outerLoop, minOffsetMm * MmToFeet);
            }
        }

        /// <summary>Reconstruit le rectangle décalé à partir de l'AABB des 4 côtés.</summary>
        private static CurveLoop RebuildRectangularLoop(List<Curve> curves, CeilingConfig config)
        {
            // The rectangle is rebuilt from the bounding box of the endpoints rather than by
            // moving each line, so the result is axis-aligned and counterclockwise from its
            // south-west corner.
            var bounds = GetLoopBoundingBox(curves);
            var xMin = bounds[0];
            var yMin = bounds[1];
            var xMax = bounds[2];
            var yMax = bounds[3];

            // North = Y+, South = Y-, East = X+, West = X-
            var offNorth = config.OffsetNorthMm * MmToFeet;
            var offSouth = config.OffsetSouthMm * MmToFeet;
            var offEast = config.OffsetEastMm * MmToFeet;
            var offWest = config.OffsetWestMm * MmToFeet;

            // For a 10 by 8 ft room at the origin with West, South and North 304.8 mm and East
            // 609.6 mm, the corners are (1, 1), (8, 1), (8, 7) and (1, 7).
            var p1 = new XYZ(xMin + offWest, yMin + offSouth, 0);
            var p2 = new XYZ(xMax - offEast, yMin + offSouth, 0);
            var p3 = new XYZ(xMax - offEast, yMax - offNorth, 0);
            var p4 = new XYZ(xMin + offWest, yMax - offNorth, 0);

            // Zero or negative width or depth throws, which OffsetLoopBySide turns into the
            // minimum-offset fallback.
            if (p2.X <= p1.X || p3.Y <= p1.Y) throw new InvalidOperationException("Offset trop grand");

            var loop = new CurveLoop();
            loop.Append(Line.CreateBound(p1, p2));
            loop.Append(Line.CreateBound(p2, p3));
            loop.Append(Line.CreateBound(p3, p4));
            loop.Append(Line.CreateBound(p4, p1));
            return loop;
        }

        /// <summary>Bounding box XY des extrémités des courbes : [xMin, yMin, xMax, yMax].</summary>
        private static double[] GetLoopBoundingBox(List<Curve> curves)
        {
            // Starting from the extreme double values lets the first endpoint set all four bounds;
            // an empty list returns them unchanged. Only endpoints count, so an arc bulging past
            // its ends is not enclosed.
            double xMin = double.MaxValue, yMin = double.MaxValue, xMax = double.MinValue, yMax = double.MinValue;
            foreach (var c in curves)
            {
                foreach (var p in new[] { c.GetEndPoint(0), c.GetEndPoint(1) })
                {
                    if (p.X < xMin) xMin = p.X;
                    if (p.Y < yMin) yMin = p.Y;
                    if (p.X > xMax) xMax = p.X;
                    if (p.Y > yMax) yMax = p.Y;
                }
            }
            return new[] { xMin, yMin, xMax, yMax };
        }

        /// <summary>
        /// Maps a direction to the offset, in millimetres, of the matching side: within 30° of +Y
        /// is North, -Y South, +X East and -X West; for example (1, 0.2) at about 11° gives East,
        /// while (1, 1) at 45° matches no side and gets the mean of all four offsets.
        /// </summary>
        private static double GetOffsetForDirection(XYZ dir, CeilingConfig config)
        {
            // Angle de la direction
            var angleDeg = Math.Atan2(dir.Y, dir.X) * 180.0 / Math.PI;
            // Normaliser en 0..360
            if (angleDeg < 0) angleDeg += 360;

            // North = 90°, South = 270°, East = 0°, West = 180°
            if (IsAngleNear(angleDeg, 90, 30)) return config.OffsetNorthMm;
            if (IsAngleNear(angleDeg, 270, 30)) return config.OffsetSouthMm;
            if (IsAngleNear(angleDeg, 0, 30)) return config.OffsetEastMm;
            if (IsAngleNear(angleDeg, 180, 30)) return config.OffsetWestMm;

            // Côté oblique : valeur intermédiaire
            return (config.OffsetNorthMm + config.OffsetSouthMm + config.OffsetEastMm + config.OffsetWestMm) / 4.0;
        }

        /// <summary>
        /// Measures the shorter way round the circle, so 350° is 10° from 0° and lies within the
        /// default 30° tolerance.
        /// </summary>
        private static bool IsAngleNear(double angle, double target, double tol = 30)
        {
            var diff = Math.Abs(angle - target);
            if (diff > 180) diff = 360 - diff;
            return diff <= tol;
        }

        // ----------------------------------------------------------------
        // Utilitaires géométriques
        // ----------------------------------------------------------------

        public static CurveLoop? GetRoomOuterBoundary(Autodesk.Revit.DB.Architecture.Room room)
        {
            // Boundaries are taken at the finish faces of the bounding elements.
            var options = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };

            // Returns null when the room yields no boundary loops or an empty first loop.
            var boundaries = room.GetBoundarySegments(options);
            if (boundaries == null || boundaries.Count == 0) return null;

            // Prendre le premier contour (le contour extérieur en principe)
            var outer = boundaries[0];
            if (outer.Count == 0) return null;

            var loop = new CurveLoop();
            // Null curves and segments of 1e-6 ft or shorter are dropped; the rest are appended in
            // the order the room reports them.
            foreach (var seg in outer)
            {
                var curve = seg.GetCurve();
                if (curve != null && curve.Length > 1e-6)
                    loop.Append(curve);
            }

            return loop;
        }

        /// <summary>
        /// Averages the start points of the first boundary loop, giving the mean of its vertices
        /// rather than the area centroid; without boundaries it uses the room's location point,
        /// then the origin.
        /// </summary>
        public static XYZ GetRoomCentroid(Autodesk.Revit.DB.Architecture.Room room)
        {
            var options = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };

            var boundaries = room.GetBoundarySegments(options);
            if (boundaries == null || boundaries.Count == 0)
                return (room.Location as LocationPoint)?.Point ?? XYZ.Zero;

            double sumX = 0, sumY = 0;
            int count = 0;
            foreach (var seg in boundaries[0])
            {
                var pt = seg.GetCurve()?.GetEndPoint(0);
                if (pt != null) { sumX += pt.X; sumY += pt.Y; count++; }
            }

            // When no segment has a curve, count stays zero and the origin is returned.
            if (count == 0) return XYZ.Zero;
            return new XYZ(sumX / count, sumY / count, 0);
        }

        /// <summary>Bounding box du contour fermé de la pièce en X/Y pour caissons maniables.</summary>
        private static (double xMin, double yMin, double xMax, double yMax) GetRoomPlanBounds(Autodesk.Revit.DB.Architecture.Room room)
        {
            var options = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };
            var boundaries = room.GetBoundarySegments(options);
            // Uses the endpoints of the first boundary loop; if they give no positive width and
            // depth, the room's model bounding box is used, and failing that (0, 0, 0, 0), which
            // makes per-side caisson rectangles null for non-negative offsets.
            if (boundaries != null && boundaries.Count > 0 && boundaries[0].Count > 0)
            {
                double xMin = double.MaxValue, yMin = double.MaxValue, xMax = double.MinValue, yMax = double.MinValue;
                foreach (var seg in boundaries[0])
                {
                    var c = seg.GetCurve();
                    if (c == null) continue;
                    for (int i = 0; i <= 1; i++)
                    {
                        var p = c.GetEndPoint(i);
                        if (p.X < xMin) xMin = p.X;
                        if (p.Y < yMin) yMin = p.Y;
                        if (p.X > xMax) xMax = p.X;
                        if (p.Y > yMax) yMax = p.Y;
                    }
                }
                if (xMax > xMin && yMax > yMin)
                    return (xMin, yMin, xMax, yMax);
            }
            var bb = room.get_BoundingBox(null);
            if (bb != null)
                return (bb.Min.X, bb.Min.Y, bb.Max.X, bb.Max.Y);
            return (0, 0, 0, 0);
        }

        private static CurveLoop? CreateInsetLoop(CurveLoop outerLoop, double offsetFeet)
        {
            // A zero or negative offset returns null, so a zero setting yields no inset instead of
            // a copy of the outline.
            if (offsetFeet <= 0) return null;

            try
            {
                // CreateViaOffset convention : positif = vers l'extérieur, négatif = vers l'intérieur.
                // Pour un loop CCW en plan (Z+), on décale vers l'intérieur (offsetFeet négatif).
                var inner = CurveLoop.CreateViaOffset(outerLoop, -offsetFeet, XYZ.BasisZ);

                if (inner == null || !inner.HasPlane()) return null;

                // The offset sign is checked by area: if the first offset did not shrink the loop,
                // the opposite sign is tried, and null is returned when neither gives a smaller
                // loop.
                var outerArea = GetLoopArea(outerLoop);
                var innerArea = GetLoopArea(inner);

                // Si l'intérieur n'est pas plus petit, inverser le signe de l'offset.
                if (innerArea >= outerArea - 1e-6)
                {
                    inner = CurveLoop.CreateViaOffset(outerLoop, offsetFeet, XYZ.BasisZ);
                    if (inner == null || !inner.HasPlane()) return null;
                    innerArea = GetLoopArea(inner);
                    if (innerArea >= outerArea - 1e-6) return null; // impossible quels que soient les signes
                }

                // A loop of 1e-6 sq ft or less counts as no loop, and any exception during the
                // offset also gives null.
                return innerArea > 1e-6 ? inner : null;
            }
            catch
            {
                return null;
            }
        }

        private static CurveLoop EnsureCCW(CurveLoop loop)
        {
            try
            {
                // Returns the same instance when already counterclockwise about +Z, otherwise a
                // reversed copy; if the orientation test throws, the loop is returned unchanged.
                return loop.IsCounterclockwise(XYZ.BasisZ) ? loop : ReverseCurveLoop(loop);
            }
            catch
            {
                return loop;
            }
        }

        private static CurveLoop ReverseCurveLoop(CurveLoop loop)
        {
            // Reverses both the order of the curves and each curve's direction, which keeps the
            // loop connected while flipping its winding.
            var curves = loop.Cast<Curve>().ToList();
            curves.Reverse();
            var newLoop = new CurveLoop();
            foreach (var c in curves)
                newLoop.Append(c.CreateReversed());
            return newLoop;
        }

        private static double GetLoopArea(CurveLoop loop)
        {
            // Shoelace formula en XY
            double area = 0;
            // Applies the shoelace sum to each curve's start point, so arcs are treated as
            // straight chords; for a 10 by 8 ft rectangle at the origin the sum is 160 and the
            // area 80 sq ft.
            var pts = loop.Cast<Curve>().Select(c => c.GetEndPoint(0)).ToList();
            var n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                var p1 = pts[i];
                var p2 = pts[(i + 1) % n];
                area += p1.X * p2.Y - p2.X * p1.Y;
            }
            return Math.Abs(area) / 2.0;
        }

        /// <summary>
        /// Fixe la hauteur du plafond (Height Offset From Level).
        /// Utilise le paramètre BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM.
        /// </summary>
        private static void SetCeilingHeight(Ceiling ceiling, double heightFeet)
        {
            // The built-in parameter is tried first; the lookup by name is a fallback that does
            // nothing when that parameter is absent as well.
            var param = ceiling.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM);
            if (param != null && !param.IsReadOnly)
            {
                param.Set(heightFeet);
                return;
            }

            // Alternative : paramètre "Height Offset From Level"
            var altParam = ceiling.LookupParameter("Height Offset From Level");
            altParam?.Set(heightFeet);
        }

        // --- Utilitaires ---

        public static List<CeilingType> GetAllCeilingTypes(Document doc)
            => new FilteredElementCollector(doc)
                .OfClass(typeof(CeilingType))
                .Cast<CeilingType>()
                .OrderBy(ct => ct.Name)
                .ToList();

        /// <summary>
        /// All wall types in the document, sorted by name as the ceiling types above.
        /// </summary>
        public static List<WallType> GetAllWallTypes(Document doc)
            => new FilteredElementCollector(doc)
                .OfClass(typeof(WallType))
                .Cast<WallType>()
                .OrderBy(wt => wt.Name)
                .ToList();

        /// <summary>
        /// Levels ordered by elevation, lowest first.
        /// </summary>
        public static List<Level> GetAllLevels(Document doc)
            => new FilteredElementCollector(doc)
                .OfClass(typeof(Level))
                .Cast<Level>()
                .OrderBy(l => l.Elevation)
                .ToList();

        /// <summary>
        /// Collects spatial elements, keeps only rooms on the given level with positive area, and
        /// sorts them by name; rooms of zero area are left out.
        /// </summary>
        public static List<Autodesk.Revit.DB.Architecture.Room> GetRoomsByLevel(
            Document doc, ElementId levelId)
            => new FilteredElementCollector(doc)
                .OfClass(typeof(SpatialElement))
                .OfType<Autodesk.Revit.DB.Architecture.Room>()
                .Where(r => r.LevelId == levelId && r.Area > 0)
                .OrderBy(r => r.Name)
                .ToList();

        /// <summary>
        /// Same filter and order as GetRoomsByLevel, across every level.
        /// </summary>
        public static List<Autodesk.Revit.DB.Architecture.Room> GetAllRooms(Document doc)
            => new FilteredElementCollector(doc)
                .OfClass(typeof(SpatialElement))
                .OfType<Autodesk.Revit.DB.Architecture.Room>()
                .Where(r => r.Area > 0)
                .OrderBy(r => r.Name)
                .ToList();

        /// <summary>
        /// Returns the built-in category of the element's category.
        /// </summary>
        internal static BuiltInCategory GetBuiltInCategory(Element elem)
            => elem.Category.BuiltInCategory;
    }
}
