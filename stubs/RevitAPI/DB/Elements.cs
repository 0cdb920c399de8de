// Stand-in for the Revit API, which isn't rebuilt: element ids, elements and their parameters.
// The public constructors, AddParameter and the setters of OwnerViewId and Location are for the
// host that sets up a document; add the element with Document.Add.
namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>
{
    public ElementId(long id)
    {
        Value = id;
    }

    public ElementId(BuiltInParameter parameterId)
    {
        Value = (long)parameterId;
    }

    public static ElementId InvalidElementId { get; } = new ElementId(-1L);

    public long Value { get; }

    public static ElementId Parse(string value) => new ElementId(long.Parse(value));

    public bool Equals(ElementId other) => other is not null && other.Value == Value;

    public override bool Equals(object obj) => Equals(obj as ElementId);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();

    public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);

    public static bool operator !=(ElementId left, ElementId right) => !(left == right);
}

/// <summary>
/// A parameter either stores its value or reads and writes a field of its element (built-in
/// parameters such as the crop flag or the associated level). Its storage type is fixed.
/// </summary>
public class Parameter
{
    private readonly Type _storageType;
    private readonly Func<object> _get;
    private readonly Action<object> _set;
    private object _value;

    public Parameter(string name, object value, BuiltInParameter id = BuiltInParameter.INVALID)
    {
        Name = name;
        BuiltIn = id;
        _storageType = value?.GetType() ?? typeof(string);
        _value = value;
    }

    internal Parameter(string name, BuiltInParameter id, Type storageType, Func<object> get, Action<object> set)
    {
        Name = name;
        BuiltIn = id;
        _storageType = storageType;
        _get = get;
        _set = set;
    }

    internal string Name { get; }
    internal BuiltInParameter BuiltIn { get; }
    internal object Value => _get != null ? _get() : _value;

    public string AsString() => Value as string;

    public int AsInteger() => Value is int value ? value : 0;

    public bool Set(int value) => SetValue(value);

    public bool Set(string value) => SetValue(value);

    private bool SetValue(object value)
    {
        if (!(value == null ? _storageType == typeof(string) : _storageType.IsInstanceOfType(value)) || (_get != null && _set == null))
        {
            return false;
        }

        if (_set != null)
        {
            _set(value);
        }
        else
        {
            _value = value;
        }

        return true;
    }

    internal Parameter Copy() => new Parameter(Name, BuiltIn, _storageType, null, null) { _value = _value };
}

public class ParameterMap
{
    private readonly IEnumerable<Parameter> _parameters;

    internal ParameterMap(IEnumerable<Parameter> parameters)
    {
        _parameters = parameters;
    }

    public Parameter this[string name] => _parameters.FirstOrDefault(p => p.Name == name);
}

public class Element
{
    private string _name = string.Empty;
    private List<Parameter> _parameters = new List<Parameter>();

    public Element(BuiltInCategory category = BuiltInCategory.INVALID)
    {
        CategoryId = category;
    }

    public ElementId Id { get; internal set; }
    public Document Document { get; internal set; }

    /// <summary>
    /// Names that Revit keeps unique (views of one type, levels, types of one family) throw on a
    /// clash.
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            if (Document != null && Document.NameClashes(this, value))
            {
                throw new Exceptions.ArgumentException("The name \"" + value + "\" is already in use.");
            }

            _name = value;
        }
    }

    public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
    public Location Location { get; set; }
    public ParameterMap ParametersMap => new ParameterMap(Parameters);

    internal BuiltInCategory CategoryId { get; set; }
    internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    internal IEnumerable<Parameter> Parameters => _parameters.Concat(BoundParameters());

    public ElementId GetTypeId() => TypeId;

    public void ChangeTypeId(ElementId typeId)
    {
        TypeId = typeId;
    }

    public Parameter get_Parameter(BuiltInParameter parameterId)
    {
        return Parameters.FirstOrDefault(p => p.BuiltIn == parameterId && parameterId != BuiltInParameter.INVALID);
    }

    public IList<Parameter> GetParameters(string name) => Parameters.Where(p => p.Name == name).ToList();

    public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;

    /// <summary>
    /// A parameter with a built-in id replaces the element's own of that id, e.g. under the name
    /// a Revit in another language gives it.
    /// </summary>
    public Parameter AddParameter(string name, object value, BuiltInParameter id = BuiltInParameter.INVALID)
    {
        var parameter = new Parameter(name, value, id);
        _parameters.RemoveAll(p => p.BuiltIn == id && id != BuiltInParameter.INVALID);
        _parameters.Add(parameter);
        return parameter;
    }

    internal virtual IEnumerable<Parameter> BoundParameters()
    {
        yield return new Parameter("Id", BuiltInParameter.ID_PARAM, typeof(ElementId), () => Id, null);
    }

    /// <summary>
    /// Whether the two elements' names must differ.
    /// </summary>
    internal virtual bool SharesNamesWith(Element other) => false;

    internal void SetNameUnchecked(string name)
    {
        _name = name;
    }

    /// <summary>
    /// A copy not yet in any document, for the given target document.
    /// </summary>
    internal virtual Element CopyFor(Document target)
    {
        var copy = (Element)MemberwiseClone();
        copy._parameters = _parameters.Select(p => p.Copy()).ToList();
        copy.Id = null;
        copy.Document = null;
        return copy;
    }

    internal virtual void ApplyTransform(Transform transform)
    {
        if (Location is LocationPoint point)
        {
            Location = new LocationPoint(transform.OfPoint(point.Point));
        }
    }
}

