using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorvaVan.ExternalEvents;

namespace DorvaVan.Tests;

/// <summary>
/// A model open in the host's stand-in, and the add-in's event manager initialised as App does.
/// Lengths are given in millimetres and read back in millimetres.
/// </summary>
public abstract class ModelTest
{
    protected const double Ft = 304.8;
    protected const double Tol = 1e-6;

    protected readonly Document Doc = new();
    protected readonly UIApplication Session = new();
    protected readonly FauxPlafondEventManager Events = FauxPlafondEventManager.Instance;
    protected readonly Level Ground, Upper;
    protected readonly CeilingType MainType, CofferType, CentralType;
    protected readonly WallType WallType;

    protected ModelTest()
    {
        Session.ActiveUIDocument = new UIDocument(Doc);
        Events.Initialize();
        Upper = new Level(Doc, "Étage 1", 3000 / Ft);
        Ground = new Level(Doc, "RDC", 0);
        MainType = new CeilingType(Doc, "Plafond principal");
        CofferType = new CeilingType(Doc, "Caisson");
        CentralType = new CeilingType(Doc, "Caisson central");
        WallType = new WallType(Doc, "Cloison");
    }

    /// <summary>A rectangular room from (x, y), counterclockwise.</summary>
    protected static Room RectRoom(Level level, string name, double x, double y, double width, double depth)
        => new(level, name,
            new XYZ(x / Ft, y / Ft, 0), new XYZ((x + width) / Ft, y / Ft, 0),
            new XYZ((x + width) / Ft, (y + depth) / Ft, 0), new XYZ(x / Ft, (y + depth) / Ft, 0));

    protected (int count, List<string> errors) Create(Models.CeilingConfig config)
    {
        (int, List<string>)? result = null;
        Events.CreateHandler!.Config = config;
        Events.CreateHandler.OnCompleted = (count, errors) => result = (count, errors);
        Events.EvtCreate!.Raise();
        Assert.NotNull(result);
        return result.Value;
    }

    protected List<T> All<T>() where T : Element
        => new FilteredElementCollector(Doc).OfClass(typeof(T)).Cast<T>().ToList();

    /// <summary>The ceiling of that type whose height offset is that height.</summary>
    protected Ceiling CeilingAt(CeilingType type, double heightMm)
        => Assert.Single(All<Ceiling>(), c => c.GetTypeId() == type.Id &&
            Math.Abs(c.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM)!.AsDouble() * Ft - heightMm) < Tol);

    /// <summary>Asserts that the loop is closed and has those corners, in mm.</summary>
    protected static void AssertLoop(CurveLoop loop, params (double x, double y)[] corners)
    {
        var points = loop.Select(c => c.GetEndPoint(0)).ToList();
        Assert.False(loop.IsOpen());
        Assert.Equal(corners.Length, points.Count);
        foreach (var (x, y) in corners)
            Assert.Contains(points, p => Math.Abs(p.X * Ft - x) < Tol && Math.Abs(p.Y * Ft - y) < Tol);
    }

    protected static void AssertRect(CurveLoop loop, double xMin, double yMin, double xMax, double yMax)
        => AssertLoop(loop, (xMin, yMin), (xMax, yMin), (xMax, yMax), (xMin, yMax));

    /// <summary>
    /// Asserts the closing walls whose base offset is baseMm: one on each edge of the rectangle, of
    /// the wall type, heightMm high, joined in a ring.
    /// </summary>
    protected void AssertWallRing(double xMin, double yMin, double xMax, double yMax, double baseMm, double heightMm)
    {
        var ring = All<Wall>().Where(w =>
            Math.Abs(w.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)!.AsDouble() * Ft - baseMm) < Tol).ToList();
        Assert.Equal(4, ring.Count);
        var edges = new CurveLoop();
        foreach (var wall in ring)
        {
            edges.Append(((LocationCurve)wall.Location).Curve);
            Assert.Equal(WallType.Id, wall.GetTypeId());
            Assert.Equal(heightMm, wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)!.AsDouble() * Ft, 6);
        }
        AssertRect(edges, xMin, yMin, xMax, yMax);
        for (int i = 0; i < 4; i++)
        {
            Assert.True(JoinGeometryUtils.AreElementsJoined(Doc, ring[i], ring[(i + 1) % 4]));
            Assert.False(JoinGeometryUtils.AreElementsJoined(Doc, ring[i], ring[(i + 2) % 4]));
        }
    }
}
