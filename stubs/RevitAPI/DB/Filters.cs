// Stand-in for the Revit API, which isn't rebuilt: element collectors and the one parameter filter
// the project's code builds (an ElementParameterFilter on a FilterElementIdRule).
namespace Autodesk.Revit.DB;

/// <summary>
/// Collects the document's elements in id order as they are when the collector is made.
/// </summary>
public class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _elements;

    public FilteredElementCollector(Document document)
    {
        _elements = document.Elements.ToList();
    }

    /// <summary>
    /// Elements of the class or of a class derived from it.
    /// </summary>
    public FilteredElementCollector OfClass(Type type)
    {
        _elements = _elements.Where(type.IsInstanceOfType);
        return this;
    }

    public FilteredElementCollector OfCategory(BuiltInCategory category)
    {
        _elements = _elements.Where(e => e.CategoryId == category);
        return this;
    }

    public FilteredElementCollector WherePasses(ElementParameterFilter filter)
    {
        _elements = _elements.Where(filter.Passes);
        return this;
    }

    public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();

    public IList<Element> ToElements() => _elements.ToList();

    public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ElementParameterFilter
{
    private readonly FilterElementIdRule _rule;

    public ElementParameterFilter(FilterElementIdRule rule)
    {
        _rule = rule;
    }

    internal bool Passes(Element element) => _rule.Passes(element);
}

/// <summary>
/// Compares the number an element's parameter holds (an element id's value or an integer) with
/// the id's value.
/// </summary>
public class FilterElementIdRule
{
    private readonly ParameterValueProvider _valueProvider;
    private readonly ElementId _ruleValue;

    public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericEquals evaluator, ElementId ruleValue)
    {
        _valueProvider = valueProvider;
        _ruleValue = ruleValue;
    }

    internal bool Passes(Element element)
    {
        var value = element.get_Parameter(_valueProvider.Parameter)?.Value;
        return value switch
        {
            ElementId id => id.Value == _ruleValue.Value,
            int number => number == _ruleValue.Value,
            _ => false,
        };
    }
}

public class ParameterValueProvider
{
    public ParameterValueProvider(ElementId parameter)
    {
        Parameter = (BuiltInParameter)parameter.Value;
    }

    internal BuiltInParameter Parameter { get; }
}

public class FilterNumericEquals
{
}
