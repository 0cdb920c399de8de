// Stand-in for the Revit API, which isn't rebuilt: points, boxes, transforms and curves, in feet.
namespace Autodesk.Revit.DB;

public class XYZ
{
    public XYZ()
    {
    }

    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static XYZ Zero => new XYZ();
    public static XYZ BasisX => new XYZ(1, 0, 0);
    public static XYZ BasisY => new XYZ(0, 1, 0);
    public static XYZ BasisZ => new XYZ(0, 0, 1);

    /// <summary>
    /// Revit exposes these as the public GetLength, DotProduct and CrossProduct.
    /// </summary>
    internal double Length => Math.Sqrt(Dot(this));

    internal double Dot(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;

    internal XYZ Cross(XYZ other) => new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);

    public bool IsAlmostEqualTo(XYZ source)
    {
        return Math.Abs(X - source.X) < 1e-9 && Math.Abs(Y - source.Y) < 1e-9 && Math.Abs(Z - source.Z) < 1e-9;
    }

    /// <summary>
    /// The angle between the two vectors, from 0 to π.
    /// </summary>
    public double AngleTo(XYZ source)
    {
        return Math.Acos(Math.Clamp(Dot(source) / (Length * source.Length), -1, 1));
    }

    public static XYZ operator +(XYZ left, XYZ right) => new XYZ(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

    public static XYZ operator -(XYZ left, XYZ right) => new XYZ(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

    public static XYZ operator *(double value, XYZ right) => new XYZ(value * right.X, value * right.Y, value * right.Z);

    public static XYZ operator *(XYZ left, double value) => value * left;
}

public class UV
{
    public UV(double u, double v)
    {
        U = u;
        V = v;
    }

    public double U { get; }
    public double V { get; }
}

public class BoundingBoxUV
{
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV)
    {
        Min = new UV(minU, minV);
        Max = new UV(maxU, maxV);
    }

    public UV Min { get; }
    public UV Max { get; }
}

public class BoundingBoxXYZ
{
    public XYZ Min { get; set; } = new XYZ();
    public XYZ Max { get; set; } = new XYZ();
    public bool Enabled { get; set; } = true;
    public Transform Transform { get; set; } = Transform.Identity;
}

public class Outline
{
    public Outline(XYZ minimumPoint, XYZ maximumPoint)
    {
        MinimumPoint = minimumPoint;
        MaximumPoint = maximumPoint;
    }

    public XYZ MinimumPoint { get; }
    public XYZ MaximumPoint { get; }

    /// <summary>
    /// True when the minimum lies beyond the maximum in any coordinate.
    /// </summary>
    public bool IsEmpty => MinimumPoint.X > MaximumPoint.X || MinimumPoint.Y > MaximumPoint.Y || MinimumPoint.Z > MaximumPoint.Z;
}

/// <summary>
/// A rigid transform: orthonormal basis plus origin.
/// </summary>
public class Transform
{
    private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
    {
        Origin = origin;
        BasisX = basisX;
        BasisY = basisY;
        BasisZ = basisZ;
    }

    /// <summary>
    /// Read-only here, while in Revit Origin and the bases can be set.
    /// </summary>
    public XYZ Origin { get; }
    public XYZ BasisX { get; }
    public XYZ BasisY { get; }
    public XYZ BasisZ { get; }

    public static Transform Identity => CreateTranslation(new XYZ());

    public static Transform CreateTranslation(XYZ vector) => new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    /// <summary>
    /// Counter-clockwise rotation by angle (radians) about the axis through origin.
    /// </summary>
    public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
    {
        var k = (1 / axis.Length) * axis;
        XYZ Rotate(XYZ v) => Math.Cos(angle) * v + Math.Sin(angle) * k.Cross(v) + (k.Dot(v) * (1 - Math.Cos(angle))) * k;
        return new Transform(origin - Rotate(origin), Rotate(XYZ.BasisX), Rotate(XYZ.BasisY), Rotate(XYZ.BasisZ));
    }

    public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

    /// <summary>
    /// OfVector, Multiply and Inverse are internal here, while Revit makes them public.
    /// </summary>
    internal XYZ OfVector(XYZ vector) => vector.X * BasisX + vector.Y * BasisY + vector.Z * BasisZ;

    internal Transform Multiply(Transform right) => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

    internal Transform Inverse
    {
        get
        {
            var x = new XYZ(BasisX.X, BasisY.X, BasisZ.X);
            var y = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y);
            var z = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z);
            var inverse = new Transform(new XYZ(), x, y, z);
            return new Transform(-1 * inverse.OfVector(Origin), x, y, z);
        }
    }
}

public abstract class Curve
{
    private readonly XYZ[] _endPoints;

    private protected Curve(XYZ endpoint1, XYZ endpoint2)
    {
        _endPoints = new[] { endpoint1, endpoint2 };
    }

    public XYZ GetEndPoint(int index) => _endPoints[index];
}

public class Line : Curve
{
    // Revit's short curve tolerance, in feet.
    private const double ShortCurveTolerance = 0.00256;

    private Line(XYZ endpoint1, XYZ endpoint2) : base(endpoint1, endpoint2)
    {
    }

    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
    {
        if ((endpoint2 - endpoint1).Length < ShortCurveTolerance)
        {
            throw new Exceptions.ArgumentException("Curve length is too small for Revit's tolerance.");
        }

        return new Line(endpoint1, endpoint2);
    }
}

public class CurveLoop : IEnumerable<Curve>
{
    private readonly List<Curve> _curves = new List<Curve>();

    /// <summary>
    /// Each curve must start where the previous one ends.
    /// </summary>
    public void Append(Curve curve)
    {
        if (_curves.Count > 0 && !_curves[^1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0)))
        {
            throw new Exceptions.ArgumentException("The curve is not contiguous with the loop.");
        }

        _curves.Add(curve);
    }

    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// Empty here, while Revit's Location can move and rotate its element.
/// </summary>
public class Location
{
}

public class LocationPoint : Location
{
    public LocationPoint(XYZ point)
    {
        Point = point;
    }

    public XYZ Point { get; }
}
