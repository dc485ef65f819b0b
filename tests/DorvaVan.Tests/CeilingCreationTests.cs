/*
 * These tests drive ceiling creation the way the window does. Create hands a CeilingConfig to the
 * event manager's create handler, raises its event and collects the count and error list passed to
 * OnCompleted. The tests then read back the ceilings and walls left in the document. They cover
 * simple mode, peripheral coffers with uniform and per-side offsets, central coffers, the checks
 * made before any creation, and rollback when the transaction fails.
 */
using Autodesk.Revit.DB;
using DorvaVan.Models;

namespace DorvaVan.Tests;

/// <summary>
/// Each test gets a new document, levels and types from ModelTest, so no elements carry over
/// between tests.
/// </summary>
public class CeilingCreationTests : ModelTest
{
    /// <summary>What the window's BuildConfig gives in coffer mode with its defaults.</summary>
    private CeilingConfig Coffers(params Element[] rooms) => new()
    {
        Mode = CeilingMode.WithCaissons,
        SelectedRoomIds = rooms.Select(r => r.Id).ToList(),
        MainCeilingTypeId = MainType.Id,
        PeripheralCeilingTypeId = CofferType.Id,
        PeripheralWallTypeId = WallType.Id,
        CentralWallTypeId = WallType.Id,
    };

    [Fact]
    public void Simple_mode_gives_one_ceiling_per_room_on_its_outline_at_the_main_height()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var chambre = RectRoom(Upper, "Chambre", 1000, 500, 3000, 3500);

        // Mode is left at its default, which the assertions show is simple mode: one ceiling per
        // room and no walls.
        var (count, errors) = Create(new CeilingConfig
        {
            SelectedRoomIds = { salon.Id, chambre.Id },
            MainCeilingTypeId = MainType.Id,
            MainHeightFromFloorMm = 2700,
        });

