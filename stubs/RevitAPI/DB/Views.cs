// Stand-in for the Revit API, which isn't rebuilt: views, plans, sheets and viewports.
// A view keeps its crop as Min/Max in its own coordinates plus a transform (whose X axis is the
// right direction); the outline on a sheet is that box divided by the scale. A viewport's box is
// centred on its box centre and sized by its view's outline; its bounding box takes in its label.
namespace Autodesk.Revit.DB;

public class View : Element
{
    private BoundingBoxXYZ _crop = new BoundingBoxXYZ { Min = new XYZ(-50, -50, 0), Max = new XYZ(50, 50, 0) };
    private CurveLoop _cropShape;
    private ElementId _viewTemplateId = ElementId.InvalidElementId;
    private List<ElementId> _nonControlledTemplateParameterIds = new List<ElementId>();

    private protected View(ViewType viewType, BuiltInCategory category) : base(category)
    {
        ViewType = viewType;
    }

    public ViewType ViewType { get; }
    public Level GenLevel => Document?.GetElement(LevelId) as Level;
    public int Scale { get; set; } = 100;
    public bool CropBoxActive { get; set; }
    public bool CropBoxVisible { get; set; } = true;
    public bool IsTemplate { get; private set; }
    public bool AreAnalyticalModelCategoriesHidden { get; set; }
    public XYZ RightDirection => _crop.Transform.BasisX;
    public BoundingBoxUV Outline => new BoundingBoxUV(_crop.Min.X / Scale, _crop.Min.Y / Scale, _crop.Max.X / Scale, _crop.Max.Y / Scale);

    /// <summary>
    /// Reading gives a copy, whose Enabled is CropBoxActive. Setting uses only Min and Max, and
    /// does nothing while a non-rectangular crop shape is set.
    /// </summary>
    public BoundingBoxXYZ CropBox
    {
        get => new BoundingBoxXYZ { Min = _crop.Min, Max = _crop.Max, Transform = _crop.Transform, Enabled = CropBoxActive };
        set
        {
            if (_cropShape == null)
            {
                _crop.Min = value.Min;
                _crop.Max = value.Max;
            }
        }
    }

    /// <summary>
    /// Setting a template applies the parameters it controls (here the scale).
    /// </summary>
    public ElementId ViewTemplateId
    {
        get => _viewTemplateId;
        set
        {
            _viewTemplateId = value;
            if (Document?.GetElement(value) is View template && !template._nonControlledTemplateParameterIds.Contains(new ElementId(BuiltInParameter.VIEW_SCALE)))
            {
                Scale = template.Scale;
            }
        }
    }

    internal ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    internal ElementId PrimaryViewId { get; set; } = ElementId.InvalidElementId;
    internal virtual bool CanBeCropped => !IsTemplate;

    public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

    public void ApplyViewTemplateParameters(View sourceView)
    {
        Scale = sourceView.Scale;
    }

    public ElementId GetPrimaryViewId() => PrimaryViewId;

    public ICollection<ElementId> GetDependentViewIds()
    {
        return new FilteredElementCollector(Document).OfClass(typeof(View)).Cast<View>().Where(v => v.PrimaryViewId == Id).Select(v => v.Id).ToList();
    }

    /// <summary>
    /// Names the copy "Name Copy 1" (or "Name - Dependent 1"). WithDetailing also copies the
    /// elements the view owns.
    /// </summary>
    public ElementId Duplicate(ViewDuplicateOption duplicateOption)
    {
        var copy = (View)CopyFor(Document);
        var dependent = duplicateOption == ViewDuplicateOption.AsDependent;
        copy.PrimaryViewId = dependent ? Id : ElementId.InvalidElementId;
        var name = Name + (dependent ? " - Dependent " : " Copy ");
        var i = 1;
        while (Document.NameClashes(copy, name + i))
        {
            i++;
        }

        copy.SetNameUnchecked(name + i);
        Document.Add(copy);
        if (duplicateOption == ViewDuplicateOption.WithDetailing)
        {
            var owned = new FilteredElementCollector(Document).Where(e => e.OwnerViewId == Id).Select(e => e.Id).ToList();
            ElementTransformUtils.CopyElements(this, owned, copy, null, new CopyPasteOptions());
        }

        return copy.Id;
    }

    public View CreateViewTemplate()
    {
        var template = (View)CopyFor(Document);
        template.IsTemplate = true;
        template.LevelId = ElementId.InvalidElementId;
        template.SetNameUnchecked(Document.UniqueName(template, Name));
        return Document.Add(template);
    }

    /// <summary>
    /// A template controls the view scale.
    /// </summary>
    public IList<ElementId> GetTemplateParameterIds()
    {
        return new List<ElementId> { new ElementId(BuiltInParameter.VIEW_SCALE) };
    }

    public void SetNonControlledTemplateParameterIds(ICollection<ElementId> newSet)
    {
        _nonControlledTemplateParameterIds = newSet.ToList();
    }

