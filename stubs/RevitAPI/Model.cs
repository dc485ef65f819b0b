// Stand-in for the Revit API's model (Autodesk.Revit.DB, .DB.Architecture, .Attributes,
// .Exceptions), which can't be had here. Only the members that the add-in, its tests and its
// example call. The document really holds its elements, checks that changes happen inside a
// transaction and undoes them when a transaction is not committed. Levels, rooms and types are
// made by the host (tests, example) with plain constructors, as a project that is already open.
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new(-1);

        public ElementId(long id) { Value = id; }

        public long Value { get; }

        public bool Equals(ElementId? other) => other is not null && other.Value == Value;
        public override bool Equals(object? obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
    }

    public class Document
    {
        private readonly Dictionary<ElementId, Element> _elements = new();
        internal readonly HashSet<(long, long)> Joined = new();
        private List<Action>? _undo;
        private long _nextId = 1;

        internal IEnumerable<Element> Elements => _elements.Values;

        public Element? GetElement(ElementId id)
        {
            ArgumentNullException.ThrowIfNull(id);
            return _elements.GetValueOrDefault(id);
        }

        public void Regenerate() => Change(() => { });

        internal ElementId Add(Element element, bool isChange)
        {
            var id = new ElementId(_nextId++);
            if (isChange) Change(() => _elements.Remove(id));
            _elements[id] = element;
            return id;
        }

        /// <summary>Records how to undo a change; throws outside a transaction.</summary>
        internal void Change(Action undo)
        {
            if (_undo == null)
                throw new InvalidOperationException("The document can be modified only inside an open transaction.");
            _undo.Add(undo);
        }

        internal void StartTransaction()
        {
            if (_undo != null) throw new InvalidOperationException("A transaction is already open.");
            _undo = new List<Action>();
        }

        internal void EndTransaction(bool commit)
        {
            if (!commit)
                for (int i = _undo!.Count - 1; i >= 0; i--) _undo[i]();
            _undo = null;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status;

        /// <summary>
        /// The name is ignored in this stub, while Revit keeps it as the transaction's name and
        /// shows it in the Undo list.
        /// </summary>
        public Transaction(Document document, string name) { _document = document; }

        public TransactionStatus Start()
        {
            _document.StartTransaction();
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("The transaction is not started.");
            _document.EndTransaction(commit: true);
            return _status = TransactionStatus.Committed;
        }

        /// <summary>Disposing a started, uncommitted transaction undoes all its changes.</summary>
        public void Dispose()
        {
            if (_status != TransactionStatus.Started) return;
            _document.EndTransaction(commit: false);
            _status = TransactionStatus.RolledBack;
        }
    }

    public enum BuiltInCategory { INVALID = -1, OST_Levels, OST_Rooms, OST_Ceilings, OST_Walls }

    public class Category
    {
        internal Category(BuiltInCategory builtInCategory) { BuiltInCategory = builtInCategory; }
        public BuiltInCategory BuiltInCategory { get; }
    }

    public enum BuiltInParameter { CEILING_HEIGHTABOVELEVEL_PARAM, WALL_USER_HEIGHT_PARAM, WALL_BASE_OFFSET }

    public class Parameter
    {
        private readonly Document _document;
        private double _value;

        internal Parameter(Document document, string name, double value)
        {
            _document = document;
            Name = name;
            _value = value;
        }

        internal string Name { get; }
        /// <summary>
        /// Fixed at false for every parameter in this stub, while Revit reports true for parameters
        /// the user can't edit, such as computed ones.
        /// </summary>
        public bool IsReadOnly => false;
        public double AsDouble() => _value;

        /// <summary>
        /// Always stores the value and returns true in this stub, read-only or not; in Revit, a
        /// read-only parameter or a value that can't be set is not changed.
        /// </summary>
        public bool Set(double value)
        {
            var old = _value;
            _document.Change(() => _value = old);
            _value = value;
            return true;
        }
    }

    public abstract class Element
    {
        private protected readonly Dictionary<BuiltInParameter, Parameter> Parameters = new();

        private protected Element(Document document, string name, BuiltInCategory category, bool isChange = false)
        {
            Document = document;
            Name = name;
            Category = new Category(category);
            Id = document.Add(this, isChange);
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string Name { get; }
        public Category Category { get; }
        public ElementId LevelId { get; private protected init; } = ElementId.InvalidElementId;
        private protected ElementId TypeId { get; init; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;
        public virtual Location? Location => null;

        public Parameter? get_Parameter(BuiltInParameter parameterId) => Parameters.GetValueOrDefault(parameterId);
        public Parameter? LookupParameter(string name) => Parameters.Values.FirstOrDefault(p => p.Name == name);
    }

    public class ElementSet { }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    /// <summary>Only named as the type of get_BoundingBox's argument.</summary>
    public abstract class View { }

    public class Level : Element
    {
        public Level(Document document, string name, double elevation)
            : base(document, name, BuiltInCategory.OST_Levels) { Elevation = elevation; }

        public double Elevation { get; }
    }

    public class CeilingType : Element
    {
        public CeilingType(Document document, string name) : base(document, name, BuiltInCategory.OST_Ceilings) { }
    }

    public class WallType : Element
    {
        public WallType(Document document, string name) : base(document, name, BuiltInCategory.OST_Walls) { }
    }

    public abstract class SpatialElement : Element
    {
        private protected SpatialElement(Document document, string name, BuiltInCategory category)
            : base(document, name, category) { }
    }

    public enum SpatialElementBoundaryLocation { Finish, Center }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(Curve curve) { _curve = curve; }
        public Curve GetCurve() => _curve;
    }

    public class Ceiling : Element
    {
        private Ceiling(Document document, IList<CurveLoop> loops, ElementId typeId, ElementId levelId)
            : base(document, document.GetElement(typeId)!.Name, BuiltInCategory.OST_Ceilings, isChange: true)
        {
            Loops = loops.ToList();
            TypeId = typeId;
            LevelId = levelId;
            Parameters[BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM] = new Parameter(document, "Height Offset From Level", 0);
        }

        /// <summary>Stand-in only: the loops the ceiling was made from, the first its boundary, the others holes.</summary>
        public IList<CurveLoop> Loops { get; }

        public static Ceiling Create(Document document, IList<CurveLoop> curveLoops, ElementId ceilingTypeId, ElementId levelId)
        {
            if (document.GetElement(ceilingTypeId) is not CeilingType)
                throw new Exceptions.ArgumentException("ceilingTypeId is not a ceiling type of the document.");
            if (document.GetElement(levelId) is not Level)
                throw new Exceptions.ArgumentException("levelId is not a level of the document.");
            if (curveLoops.Count == 0 || curveLoops.Any(l => l.IsOpen()))
                throw new Exceptions.ArgumentException("The curve loops must be closed.");
            return new Ceiling(document, curveLoops, ceilingTypeId, levelId);
        }
    }

    public class Wall : Element
    {
        private readonly Curve _curve;

        private Wall(Document document, Curve curve, ElementId typeId, ElementId levelId, double height, double offset)
            : base(document, document.GetElement(typeId)!.Name, BuiltInCategory.OST_Walls, isChange: true)
        {
            _curve = curve;
            TypeId = typeId;
            LevelId = levelId;
            Parameters[BuiltInParameter.WALL_USER_HEIGHT_PARAM] = new Parameter(document, "Unconnected Height", height);
            Parameters[BuiltInParameter.WALL_BASE_OFFSET] = new Parameter(document, "Base Offset", offset);
        }

        public override Location Location => new LocationCurve(_curve);

        /// <summary>
        /// The flip and structural arguments are ignored in this stub; in Revit, flip decides which
        /// side of the location line is the wall's exterior, and structural marks the wall as
        /// structural.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId,
            double height, double offset, bool flip, bool structural)
        {
            if (document.GetElement(wallTypeId) is not WallType)
                throw new Exceptions.ArgumentException("wallTypeId is not a wall type of the document.");
            if (document.GetElement(levelId) is not Level)
                throw new Exceptions.ArgumentException("levelId is not a level of the document.");
            return new Wall(document, curve, wallTypeId, levelId, height, offset);
        }
    }

    public static class JoinGeometryUtils
    {
        public static bool AreElementsJoined(Document document, Element firstElement, Element secondElement)
            => document.Joined.Contains(Pair(firstElement, secondElement));

        public static void JoinGeometry(Document document, Element firstElement, Element secondElement)
        {
            var pair = Pair(firstElement, secondElement);
            if (document.Joined.Contains(pair))
                throw new Exceptions.ArgumentException("The elements are already joined.");
            document.Change(() => document.Joined.Remove(pair));
            document.Joined.Add(pair);
        }

        private static (long, long) Pair(Element a, Element b)
            => (Math.Min(a.Id.Value, b.Id.Value), Math.Max(a.Id.Value, b.Id.Value));
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements; }

        /// <summary>Keeps the elements of that class or of a subclass.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            _elements = _elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        private readonly XYZ[] _outline;

        /// <summary>The outline's corners in feet, in order; a room without one is unplaced.</summary>
        public Room(Level level, string name, params XYZ[] outline)
            : base(level.Document, name, BuiltInCategory.OST_Rooms)
        {
            LevelId = level.Id;
            _outline = outline;
        }

        private bool IsPlaced => _outline.Length >= 3;

        /// <summary>The outline's area in square feet (shoelace), 0 when unplaced.</summary>
        public double Area
        {
            get
            {
                double twice = 0;
                for (int i = 0; i < _outline.Length; i++)
                {
                    var a = _outline[i];
                    var b = _outline[(i + 1) % _outline.Length];
                    twice += a.X * b.Y - b.X * a.Y;
                }
                return IsPlaced ? Math.Abs(twice) / 2 : 0;
            }
        }

        public override Location? Location => IsPlaced
            ? new LocationPoint(new XYZ(_outline.Average(p => p.X), _outline.Average(p => p.Y), _outline.Average(p => p.Z)))
            : null;

        /// <summary>
        /// The options are ignored in this stub, and the segments follow the outline exactly as
        /// given; in Revit, the boundary location picks wall finish faces or wall centre lines.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            var loops = new List<IList<BoundarySegment>>();
            if (IsPlaced)
                loops.Add(_outline.Select((p, i) =>
                    new BoundarySegment(Line.CreateBound(p, _outline[(i + 1) % _outline.Length]))).ToList());
            return loops;
        }

        public BoundingBoxXYZ? get_BoundingBox(View? view) => IsPlaced
            ? new BoundingBoxXYZ
            {
                Min = new XYZ(_outline.Min(p => p.X), _outline.Min(p => p.Y), _outline.Min(p => p.Z)),
                Max = new XYZ(_outline.Max(p => p.X), _outline.Max(p => p.Y), _outline.Max(p => p.Z)),
            }
            : null;
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped in this stub, while Revit reads it from an external command's class
        /// to decide how that command's transactions are handled.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : Exception
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
