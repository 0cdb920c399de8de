namespace GaltaTo.Client.Components.TradeSettings
{
    /// <summary>
    /// The plan column a ViewPlanSettingCard shows.
    /// </summary>
    public enum ViewPlanSettingType
    {
        FloorPlan,
        ReflectedCeilingPlan,
        StructuralPlan
    }
}