public class ElementType : Element
{
    public ElementType(string familyName, string name, BuiltInCategory category = BuiltInCategory.INVALID) : base(category)
    {
        FamilyName = familyName;
        Name = name;
    }

    public string FamilyName { get; }

    /// <summary>
    /// Throws if a type of the same family already has that name.
    /// </summary>
    public ElementType Duplicate(string name)
    {
        var copy = (ElementType)CopyFor(Document);
        copy.Name = name;
        if (Document.NameClashes(copy, name))
        {
            throw new Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
        }

        return Document.Add(copy);
    }

    internal override bool SharesNamesWith(Element other)
    {
        return other.GetType() == GetType() && ((ElementType)other).FamilyName == FamilyName;
    }
}

public class ViewFamilyType : ElementType
{
    /// <summary>
    /// Plans created with this type get the given view type.
    /// </summary>
    public ViewFamilyType(string familyName, string name, ViewType viewType) : base(familyName, name)
    {
        PlanViewType = viewType;
    }

    public ElementId DefaultTemplateId { get; set; } = ElementId.InvalidElementId;

    internal ViewType PlanViewType { get; }
}

public class Family : Element
{
    public Family(string name, BuiltInCategory familyCategory)
    {
        Name = name;
        FamilyCategory = familyCategory;
    }

    internal BuiltInCategory FamilyCategory { get; }

    internal override bool SharesNamesWith(Element other) => other is Family;

    /// <summary>
    /// The family of the same name in the target document, copied there if it has none.
    /// </summary>
    internal Family In(Document target)
    {
        if (target == Document)
        {
            return this;
        }

        return new FilteredElementCollector(target).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == Name)
            ?? target.Add((Family)CopyFor(target));
    }
}

public class FamilySymbol : ElementType
{
    public FamilySymbol(Family family, string name) : base(family.Name, name, family.FamilyCategory)
    {
        FamilyId = family.Id;
    }

    public Family Family => Document?.GetElement(FamilyId) as Family;

    internal ElementId FamilyId { get; set; }

    internal override Element CopyFor(Document target)
    {
        var copy = (FamilySymbol)base.CopyFor(target);
        copy.FamilyId = Family.In(target).Id;
        return copy;
    }
}

public class FamilyInstance : Element
{
    public FamilyInstance(FamilySymbol symbol, XYZ point) : base(symbol.CategoryId)
    {
        TypeId = symbol.Id;
        Location = new LocationPoint(point);
    }

    public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;
}

public class Level : Element
{
    private Level(double elevation) : base(BuiltInCategory.OST_Levels)
    {
        Elevation = elevation;
    }

    public double Elevation { get; }

    public static Level Create(Document document, double elevation)
    {
        var level = new Level(elevation);
        level.SetNameUnchecked(document.UniqueName(level, "Level " + (new FilteredElementCollector(document).OfClass(typeof(Level)).Count() + 1)));
        return document.Add(level);
    }

    internal override bool SharesNamesWith(Element other) => other is Level;
}

public class ProjectLocation : Element
{
    internal ProjectLocation()
    {
        Location = new Location();
    }
}

public class RevitLinkType : ElementType
{
    public RevitLinkType(string name) : base("Linked Revit Model", name, BuiltInCategory.OST_RvtLinks)
    {
    }

    internal bool Loaded { get; set; } = true;

    public static bool IsLoaded(Document document, ElementId typeId) => (document.GetElement(typeId) as RevitLinkType)?.Loaded == true;

    public void Unload(ISaveSharedCoordinatesCallback callback)
    {
        Loaded = false;
    }

    public void Load()
    {
        Loaded = true;
    }
}

/// <summary>
/// A placed link. Its linked document is handed back only while its link type is loaded.
/// </summary>
public class RevitLinkInstance : Element
{
    private readonly Document _linkDocument;
    private readonly Transform _transform;

    public RevitLinkInstance(RevitLinkType type, Document linkDocument, Transform transform = null) : base(BuiltInCategory.OST_RvtLinks)
    {
        TypeId = type.Id;
        _linkDocument = linkDocument;
        _transform = transform ?? Transform.Identity;
    }

    public Document GetLinkDocument() => RevitLinkType.IsLoaded(Document, TypeId) ? _linkDocument : null;

    public Transform GetTransform() => _transform;
}

/// <summary>
/// A view's crop region. Its ID_PARAM is the view's id, and moving or rotating it moves or
/// rotates the view's crop.
/// </summary>
internal sealed class CropRegion : Element
{
    internal CropRegion(View view)
    {
        View = view;
    }

    internal View View { get; }

    internal override IEnumerable<Parameter> BoundParameters()
    {
        yield return new Parameter("Id", BuiltInParameter.ID_PARAM, typeof(ElementId), () => View.Id, null);
    }

    internal override void ApplyTransform(Transform transform)
    {
        View.TransformCrop(transform);
    }
}