    internal override bool SharesNamesWith(Element other)
    {
        return other is View view && view is not ViewSheet && view.ViewType == ViewType && view.IsTemplate == IsTemplate;
    }

    internal override IEnumerable<Parameter> BoundParameters()
    {
        foreach (var parameter in base.BoundParameters())
        {
            yield return parameter;
        }

        // A view's detail number is that of the viewport that shows it.
        yield return new Parameter("Detail Number", BuiltInParameter.VIEWER_DETAIL_NUMBER, typeof(string),
            () => PlacingViewport?.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString() ?? string.Empty,
            PlacingViewport == null ? null : v => PlacingViewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set((string)v));
        if (GenLevel != null)
        {
            yield return new Parameter("Associated Level", BuiltInParameter.PLAN_VIEW_LEVEL, typeof(string), () => GenLevel.Name, null);
        }
    }

    internal override Element CopyFor(Document target)
    {
        var copy = (View)base.CopyFor(target);
        copy._crop = new BoundingBoxXYZ { Min = _crop.Min, Max = _crop.Max, Transform = _crop.Transform };
        copy._nonControlledTemplateParameterIds = _nonControlledTemplateParameterIds.ToList();
        return copy;
    }

    private Viewport PlacingViewport => Document == null ? null : new FilteredElementCollector(Document).OfClass(typeof(Viewport)).Cast<Viewport>().FirstOrDefault(v => v.ViewId == Id);

    internal void TransformCrop(Transform transform)
    {
        _crop.Transform = transform.Multiply(_crop.Transform);
        if (_cropShape != null)
        {
            var shape = new CurveLoop();
            foreach (var curve in _cropShape)
            {
                shape.Append(Line.CreateBound(transform.OfPoint(curve.GetEndPoint(0)), transform.OfPoint(curve.GetEndPoint(1))));
            }

            _cropShape = shape;
        }
    }

    /// <summary>
    /// The crop shape in model coordinates: the shape set, else the crop box's rectangle.
    /// </summary>
    internal IList<CurveLoop> GetCropShape()
    {
        if (_cropShape != null)
        {
            return new List<CurveLoop> { _cropShape };
        }

        var (min, max) = (_crop.Min, _crop.Max);
        if (max.X - min.X <= 0 || max.Y - min.Y <= 0)
        {
            return new List<CurveLoop>();
        }

        var corners = new[] { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) }
            .Select(_crop.Transform.OfPoint).ToList();
        var loop = new CurveLoop();
        for (var i = 0; i < 4; i++)
        {
            loop.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
        }

        return new List<CurveLoop> { loop };
    }

    /// <summary>
    /// The crop box becomes the smallest box around the shape. A rectangle in the view's axes is
    /// kept as the crop box alone.
    /// </summary>
    internal void SetCropShape(CurveLoop boundary)
    {
        var toView = _crop.Transform.Inverse;
        var ends = boundary.Select(c => (toView.OfPoint(c.GetEndPoint(0)), toView.OfPoint(c.GetEndPoint(1)))).ToList();
        var points = ends.Select(e => e.Item1).ToList();
        _crop.Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), _crop.Min.Z);
        _crop.Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), _crop.Max.Z);
        var rectangle = ends.Count == 4 && ends.All(e => Math.Abs(e.Item1.X - e.Item2.X) < 1e-9 || Math.Abs(e.Item1.Y - e.Item2.Y) < 1e-9);
        _cropShape = rectangle ? null : boundary;
    }

    internal static T Create<T>(Document document, T view, string name) where T : View
    {
        view.SetNameUnchecked(document.UniqueName(view, name));
        return document.Add(view);
    }
}

public class ViewCropRegionShapeManager
{
    private readonly View _view;

    internal ViewCropRegionShapeManager(View view)
    {
        _view = view;
    }

    public IList<CurveLoop> GetCropShape() => _view.GetCropShape();

    public void SetCropShape(CurveLoop boundary)
    {
        _view.SetCropShape(boundary);
    }
}

public class ViewPlan : View
{
    private ViewPlan(ViewType viewType) : base(viewType, BuiltInCategory.OST_Views)
    {
    }

    /// <summary>
    /// The plan takes its view type from the family type and its default template, and is named
    /// after the level.
    /// </summary>
    public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
    {
        if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type || document.GetElement(levelId) is not Level level)
        {
            throw new Exceptions.ArgumentException("The view family type or the level is not valid.");
        }

        var plan = Create(document, new ViewPlan(type.PlanViewType) { TypeId = type.Id, LevelId = level.Id }, level.Name);
        plan.ViewTemplateId = type.DefaultTemplateId;
        plan.AddParameter("Title on Sheet", string.Empty, BuiltInParameter.VIEW_DESCRIPTION);
        return plan;
    }
}

public class ViewSheet : View
{
    private string _sheetNumber;

    private ViewSheet() : base(ViewType.DrawingSheet, BuiltInCategory.OST_Sheets)
    {
    }

