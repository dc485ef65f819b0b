// Stand-in for the Revit API's geometry (Autodesk.Revit.DB), which can't be had here: points,
// straight lines and curve loops, with only the members that the add-in calls, doing the real
// computation. Lengths are in feet, as in Revit.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new(0, 0, 0);
        public static readonly XYZ BasisZ = new(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this * (1 / GetLength());
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source)
            => new(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public double DistanceTo(XYZ source) => (this - source).GetLength();
        public bool IsAlmostEqualTo(XYZ source) => DistanceTo(source) < 1e-9;

        public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new(a.X * f, a.Y * f, a.Z * f);
    }

    /// <summary>A bounded curve; this stand-in has straight lines only.</summary>
    public abstract class Curve
    {
        private readonly XYZ _start, _end;

        private protected Curve(XYZ start, XYZ end) { _start = start; _end = end; }

        public double Length => _start.DistanceTo(_end);

        public XYZ GetEndPoint(int index) => index switch
        {
            0 => _start,
            1 => _end,
            _ => throw new ArgumentOutOfRangeException(nameof(index)),
        };

        public Curve CreateReversed() => Line.CreateBound(_end, _start);
    }

    public class Line : Curve
    {
        /// <summary>Revit refuses curves shorter than its short-curve tolerance (about 0.8 mm).</summary>
        private const double ShortCurveTolerance = 1.0 / 384;

        private Line(XYZ start, XYZ end) : base(start, end) { }

        public XYZ Direction => (GetEndPoint(1) - GetEndPoint(0)).Normalize();

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
                throw new Exceptions.ArgumentException("The curve is too short.");
            return new Line(endpoint1, endpoint2);
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new();

        public void Append(Curve curve)
        {
            if (_curves.Count > 0 && !_curves[^1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0)))
                throw new Exceptions.ArgumentException("The curve does not start where the loop's last curve ends.");
            _curves.Add(curve);
        }

        public bool IsOpen()
            => _curves.Count == 0 || !_curves[^1].GetEndPoint(1).IsAlmostEqualTo(_curves[0].GetEndPoint(0));

        public bool HasPlane()
        {
            var normal = Newell();
            if (normal.GetLength() < 1e-9) return false;
            normal = normal.Normalize();
            var origin = _curves[0].GetEndPoint(0);
            return _curves.All(c => Math.Abs((c.GetEndPoint(1) - origin).DotProduct(normal)) < 1e-9);
        }

        public bool IsCounterclockwise(XYZ normal) => Newell().DotProduct(normal) > 0;

        public CurveLoopIterator GetCurveLoopIterator() => new(_curves);
        public IEnumerator<Curve> GetEnumerator() => GetCurveLoopIterator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Moves every line of the closed loop by offsetDist along its direction × normal (outward
        /// for a positive distance on a counterclockwise loop), and joins neighbouring lines where
        /// they meet again. Throws when an edge would reverse or vanish, as Revit does when the
        /// offset collapses the loop.
        /// </summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, double offsetDist, XYZ normal)
        {
            var lines = original._curves.Select(c =>
            {
                var dir = (c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize();
                return (start: c.GetEndPoint(0) + dir.CrossProduct(normal).Normalize() * offsetDist, dir);
            }).ToList();

            var n = lines.Count;
            var corners = new List<XYZ>();
            for (int i = 0; i < n; i++)
            {
                var (p, d) = lines[(i + n - 1) % n];
                var (q, e) = lines[i];
                var cross = d.CrossProduct(e);
                // Collinear neighbours meet at the shifted start of the second one.
                corners.Add(cross.GetLength() < 1e-9
                    ? q
                    : p + d * ((q - p).CrossProduct(e).DotProduct(cross) / cross.DotProduct(cross)));
            }

            var loop = new CurveLoop();
            for (int i = 0; i < n; i++)
            {
                var a = corners[i];
                var b = corners[(i + 1) % n];
                if ((b - a).DotProduct(lines[i].dir) <= 1e-9)
                    throw new InvalidOperationException("The offset collapses the curve loop.");
                loop.Append(Line.CreateBound(a, b));
            }
            return loop;
        }

        /// <summary>Newell's normal: its length is twice the loop's area, its sense the loop's turn.</summary>
        private XYZ Newell()
        {
            double x = 0, y = 0, z = 0;
            foreach (var c in _curves)
            {
                var a = c.GetEndPoint(0);
                var b = c.GetEndPoint(1);
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new XYZ(x, y, z);
        }
    }

    public class CurveLoopIterator : IEnumerator<Curve>
    {
        private readonly List<Curve> _curves;
        private int _index = -1;

        internal CurveLoopIterator(List<Curve> curves) { _curves = curves; }

        public Curve Current => _curves[_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_index < _curves.Count;
        public void Reset() => _index = -1;
        public void Dispose() { }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }
}
