/*
 * Holds one project setup run: the source and target Revit files, the sheets to build, and maps
 * from source elements (viewport title types, area plan view types, levels) to their target
 * counterparts, stored in LiteDB with the live Revit objects left out. FromConfig builds an
 * instance from a configuration, and ConfigureDocs must then bind SourceDoc and TargetDoc before
 * any method that reads them. LoadFamiliesAndLevels and CreateViewFamilyTypes fill the maps and
 * the four view type ids, which CreateProjectSetupViewPlans or CreateProjectSetupViewPlansForCopy
 * turn into planned target views. CreateSheets or CopyCreateSheets and CreateViews then build
 * them, reporting progress through Toolbar.ProjectSetupStateBox. Methods that change TargetDoc
 * need an open Revit transaction.
 */
using Autodesk.Revit.DB;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using GaltaTo.Toolbar.Helpers;
using static GaltaTo.Toolbar.Toolbar;

namespace GaltaTo.Toolbar.Models
{
    public class ProjectSetupInstance
    {
        /// <summary>
        /// LiteDB document key. GetLatest picks the record with the greatest ObjectId, whose
        /// leading part is a creation timestamp.
        /// </summary>
        [BsonId]
        public ObjectId ProjectSetupInstanceId { get; set; }
        public string TargetRevitFile { get; set; }
        public string SourceRevitFile { get; set; }
        /// <summary>
        /// Copied into every ViewportTitleFamilyMap, ViewTypeFamilyMap and matched LevelMap this
        /// instance produces.
        /// </summary>
        public string ProjectFingerprint { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// ElementId values of the target's link types, kept as strings and turned back with
        /// ElementId.Parse in UnloadSourceModels and ReloadSourceModels. FromConfig assigns the
        /// configuration's list object itself, so both refer to one list.
        /// </summary>
        public List<string> LoadedRevitLinkTypes { get; set; }
        public List<ProjectSetupSheet> ProjectSetupSheets { get; set; }
        public List<ViewportTitleFamilyMap> ViewportTitleFamilyMaps { get; set; }
        public List<ViewTypeFamilyMap> ViewTypeFamilyMaps { get; set; }
        public List<LevelMap> LevelMaps { get; set; }
        /// <summary>
        /// The only list given an empty value at construction; the other lists stay null until
        /// FromConfig or a Load method assigns them.
        /// </summary>
        public List<ParentViewMap> MappedParentViews { get; set; } = new List<ParentViewMap>();

        /// <summary>
        /// ElementId strings for the plan view family types in TargetDoc. CreateViewFamilyTypes
        /// fills them, and the CreateProjectSetupViewPlans methods copy them into each planned
        /// view's PlanTypeId.
        /// </summary>
        public string AreaPlanViewFamilyTypeId { get; set; }
        public string FloorPlanViewFamilyTypeId { get; set; }
        public string ReflectedCeilingPlanViewFamilyTypeId { get; set; }
        public string StructuralPlanViewFamilyTypeId { get; set; }

        /// <summary>
        /// Set by ConfigureDocs when source and target are the same file.
        /// LoadViewportTitleElementTypes and CopyRoomTagFamilies then skip copying between
        /// documents.
        /// </summary>
        public bool IsInternal { get; set; }
        public bool LoadRoomTagFamilies { get; set; }
        public bool CopyFromLinkedModel { get; set; }
        public bool LinkedModelIsTranslated { get; set; }

        /// <summary>
        /// Live Revit objects are not persisted. On an instance read back from the database they
        /// stay null until ConfigureDocs runs.
        /// </summary>
        [BsonIgnore]
        public Document SourceDoc { get; set; }
        [BsonIgnore]
        public Document TargetDoc { get; set; }
        [BsonIgnore]
        public RevitLinkType RevitLinkInstanceType { get; set; }
        [BsonIgnore]
        public bool SameDoc => TargetRevitFile == SourceRevitFile;

        /// <summary>
        /// Builds one ProjectSetupSheet per configuration sheet, each with a SourceViewSheet
        /// holding only the name, number and element id; LoadSourceData fills the rest later.
        /// IsInternal, CopyFromLinkedModel and the view type ids keep their defaults and are set by
        /// later steps.
        /// </summary>
        public static ProjectSetupInstance FromConfig(ProjectSetupConfiguration config)
        {
            var projectSetupSheets = new List<ProjectSetupSheet>();
            foreach (var configurationSheet in config.ConfigurationSheets)
            {
                var svs = new SourceViewSheet()
                {
                    Name = configurationSheet.SourceViewSheetName,
                    SheetNumber = configurationSheet.SourceViewSheetNumber,
                    ElementId = configurationSheet.SourceViewSheetElementId,
                };
                var projectSetupSheet = new ProjectSetupSheet()
                {
                    TradeName = configurationSheet.TradeName,
                    Abbreviation = configurationSheet.Abbreviation,
                    FloorPlanViewTemplate = configurationSheet.FloorPlanViewTemplate,
                    ReflectedCeilingPlanViewTemplate = configurationSheet.ReflectedCeilingPlanViewTemplate,
                    StructuralPlanViewTemplate = configurationSheet.StructuralPlanViewTemplate,
                    FloorPlan = configurationSheet.FloorPlan,
                    ReflectedCeilingPlan = configurationSheet.ReflectedCeilingPlan,
                    StructuralPlan = configurationSheet.StructuralPlan,
                    HideFloorPlanViewTitle = configurationSheet.HideFloorPlanViewTitle,
                    HideReflectedCeilingPlanViewTitle = configurationSheet.HideReflectedCeilingPlanViewTitle,
                    HideStructuralPlanViewTitle = configurationSheet.HideStructuralPlanViewTitle,
                    SourceViewSheet = svs,
                    SourceViewSheetElementId = svs.ElementId,
                };
                projectSetupSheets.Add(projectSetupSheet);
            }

            return new ProjectSetupInstance()
            {
                TargetRevitFile = config.TargetRevitFile,
                SourceRevitFile = config.SourceRevitFile,
                ProjectFingerprint = config.ProjectFingerprint,
                LoadedRevitLinkTypes = config.LoadedRevitLinkTypes,
                ProjectSetupSheets = projectSetupSheets,
                LinkedModelIsTranslated = config.LinkedModelIsTranslated,
            };
        }

        public ProjectSetupInstance()
        {
            // Local time of construction.
            CreatedAt = DateTime.Now;
        }

        
        /// <summary>
        /// Finds each sheet's source ViewSheet in SourceDoc by sheet number and copies its title
        /// block into TargetDoc. First throws when SourceDoc has no sheet with that number; with
        /// duplicate numbers, the first match is used.
        /// </summary>
        public void CopyTitleBlocks()
        {
            foreach (var sheet in ProjectSetupSheets)
            {
                var srcSheet = new FilteredElementCollector(SourceDoc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().First(vs => vs.SheetNumber == sheet.SourceViewSheet.SheetNumber);
                sheet.SourceViewSheet.CopySourceTitleblock(SourceDoc, TargetDoc, srcSheet);
            }
        }

        /// <summary>
        /// Unloads every listed link type that is currently loaded in TargetDoc. The IsLoaded check
        /// makes a second call do nothing. An empty list returns at once.
        /// </summary>
        public void UnloadSourceModels()
        {
            if (!LoadedRevitLinkTypes.Any())
                return;
            foreach (var rltId in LoadedRevitLinkTypes)
            {
                var typeId = ElementId.Parse(rltId);
              if (RevitLinkType.IsLoaded(TargetDoc, typeId))
              {
                  var linkType = TargetDoc.GetElement(typeId) as RevitLinkType;
                  // The null argument supplies no callback for saving shared coordinates while
                  // unloading.
                  linkType.Unload(null);
              }
            }
        }

        /// <summary>
        /// Loads the listed link types back into TargetDoc. Link types already loaded are skipped.
        /// </summary>
        public void ReloadSourceModels()
        {
            if (!LoadedRevitLinkTypes.Any())
                return;
            
            foreach (var rltId in LoadedRevitLinkTypes)
            {
                var typeId = ElementId.Parse(rltId);
                if (RevitLinkType.IsLoaded(TargetDoc, typeId))
                    continue;
                
                var linkType = TargetDoc.GetElement(typeId) as RevitLinkType;
                linkType.Load();
            }
        }

        public void CreateViews()
        {
            // Total number of planned target views across all sheets, used as the progress
            // denominator. When it is 0 the loops below never run, so the division is never
            // reached.
            var max = ProjectSetupSheets.Select(pss => pss.SourceViewSheet).SelectMany(svs => svs.SourceViewPlans).SelectMany(svp => svp.ProjectSetupViewPlans).ToList().Count();
            var cnt = 0;
            foreach (var sheet in ProjectSetupSheets)
            {
                foreach (var sourceViewPlan in sheet.SourceViewSheet.SourceViewPlans)
                {
                    foreach (var psv in sourceViewPlan.ProjectSetupViewPlans)
                    {
                        // The planned view builds itself in TargetDoc and returns its name for the
                        // progress header. This instance is passed along so the view can read the
                        // shared maps and ids.
                        var planName = psv.Create(sourceViewPlan, sheet, TargetDoc, CopyFromLinkedModel, this);
                        cnt++;
                        var hdr = "Creating view: " + planName;
                        // Maps completed views onto 10–95 percent with integer division. For max =
                        // 4, the first view gives 1*85/4 + 10 = 31 and the fourth gives 4*85/4 +
                        // 10 = 95.
                        var progress = cnt * 85 / max + 10;
                        Toolbar.ProjectSetupStateBox.UpdateProgress(hdr, progress);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Viewport type named "GaltaTo - No Title" and creates it when it is missing.
        /// Creating it changes TargetDoc, so this needs an open transaction.
        /// </summary>
        public ElementId GetBlankViewportTitleElementType()
        {
            try
            {
                // First throws InvalidOperationException when no such type exists, and the catch
                // below creates it. A later call then finds the type by name and returns it
                // without copying again.
                var targetFamily = new FilteredElementCollector(TargetDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                    .Where(vp => vp.FamilyName == "Viewport")
                    .Where(et => et.Name == "GaltaTo - No Title")
                    .First();
                return targetFamily.Id;
            }
            catch (InvalidOperationException e)
            {
                // Takes the first Viewport type already in TargetDoc as a template. If TargetDoc
                // has none, this First throws from inside the catch and the exception leaves the
                // method.
                var sourceFamily = new FilteredElementCollector(TargetDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                    .Where(vp => vp.FamilyName == "Viewport")
                    .ToList()
                    .First();
                var copiedIds = new List<ElementId>();
                copiedIds.Add(sourceFamily.Id);
                var copyPasteOptions = new CopyPasteOptions();
                copyPasteOptions.SetDuplicateTypeNamesHandler(new DupeNameHandler());
                // Copies within TargetDoc, so the result is a second Viewport type.
                // DupeNameHandler is passed as the duplicate-name handler, and the copy is renamed
                // on the next lines.
                var targetFamilyId = ElementTransformUtils.CopyElements(TargetDoc, copiedIds, TargetDoc, null, copyPasteOptions).First();
                var targetFamily = TargetDoc.GetElement(targetFamilyId) as ElementType;
                targetFamily.Name = "GaltaTo - No Title";
                var showTitleParams = targetFamily.GetParameters("Show Title");
                if (showTitleParams.Any())
                {
                    var showTitleParam = showTitleParams.First();
                    // Only the first "Show Title" parameter is set. A type without that parameter
                    // keeps its copied setting.
                    showTitleParam.Set(0);
                }

                return targetFamilyId;
            }
        }

        /// <summary>
        /// Rebuilds ViewportTitleFamilyMaps from scratch on each call. It records each type's
        /// original "Show Title" integer in map.ShowTitle and changes a value of 2 to 1 on the
        /// target type; ResetShowTitleProperties later puts 2 back.
        /// </summary>
        public void LoadViewportTitleElementTypes()
        {
            ViewportTitleFamilyMaps = new List<ViewportTitleFamilyMap>();
            if (IsInternal)
            {
                // In the same-document case no copy is made. Each Viewport type maps to itself,
                // and the value 2 is changed to 1 directly on it.
                var internalVpFamilies = new FilteredElementCollector(SourceDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                    .Where(vp => vp.FamilyName == "Viewport").ToList();

                foreach (var sourceFamily in internalVpFamilies)
                {
                    var map = new ViewportTitleFamilyMap();
                    map.ProjectFingerprint = ProjectFingerprint;
                    map.SourceFamilyId = sourceFamily.Id.ToString();
                    map.TargetFamilyId = sourceFamily.Id.ToString();
                    map.SourceFamilyName = sourceFamily.Name;
                    var showTitleParams = sourceFamily.GetParameters("Show Title");
                    if (showTitleParams.Any())
                    {
                        var showTitleParam = showTitleParams.First();
                        map.ShowTitle = showTitleParam.AsInteger();
                        if (showTitleParam.AsInteger() == 2)
                        {
                            showTitleParam.Set(1);
                        }
                    }
                    ViewportTitleFamilyMaps.Add(map);
                }
                return;
            }

            // Cross-document case. The target list is read once before the loop, so types copied
            // or renamed during the loop are not seen by later name checks in it.
            var sourceVpFamilies = new FilteredElementCollector(SourceDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                .Where(vp => vp.FamilyName == "Viewport")
                .ToList();

            var targetVpFamilies = new FilteredElementCollector(TargetDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                .Where(vp => vp.FamilyName == "Viewport")
                .ToList();

            foreach (var sourceFamily in sourceVpFamilies)
            {
                var map = new ViewportTitleFamilyMap();
                map.ProjectFingerprint = ProjectFingerprint;
                map.SourceFamilyId = sourceFamily.Id.ToString();
                // In this branch the recorded name carries the " (Imported)" suffix, unlike the
                // internal branch above, which records the bare name.
                map.SourceFamilyName = sourceFamily.Name + " (Imported)";
                // Reuses a type imported on an earlier run. For a source type "Title A", the
                // target type "Title A (Imported)" is mapped and nothing is copied.
                if (targetVpFamilies.Select(x => x.Name).Contains(sourceFamily.Name + " (Imported)"))
                {
                    var existingTargetFamilyType = targetVpFamilies.First(x => x.Name == (sourceFamily.Name + " (Imported)"));
                    map.TargetFamilyId = existingTargetFamilyType.Id.ToString();
                    var showTitleParams = existingTargetFamilyType.GetParameters("Show Title");
                    if (showTitleParams.Any())
                    {
                        var showTitleParam = showTitleParams.First();
                        map.ShowTitle = showTitleParam.AsInteger();
                        if (showTitleParam.AsInteger() == 2)
                        {
                            showTitleParam.Set(1);
                        }
                    }
                    ViewportTitleFamilyMaps.Add(map);
                }
                else
                {
                    if (targetVpFamilies.Select(x => x.Name).Contains(sourceFamily.Name))
                    {
                        var targetFamilyWithSameName = targetVpFamilies.First(x => x.Name == sourceFamily.Name);
                        // Moves a target type with the same name aside, so "Title A" in the target
                        // becomes "Title A (Original)" before the source "Title A" is copied in.
                        targetFamilyWithSameName.Name = targetFamilyWithSameName.Name + " (Original)";
                    }
                    var copiedIds = new List<ElementId>();
                    copiedIds.Add(sourceFamily.Id);
                    var copyPasteOptions = new CopyPasteOptions();
                    copyPasteOptions.SetDuplicateTypeNamesHandler(new DupeNameHandler());
                    var targetFamilyId = ElementTransformUtils.CopyElements(SourceDoc, copiedIds, TargetDoc, null, copyPasteOptions).First();
                    var targetFamily = TargetDoc.GetElement(targetFamilyId) as ElementType;
                    // Appends the suffix to the copy's current name, so a second run finds it
                    // through the reuse branch above.
                    targetFamily.Name = targetFamily.Name + " (Imported)";
                    var showTitleParams = targetFamily.GetParameters("Show Title");
                    if (showTitleParams.Any())
                    {
                        var showTitleParam = showTitleParams.First();
                        map.ShowTitle = showTitleParam.AsInteger();
                        if (showTitleParam.AsInteger() == 2)
                        {
                            showTitleParam.Set(1);
                        }
                    }
                    map.TargetFamilyId = targetFamilyId.ToString();
                    ViewportTitleFamilyMaps.Add(map);
                }
            }
        }

        /// <summary>
        /// Maps every "Area Plan" view family type in SourceDoc to TargetDoc. An existing target
        /// type with the exact same name is reused; otherwise the source type is copied.
        /// CreateProjectSetupViewPlansForCopy reads these maps by SourceFamilyId.
        /// </summary>
        public void LoadViewFamilyTypes()
        {
            ViewTypeFamilyMaps = new List<ViewTypeFamilyMap>();

            var sourceViewTypes = new FilteredElementCollector(SourceDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                .Where(vt => vt.FamilyName == "Area Plan")
                .ToList();

            var targetViewTypes = new FilteredElementCollector(TargetDoc).OfClass(typeof(ElementType)).Cast<ElementType>()
                .Where(vt => vt.FamilyName == "Area Plan")
                .ToList();
            
            foreach (var sourceViewType in sourceViewTypes)
            {
                var map = new ViewTypeFamilyMap()
                {
                    ProjectFingerprint = ProjectFingerprint,
                    SourceFamilyId = sourceViewType.Id.ToString(),
                    SourceTypeName = sourceViewType.Name
                };
                // When several target types share the name, the first is used.
                var targetFamilyWithSameNameList = targetViewTypes.Where(x => x.Name == sourceViewType.Name).ToList();
                if (targetFamilyWithSameNameList.Any())
                {
                    map.TargetFamilyId = targetFamilyWithSameNameList.First().Id.ToString();
                    ViewTypeFamilyMaps.Add(map);
                    continue;
                }

                var srcVfts = new List<ElementId>();
                srcVfts.Add(sourceViewType.Id);
                var copyPasteOptions = new CopyPasteOptions();
                copyPasteOptions.SetDuplicateTypeNamesHandler(new DupeNameHandler());
                var targetVtId = ElementTransformUtils.CopyElements(SourceDoc, srcVfts, TargetDoc, null, copyPasteOptions).First();
                map.TargetFamilyId = targetVtId.ToString();
                ViewTypeFamilyMaps.Add(map);
            }
        }

        /// <summary>
        /// Puts "Show Title" back to 2 on every mapped target type whose recorded original value
        /// was 2, undoing the change to 1 made while loading. ViewportTitleFamilyMaps must already
        /// be filled by LoadViewportTitleElementTypes.
        /// </summary>
        public void ResetShowTitleProperties()
        {
            foreach (var map in ViewportTitleFamilyMaps)
            {
                if (map.ShowTitle == 2)
                {
                    var targetId = ElementId.Parse(map.TargetFamilyId);
                    var targetVp = TargetDoc.GetElement(targetId) as ElementType;
                    var showTitleParams = targetVp.GetParameters("Show Title");
                    if (showTitleParams.Any())
                    {
                        var showTitleParam = showTitleParams.First();
                        showTitleParam.Set(2);
                    }
                }
            }
        }

        /// <summary>
        /// Produces LevelMaps from source level to target level, matched by name. It is skipped
        /// when both are the same document, and then LevelMaps keeps its previous value.
        /// </summary>
        public void DuplicateLevels()
        {
            if (SourceDoc.Equals(TargetDoc))
            {
                return;
            }
            
            // Loads current target RVT Levels 
            var targetLevels = new FilteredElementCollector(TargetDoc).OfClass(typeof(Level)).Cast<Level>().ToList();
            
            // Loads source RVT Levels 
            var sourceLevels = new FilteredElementCollector(SourceDoc).OfClass(typeof(Level)).Cast<Level>().ToList();
            // The list is replaced only after the same-document check, so each cross-document run
            // starts from an empty map.
            LevelMaps = new List<LevelMap>();
            
            foreach (var level in sourceLevels)
            {
                // Map to the existing target level if one with the same name is found
                if (targetLevels.Any(x => x.Name == level.Name))
                {
                    // With duplicate level names in the target, the first match is used.
                    var tarLevel = targetLevels.First(l => l.Name == level.Name);
                    var tarMap = new LevelMap()
                    {
                        SourceLevelId = level.Id.ToString(),
                        SourceLevelName = level.Name,
                        TargetLevelId = tarLevel.Id.ToString(),
                        TargetLevelName = tarLevel.Name,
                        ProjectFingerprint = ProjectFingerprint
                    };
                    LevelMaps.Add(tarMap);
                    continue;
                }
                
                // Create new levels and make same.
                // We need levels in targetDoc named same as sourceDoc
                var newLevel = Level.Create(TargetDoc, level.Elevation);
                newLevel.Name = level.Name;
                var newMap = new LevelMap()
                {
                    SourceLevelId = level.Id.ToString(),
                    SourceLevelName = level.Name,
                    TargetLevelId = newLevel.Id.ToString(),
                    TargetLevelName = newLevel.Name
                };
                LevelMaps.Add(newMap);
            }
        }

        
        /// <summary>
        /// Plans exactly one target view per source plan, matching the source plan's own view type:
        /// floor, ceiling or area. Any other view type gets an empty list and no view. Floor and
        /// ceiling use the ids from CreateViewFamilyTypes. Area plans take the target type mapped
        /// by LoadViewFamilyTypes, and First throws when no map has the source plan's view type id.
        /// </summary>
        public void CreateProjectSetupViewPlansForCopy()
        {
            foreach (var sheet in ProjectSetupSheets)
            {
                foreach (var sourceViewPlan in sheet.SourceViewSheet.SourceViewPlans)
                {
                    sourceViewPlan.ProjectSetupViewPlans = new List<ProjectSetupViewPlan>();
                    if (sourceViewPlan.ViewType == ViewType.FloorPlan)
                    {
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = FloorPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.FloorPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                    }

                    if (sourceViewPlan.ViewType == ViewType.CeilingPlan)
                    {
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = ReflectedCeilingPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.ReflectedCeilingPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                    }

                    if (sourceViewPlan.ViewType == ViewType.AreaPlan)
                    {
                        var targetViewFamilyTypeId = ViewTypeFamilyMaps.First(x=>x.SourceFamilyId==sourceViewPlan.ViewTypeFamilyId).TargetFamilyId;
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = targetViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.AreaPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Plans target views per source plan from the sheet's flags, choosing in this priority:
        /// AreaPlan, then StructuralPlan, then a name containing "site" or "roof" (any case, as a
        /// substring, so "Roofing" matches), then ceiling and floor plans. Each of the first three
        /// adds one view and skips the rest.
        /// </summary>
        public void CreateProjectSetupViewPlans()
        {
            foreach (var sheet in ProjectSetupSheets)
            {
                foreach (var sourceViewPlan in sheet.SourceViewSheet.SourceViewPlans)
                {
                    sourceViewPlan.ProjectSetupViewPlans = new List<ProjectSetupViewPlan>();
                    if (sheet.AreaPlan)
                    {
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = AreaPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.AreaPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                                HideViweportTitle = sheet.HideAreaPlanViewTitle,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                        continue;
                    }
                    if (sheet.StructuralPlan)
                    {
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = StructuralPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.StructuralPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                                HideViweportTitle = sheet.HideStructuralPlanViewTitle,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                        continue;
                    }

                    if (sourceViewPlan.Name.ToLower().Contains("site") || sourceViewPlan.Name.ToLower().Contains("roof"))
                    {
                        // Site and roof plans always become floor plans, whatever the sheet's
                        // FloorPlan flag.
                        var projectSetupViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = FloorPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.FloorPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                            };
                        // Site/roof plans hide the view title when either the floor or ceiling plan row of the sheet hides it.
                        if (sheet.HideFloorPlanViewTitle || sheet.HideReflectedCeilingPlanViewTitle)
                        {
                            projectSetupViewPlan.HideViweportTitle = true;
                        }
                        sourceViewPlan.ProjectSetupViewPlans.Add(projectSetupViewPlan);
                        continue;
                    }

                    if (sheet.ReflectedCeilingPlan)
                    {
                        var reflectedCeilingPlanViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = ReflectedCeilingPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.ReflectedCeilingPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                                HideViweportTitle = sheet.HideReflectedCeilingPlanViewTitle,
                            };
                        // When a sheet gets both plans from one source, the ceiling plan's detail
                        // number is prefixed so the two differ. Source detail "3" gives ceiling
                        // "103" and floor "3". The ceiling plan is added to the list first.
                        if (sheet.FloorPlan)
                        {
                            reflectedCeilingPlanViewPlan.DetailNumber = "10" + sourceViewPlan.DetailNumber;
                        }
                        sourceViewPlan.ProjectSetupViewPlans.Add(reflectedCeilingPlanViewPlan);
                    }

                    // If none of the flags is set, the source plan ends with an empty list and
                    // produces no view.
                    if (sheet.FloorPlan)
                    {
                        var floorPlanViewPlan =
                            new ProjectSetupViewPlan()
                            {
                                PlanTypeId = FloorPlanViewFamilyTypeId,
                                ViewPlanType = ViewPlanTypes.FloorPlan,
                                DetailNumber = sourceViewPlan.DetailNumber,
                                HideViweportTitle = sheet.HideFloorPlanViewTitle,
                            };
                        sourceViewPlan.ProjectSetupViewPlans.Add(floorPlanViewPlan);
                    }
                }
            }
        }

        /// <summary>
        /// Creates each target sheet in TargetDoc and reports its number and name, without a
        /// percentage, through the progress box.
        /// </summary>
        public void CreateSheets()
        {
            foreach (var projectSetupSheet in ProjectSetupSheets)
            {
                var (sheetNumber, sheetName) = projectSetupSheet.CreateSheet(TargetDoc);

                Toolbar.ProjectSetupStateBox.UpdateProgress($"Creating sheet: {sheetNumber} | {sheetName}");
            }
        }
        
        public void CopyCreateSheets()
        {
            foreach (var projectSetupSheet in ProjectSetupSheets)
            {
                var (sheetNumber, sheetName) =  projectSetupSheet.CopyCreateSheet(TargetDoc);
                Toolbar.ProjectSetupStateBox.UpdateProgress($"Creating sheet: {sheetNumber} | {sheetName}");
            }
        }

        /// <summary>
        /// Binds the live documents. When both stored paths are equal, TargetDoc also serves as
        /// SourceDoc and IsInternal is set. Otherwise SourceDoc is the document of the link whose
        /// path equals SourceRevitFile, and RevitLinkInstanceType is that link's type in TargetDoc.
        /// </summary>
        public void ConfigureDocs(Document targetDoc)
        {
            IsInternal = false;
            TargetDoc = targetDoc;
            if (SourceRevitFile == TargetRevitFile)
            {
                SourceDoc = targetDoc;
                IsInternal = true;
                return;
            }

            // First throws when no link's document path matches. The lambda reads each link's
            // document, so the links returned must have their documents loaded.
            var sourceLinkDoc = RevitHelpers.LoadLinkedRevitModels(targetDoc).First(l => l.GetLinkDocument().PathName == SourceRevitFile);
            SourceDoc = sourceLinkDoc.GetLinkDocument();
            RevitLinkInstanceType = TargetDoc.GetElement(sourceLinkDoc.GetTypeId()) as RevitLinkType;
        }

        /// <summary>
        /// Runs the loading steps in a fixed order: viewport title types, area plan view types, the
        /// blank title type, room tags, then levels. The blank title type's id is not kept here;
        /// the call only makes sure the type exists.
        /// </summary>
        public void LoadFamiliesAndLevels()
        {
            LoadViewportTitleElementTypes();
            LoadViewFamilyTypes();
            GetBlankViewportTitleElementType();
            CopyRoomTagFamilies();
            DuplicateLevels();
        }

        /// <summary>
        /// Each source sheet loads its own details from SourceDoc, with this instance passed for
        /// shared state.
        /// </summary>
        public void LoadSourceData()
        {
            foreach (var sourceViewSheet in ProjectSetupSheets.Select(p=>p.SourceViewSheet))
            {
                sourceViewSheet.LoadSourceData(SourceDoc, this);
            }
        }


        /// <summary>
        /// Opens the database for this call only and returns the record with the greatest id, which
        /// is the one created last. First throws when the collection is empty.
        /// </summary>
        public static ProjectSetupInstance GetLatest()
        {
            using (var db = new LiteDatabase(DbConn))
            {
                var projectSetupInstanceCollection = db.GetCollection<ProjectSetupInstance>();
                return projectSetupInstanceCollection
                    .Query()
                    .Where(psi => psi.ProjectSetupInstanceId == projectSetupInstanceCollection.Max().AsObjectId)
                    .First();
            }
        }

        /// <summary>
        /// Fills the four view family type ids, preferring existing "GaltaTo ..." types found by
        /// name substring. Only if any id is still empty does it create the template and duplicate
        /// types below.
        /// </summary>
        public void CreateViewFamilyTypes()
        {
            // Name search uses a substring, so a type named "GaltaTo Area Plan 2" also counts.
            // Each id found here replaces any value the property held before.
            var areaFams = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.Name.Contains("GaltaTo Area Plan")).ToList();
            if (areaFams.Any())
            {
                AreaPlanViewFamilyTypeId = areaFams.First().Id.ToString();
            }

            var refFams = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.Name.Contains("GaltaTo Ceiling Plan")).ToList();
            if (refFams.Any())
            {
                ReflectedCeilingPlanViewFamilyTypeId = refFams.First().Id.ToString();
            }
            
            var flrFams = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.Name.Contains("GaltaTo Floor Plan")).ToList();
            if (flrFams.Any())
            {
                FloorPlanViewFamilyTypeId = flrFams.First().Id.ToString();
            }

            var strFams = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.Name.Contains("GaltaTo Structural Plan")).ToList();
            if (strFams.Any())
            {
                StructuralPlanViewFamilyTypeId = strFams.First().Id.ToString();
            }

            // Returns only when all four ids are filled. If any one is missing, all four
            // duplicates below are tried.
            if (!string.IsNullOrEmpty(FloorPlanViewFamilyTypeId) && !string.IsNullOrEmpty(ReflectedCeilingPlanViewFamilyTypeId) && !string.IsNullOrEmpty(AreaPlanViewFamilyTypeId) && !string.IsNullOrEmpty(StructuralPlanViewFamilyTypeId))
                return;

            // The blank template becomes the default template of the new ceiling, floor and area
            // types.
            var tempViewPlan = GetOrCreateBlankViewPlanTemplate();

            var reflectedCeilingViewFamilyType = new FilteredElementCollector(TargetDoc)
                .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.FamilyName.Contains("Ceiling") & x.FamilyName.Contains("Plan")).First();
            try
            {
                // Duplicate throws Revit's ArgumentException when the name is already used. That
                // happens when the type was found above, and then the catch keeps the id found
                // earlier.
                if (reflectedCeilingViewFamilyType.Duplicate("GaltaTo Ceiling Plan") is ViewFamilyType newReflCeiling)
                {
                    newReflCeiling.DefaultTemplateId = tempViewPlan.Id;
                    ReflectedCeilingPlanViewFamilyTypeId = newReflCeiling.Id.ToString();
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                // The base type's own id is used only when the property is still null.
                ReflectedCeilingPlanViewFamilyTypeId ??= reflectedCeilingViewFamilyType.Id.ToString();
            }

            var floorPlanViewFamilyType = new FilteredElementCollector(TargetDoc)
                .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.FamilyName.Contains("Floor") & x.FamilyName.Contains("Plan")).First();
            try
            {
                if (floorPlanViewFamilyType.Duplicate("GaltaTo Floor Plan") is ViewFamilyType newFloor)
                {
                    newFloor.DefaultTemplateId = tempViewPlan.Id;
                    FloorPlanViewFamilyTypeId = newFloor.Id.ToString();
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                FloorPlanViewFamilyTypeId ??= floorPlanViewFamilyType.Id.ToString();
            }

            // The area plan type is duplicated from the first type whose family name contains
            // "Floor".
            var areaViewFamilyType = new FilteredElementCollector(TargetDoc)
                .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.FamilyName.Contains("Floor")).First();
            try
            {
                if (areaViewFamilyType.Duplicate("GaltaTo Area Plan") is ViewFamilyType newArea)
                {
                    newArea.DefaultTemplateId = tempViewPlan.Id;
                    AreaPlanViewFamilyTypeId = newArea.Id.ToString();
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                AreaPlanViewFamilyTypeId ??= areaViewFamilyType.Id.ToString();
            }
            
            var strViewFamilyType = new FilteredElementCollector(TargetDoc)
                .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .Where(x => x.FamilyName.Contains("Structural Plan")).First();
            try
            {
                // Unlike the other three, the structural type gets no default template.
                if (strViewFamilyType.Duplicate("GaltaTo Structural Plan") is ViewFamilyType newStructural)
                {
                    StructuralPlanViewFamilyTypeId = newStructural.Id.ToString();
                }
                else
                {
                    StructuralPlanViewFamilyTypeId = strViewFamilyType.Id.ToString();
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException e)
            {
                StructuralPlanViewFamilyTypeId ??= strViewFamilyType.Id.ToString();
            }
        }

        
        /// <summary>
        /// Used only for the 2019 version. It duplicates the first existing plan template and then
        /// releases every template-controlled parameter, so views under "GaltaTo ViewPlan Template"
        /// keep their own settings. First throws when TargetDoc has no plan template.
        /// </summary>
        public ViewPlan GetOrCreateBlankViewPlanTemplate2019()
        {
            var templates = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(vp => vp.Name == "GaltaTo ViewPlan Template").ToList();

            if (templates.Any())
            {
                return templates.First();
            }
            
            var existingTemplates = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(vp => vp.IsTemplate).ToList();

            var newTemplateId =  existingTemplates.First().Duplicate(ViewDuplicateOption.Duplicate);
            
            var newTemplate = TargetDoc.GetElement(newTemplateId) as ViewPlan;
            newTemplate.Name = "GaltaTo ViewPlan Template";
            var templateParameterIds = newTemplate.GetTemplateParameterIds();

            newTemplate.SetNonControlledTemplateParameterIds(templateParameterIds);
            return newTemplate;
        }
        
        /// <summary>
        /// Returns the "GaltaTo ViewPlan Template", creating it on first use. Both this path and the
        /// 2019 path change TargetDoc.
        /// </summary>
        public ViewPlan GetOrCreateBlankViewPlanTemplate()
        {
            // RevitVersion is the static setting from Toolbar.
            if (RevitVersion == RevitVersionEnum.Nineteen)
            {
                return GetOrCreateBlankViewPlanTemplate2019();
            }
            var templates = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(vp => vp.Name == "GaltaTo ViewPlan Template").ToList();

            if (templates.Any())
            {
                return templates.First();
            }
            var existingTemplates = new FilteredElementCollector(TargetDoc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(vp => vp.IsTemplate).ToList();

            ElementId newTemplateId;
            if (existingTemplates.Any())
            {
                // When a plan template exists, a new template is made from the first one.
                // Otherwise a throwaway floor plan on the first level is created, turned into a
                // template and deleted, so only the template remains.
                newTemplateId = existingTemplates.First().CreateViewTemplate().Id;
            }
            else
            {
                var level = new FilteredElementCollector(TargetDoc)
                    .OfClass(typeof(Level)).Cast<Level>().First();
                var viewFamilyType = new FilteredElementCollector(TargetDoc)
                    .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                    .Where(vft => vft.FamilyName.Contains("Floor Plan")).First();
                var vp = ViewPlan.Create(TargetDoc, viewFamilyType.Id, level.Id);
                newTemplateId = vp.CreateViewTemplate().Id;
                TargetDoc.Delete(vp.Id);
            }

            var newTemplate = TargetDoc.GetElement(newTemplateId) as ViewPlan;
            newTemplate.Name = "GaltaTo ViewPlan Template";
            var templateParameterIds = newTemplate.GetTemplateParameterIds();

            // Marks every parameter the template lists as not controlled, so the template forces
            // no settings on views that use it.
            newTemplate.SetNonControlledTemplateParameterIds(templateParameterIds);
            return newTemplate;
        }

        /// <summary>
        /// Copies room tag types from a separate source document into TargetDoc and suffixes each
        /// copy with " (Imported)". Types are told apart from placed tags by having no Location. A
        /// type is skipped when its suffixed name already exists, so a second run copies nothing
        /// again.
        /// </summary>
        public void CopyRoomTagFamilies()
        {
            if (IsInternal)
                return;
            var sourceRoomTagTypes = new FilteredElementCollector(SourceDoc).OfCategory(BuiltInCategory.OST_RoomTags)
                .Where(e => e.Location == null).ToList();
            
            if (!sourceRoomTagTypes.Any())
                return;

            var targetRoomTagTypes = new FilteredElementCollector(TargetDoc).OfCategory(BuiltInCategory.OST_RoomTags)
                .Where(e => e.Location == null).Select(e => e.Name).ToList();
            
            var copiedIds = sourceRoomTagTypes
                .Where(t => !targetRoomTagTypes.Contains(t.Name + " (Imported)")).Select(t => t.Id).ToList();
            
            if (!copiedIds.Any())
                return;
            var copyPasteOptions = new CopyPasteOptions();
            copyPasteOptions.SetDuplicateTypeNamesHandler(new DupeNameHandler());
            // Copies one id per call, so the single returned id is known to belong to that source
            // type before it is renamed.
            foreach (var copiedId  in copiedIds)
            {
               var cids = new List<ElementId>();
               cids.Add(copiedId);
                    var targetRoomTagId = ElementTransformUtils.CopyElements(SourceDoc, cids , TargetDoc, null, copyPasteOptions).First();
                TargetDoc.GetElement(targetRoomTagId).Name += " (Imported)";
            }
        }


    }
}