    /// <summary>
    /// Sheet numbers are unique in a document.
    /// </summary>
    public string SheetNumber
    {
        get => _sheetNumber;
        set
        {
            if (value != _sheetNumber && new FilteredElementCollector(Document).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Any(s => s.SheetNumber == value))
            {
                throw new Exceptions.ArgumentException("Sheet number \"" + value + "\" is already in use.");
            }

            _sheetNumber = value;
        }
    }

    internal override bool CanBeCropped => false;

    /// <summary>
    /// Places an instance of the title block type on the new sheet, at the origin, unless the id
    /// is InvalidElementId.
    /// </summary>
    public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
    {
        var sheet = Create(document, new ViewSheet(), "Unnamed");
        var number = new FilteredElementCollector(document).OfClass(typeof(ViewSheet)).Count();
        while (new FilteredElementCollector(document).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Any(s => s.SheetNumber == number.ToString()))
        {
            number++;
        }

        sheet.SheetNumber = number.ToString();
        if (titleBlockTypeId != ElementId.InvalidElementId)
        {
            var symbol = document.GetElement(titleBlockTypeId) as FamilySymbol
                ?? throw new Exceptions.ArgumentException("The title block type is not valid.");
            document.Add(new FamilyInstance(symbol, new XYZ()) { OwnerViewId = sheet.Id });
        }

        return sheet;
    }

    public ISet<ElementId> GetAllPlacedViews()
    {
        return new FilteredElementCollector(Document).OfClass(typeof(Viewport)).Cast<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId).ToHashSet();
    }

    internal override bool SharesNamesWith(Element other) => false;
}

/// <summary>
/// The label sits at the box's lower left corner plus LabelOffset, LabelLineLength wide. A
/// viewport whose type has "Show Title" 0 has no label.
/// </summary>
public class Viewport : Element
{
    private const double LabelHeight = 1.0 / 48;
    private XYZ _boxCenter;

    private Viewport() : base(BuiltInCategory.INVALID)
    {
    }

    public ElementId SheetId { get; private set; }
    public ElementId ViewId { get; set; }
    public XYZ LabelOffset { get; set; } = new XYZ();
    public double LabelLineLength { get; set; }
    public ViewportPositioning ViewportPositioning { get; set; }

    /// <summary>
    /// A view can be placed on one sheet only. The viewport takes the first viewport type and the
    /// sheet's next free detail number.
    /// </summary>
    public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
    {
        var viewports = new FilteredElementCollector(document).OfClass(typeof(Viewport)).Cast<Viewport>().ToList();
        if (viewports.Any(v => v.ViewId == viewId))
        {
            throw new Exceptions.ArgumentException("The view is already placed on a sheet.");
        }

        var number = 1;
        while (viewports.Any(v => v.SheetId == viewSheetId && v.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString() == number.ToString()))
        {
            number++;
        }

        var type = new FilteredElementCollector(document).OfClass(typeof(ElementType)).Cast<ElementType>().FirstOrDefault(t => t.FamilyName == "Viewport");
        var viewport = document.Add(new Viewport
        {
            SheetId = viewSheetId,
            ViewId = viewId,
            OwnerViewId = viewSheetId,
            TypeId = type?.Id ?? ElementId.InvalidElementId,
            _boxCenter = point,
        });
        viewport.AddParameter("Detail Number", number.ToString(), BuiltInParameter.VIEWPORT_DETAIL_NUMBER);
        viewport.LabelLineLength = viewport.GetBoxOutline().MaximumPoint.X - viewport.GetBoxOutline().MinimumPoint.X;
        return viewport;
    }

    public XYZ GetBoxCenter() => _boxCenter;

    public Outline GetBoxOutline()
    {
        var outline = ((View)Document.GetElement(ViewId)).Outline;
        var half = new XYZ((outline.Max.U - outline.Min.U) / 2, (outline.Max.V - outline.Min.V) / 2, 0);
        return new Outline(_boxCenter - half, _boxCenter + half);
    }

    public Outline GetLabelOutline()
    {
        if (!ShowsLabel)
        {
            throw new Exceptions.InternalException("The viewport has no label.");
        }

        var min = GetBoxOutline().MinimumPoint + LabelOffset;
        return new Outline(min, min + new XYZ(LabelLineLength, LabelHeight, 0));
    }

    public override BoundingBoxXYZ get_BoundingBox(View view)
    {
        var (box, label) = (GetBoxOutline(), ShowsLabel ? GetLabelOutline() : GetBoxOutline());
        return new BoundingBoxXYZ
        {
            Min = new XYZ(Math.Min(box.MinimumPoint.X, label.MinimumPoint.X), Math.Min(box.MinimumPoint.Y, label.MinimumPoint.Y), box.MinimumPoint.Z),
            Max = new XYZ(Math.Max(box.MaximumPoint.X, label.MaximumPoint.X), Math.Max(box.MaximumPoint.Y, label.MaximumPoint.Y), box.MaximumPoint.Z),
        };
    }

    private bool ShowsLabel => (Document.GetElement(TypeId)?.GetParameters("Show Title").FirstOrDefault()?.AsInteger() ?? 1) != 0;
}