        Assert.Equal(2, count);
        Assert.Empty(errors);
        Assert.Equal(2, All<Ceiling>().Count);
        // The first tuple's doubles make the array's element type double, so the integer corners
        // of the second tuple are widened.
        foreach (var (level, x, y, w, d) in new[] { (Ground, 0.0, 0.0, 6000.0, 4000.0), (Upper, 1000, 500, 3000, 3500) })
        {
            var ceiling = Assert.Single(All<Ceiling>(), c => c.LevelId == level.Id);
            Assert.Equal(MainType.Id, ceiling.GetTypeId());
            // The height above the level is stored in feet, so 2700 mm is compared as 2700 / 304.8
            // to nine decimals.
            Assert.Equal(2700 / Ft, ceiling.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM)!.AsDouble(), 9);
            AssertRect(Assert.Single(ceiling.Loops), x, y, x + w, y + d);
        }
        // Simple mode never builds closing walls.
        Assert.Empty(All<Wall>());
    }

    [Fact]
    public void An_id_that_is_not_a_room_is_reported_and_the_other_rooms_are_still_done()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);

        // The wall type's id exists in the document but is not a room, so it fails the room lookup
        // while the salon after it is still processed.
        var (count, errors) = Create(new CeilingConfig { SelectedRoomIds = { WallType.Id, salon.Id }, MainCeilingTypeId = MainType.Id });

        // One ceiling from the salon alone: the bad id adds an error, not a ceiling.
        Assert.Equal(1, count);
        Assert.Equal($"Élément {WallType.Id} introuvable ou n'est pas une pièce.", Assert.Single(errors));
        Assert.Single(All<Ceiling>());
    }

    [Fact]
    public void Peripheral_coffers_with_a_uniform_offset()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);

        var (count, errors) = Create(Coffers(salon));

        // Coffer mode gives two ceilings per room: the main panel and the peripheral ring.
        Assert.Equal(2, count);
        Assert.Empty(errors);
        Assert.Equal(2, All<Ceiling>().Count);
        // With the default 500 mm offset, the 6000 × 4000 room's panel runs from 500 to 5500 and
        // from 500 to 3500, at the 2800 mm main height.
        AssertRect(Assert.Single(CeilingAt(MainType, 2800).Loops), 500, 500, 5500, 3500);
        var ring = CeilingAt(CofferType, 2500);
        // The ring is the room outline with the panel's outline cut out as a second loop.
        Assert.Equal(2, ring.Loops.Count);
        AssertRect(ring.Loops[0], 0, 0, 6000, 4000);
        AssertRect(ring.Loops[1], 500, 500, 5500, 3500);
        // The inner loop runs clockwise so that it acts as a hole in the ring.
        Assert.False(ring.Loops[1].IsCounterclockwise(XYZ.BasisZ));
        // From the coffer height (2500) up to the main height (2800).
        AssertWallRing(500, 500, 5500, 3500, baseMm: 2500, heightMm: 300);
        // All heights are offsets from the room's own level, so nothing moves to another level.
        Assert.All(All<Ceiling>().Concat<Element>(All<Wall>()), e => Assert.Equal(Ground.Id, e.LevelId));
    }

    [Fact]
    public void An_offset_the_room_cannot_hold_gives_its_error_and_nothing_for_it()
    {
        var placard = RectRoom(Ground, "Placard", 0, 0, 1500, 1000);
        var salon = RectRoom(Ground, "Salon", 2000, 0, 6000, 4000);
        var config = Coffers(placard, salon);
        config.UniformOffsetMm = 600;

        var (count, errors) = Create(config);

        // The 1000 mm deep cupboard cannot hold 600 mm on both sides, so it gives only its error.
        // The salon still yields its two ceilings, which make up the count.
        Assert.Equal(2, count);
        Assert.Equal("Pièce 'Placard' : offset trop grand, aucun espace central disponible.", Assert.Single(errors));
        Assert.Equal(2, All<Ceiling>().Count);
        // The salon spans 2000 to 8000 by 0 to 4000, so a 600 mm inset gives 2600 to 7400 by 600
        // to 3400.
        AssertWallRing(2600, 600, 7400, 3400, baseMm: 2500, heightMm: 300);
    }

    [Fact]
    public void Peripheral_coffers_with_an_offset_per_side()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var config = Coffers(salon);
        config.PeripheralOffsetMode = OffsetMode.PerSide;
        (config.OffsetNorthMm, config.OffsetSouthMm, config.OffsetEastMm, config.OffsetWestMm) = (400, 600, 700, 300);

        var (count, errors) = Create(config);

        Assert.Equal(2, count);
        Assert.Empty(errors);
        // West 300 sets xMin and east 700 sets xMax at 6000 − 700 = 5300. South 600 sets yMin and
        // north 400 sets yMax at 4000 − 400 = 3600, so north is +Y and east is +X.
        AssertRect(Assert.Single(CeilingAt(MainType, 2800).Loops), 300, 600, 5300, 3600);
        var ring = CeilingAt(CofferType, 2500);
        AssertRect(ring.Loops[0], 0, 0, 6000, 4000);
        AssertRect(ring.Loops[1], 300, 600, 5300, 3600);
        AssertWallRing(300, 600, 5300, 3600, baseMm: 2500, heightMm: 300);
    }

    [Fact]
    public void Per_side_offsets_fall_back_to_the_smallest_all_round_when_they_overlap_or_the_room_is_not_rectangular()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        // This L-shaped room has six corners, so per-side offsets cannot be applied to it.
        var entree = new Autodesk.Revit.DB.Architecture.Room(Upper, "Entrée",
            new XYZ(0, 0, 0), new XYZ(4000 / Ft, 0, 0), new XYZ(4000 / Ft, 2000 / Ft, 0),
            new XYZ(2000 / Ft, 2000 / Ft, 0), new XYZ(2000 / Ft, 4000 / Ft, 0), new XYZ(0, 4000 / Ft, 0));
        // Four lines, but turned 45° in plan.
        var combles = new Level(Doc, "Combles", 6000 / Ft);
        // A square turned 45°: four edges, but none of them lies along an axis.
        var bureau = new Autodesk.Revit.DB.Architecture.Room(combles, "Bureau",
            new XYZ(4000 / Ft, 0, 0), new XYZ(8000 / Ft, 4000 / Ft, 0),
            new XYZ(4000 / Ft, 8000 / Ft, 0), new XYZ(0, 4000 / Ft, 0));
        var config = Coffers(salon, entree, bureau);
        config.PeripheralOffsetMode = OffsetMode.PerSide;
        // With the peripheral wall turned off, only ceilings are made.
        config.HasPeripheralWall = false;
        // East and west overlap in the 6000 mm wide room.
        (config.OffsetNorthMm, config.OffsetSouthMm, config.OffsetEastMm, config.OffsetWestMm) = (400, 600, 3000, 3100);

        var (count, errors) = Create(config);

        // Three rooms at two ceilings each. No room errors, because each falls back instead of
        // failing.
        Assert.Equal(6, count);
        Assert.Empty(errors);
        var panels = All<Ceiling>().Where(c => c.GetTypeId() == MainType.Id).ToList();
        // East 3000 plus west 3100 exceeds the 6000 mm width, so the smallest offset, 400, is
        // applied on every side.
        AssertRect(Assert.Single(panels, c => c.LevelId == Ground.Id).Loops[0], 400, 400, 5600, 3600);
        AssertLoop(Assert.Single(panels, c => c.LevelId == Upper.Id).Loops[0],
            (400, 400), (3600, 400), (3600, 1600), (1600, 1600), (1600, 3600), (400, 3600));
        // Insetting a 45° edge by 400 mm moves each corner along its axis by 400·√2, so (4000, 0)
        // becomes (4000, d).
        var d = 400 * Math.Sqrt(2);
        AssertLoop(Assert.Single(panels, c => c.LevelId == combles.Id).Loops[0],
            (4000, d), (8000 - d, 4000), (4000, 8000 - d), (d, 4000));
    }

    [Fact]
    public void Central_coffer_with_a_uniform_offset_and_its_closing_walls()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var config = Coffers(salon);
        config.HasCentralCaissons = true;
        config.HasCentralWall = true;
        config.CentralCaissons.Add(new CentralCaissonConfig
        {
            UniformOffsetMm = 300, HeightFromFloorMm = 2600, CeilingTypeId = CentralType.Id,
        });

        var (count, errors) = Create(config);

        // Three ceilings: the main panel, the peripheral ring and the central coffer.
        Assert.Equal(3, count);
        Assert.Empty(errors);
        // The offset is measured from the central panel (500 mm in from the walls).
        var panel = CeilingAt(MainType, 2800);
        // The central coffer cuts a hole in the main panel just as the panel cuts one in the ring.
        Assert.Equal(2, panel.Loops.Count);
        AssertRect(panel.Loops[0], 500, 500, 5500, 3500);
        // The 300 mm offset is applied inside the panel's 500 mm edge, giving 800.
        AssertRect(panel.Loops[1], 800, 800, 5200, 3200);
        Assert.False(panel.Loops[1].IsCounterclockwise(XYZ.BasisZ));
        AssertRect(Assert.Single(CeilingAt(CentralType, 2600).Loops), 800, 800, 5200, 3200);
        // From the central coffer (2600) up to the main height (2800).
        AssertWallRing(800, 800, 5200, 3200, baseMm: 2600, heightMm: 200);
        // The peripheral ring of walls stays as before, at 2500 mm and 300 mm high.
        AssertWallRing(500, 500, 5500, 3500, baseMm: 2500, heightMm: 300);
    }

    [Fact]
    public void Central_coffer_per_side_without_its_own_type_takes_the_coffer_type()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var config = Coffers(salon);
        config.HasCentralCaissons = true;
        // No CeilingTypeId is given, so the coffer type is used for the central coffer.
        config.CentralCaissons.Add(new CentralCaissonConfig
        {
            OffsetMode = CentralOffsetMode.PerSide, HeightFromFloorMm = 2600,
            OffsetNorthMm = 1000, OffsetSouthMm = 900, OffsetEastMm = 1200, OffsetWestMm = 800,
        });

        var (count, errors) = Create(config);

        Assert.Equal(3, count);
        Assert.Empty(errors);
        // Per side, the offsets are measured from the room's walls.
        AssertRect(CeilingAt(MainType, 2800).Loops[1], 800, 900, 4800, 3000);
        AssertRect(Assert.Single(CeilingAt(CofferType, 2600).Loops), 800, 900, 4800, 3000);
        // No central walls: only the peripheral ring.
        Assert.Equal(4, All<Wall>().Count);
    }

    [Fact]
    public void The_checks_before_creating_report_through_OnCompleted_and_create_nothing()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var noMainType = Coffers(salon);
        noMainType.MainCeilingTypeId = ElementId.InvalidElementId;
        var noCofferType = Coffers(salon);
        noCofferType.PeripheralCeilingTypeId = ElementId.InvalidElementId;

        // Each of these configs fails one check before any room is touched: no rooms, no main
        // type, or no coffer type.
        foreach (var (config, message) in new[]
        {
            (Coffers(), "Aucune pièce sélectionnée."),
            (noMainType, "Veuillez sélectionner un type de plafond principal."),
            (noCofferType, "Veuillez sélectionner un type de plafond pour les caissons."),
        })
        {
            var (count, errors) = Create(config);
            Assert.Equal(0, count);
            Assert.Equal(message, Assert.Single(errors));
        }

        // The document is removed only after the config checks, because every Create call after
        // this point sees no active document.
        Session.ActiveUIDocument = null;
        var (none, noDocument) = Create(Coffers(salon));
        Assert.Equal(0, none);
        Assert.Equal("Aucun document Revit actif.", Assert.Single(noDocument));

        // None of the failed checks may leave anything behind in the document.
        Assert.Empty(All<Ceiling>());
        Assert.Empty(All<Wall>());
    }

    [Fact]
    public void A_failure_inside_the_transaction_rolls_it_back()
    {
        var salon = RectRoom(Ground, "Salon", 0, 0, 6000, 4000);
        var config = Coffers(salon);
        // The first room is done, then the null id throws out of the service.
        config.SelectedRoomIds.Add(null!);

        var (count, errors) = Create(config);

        // The count is reset to 0 and the salon's elements are undone, so no partial result
        // survives.
        Assert.Equal(0, count);
        Assert.Single(errors);
        Assert.False(Events.CreateHandler!.Success);
        Assert.Empty(All<Ceiling>());
        Assert.Empty(All<Wall>());
    }
}
