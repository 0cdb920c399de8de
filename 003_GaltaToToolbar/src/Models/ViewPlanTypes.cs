/*
 * Enumerates four plan view kinds: floor, reflected ceiling, area and structural.
 */
namespace GaltaTo.Toolbar.Models;
public enum ViewPlanTypes
{
    FloorPlan,
    ReflectedCeilingPlan,
    AreaPlan,
    StructuralPlan
}
