/*
 * Holds one trade's drawing settings as a LiteDB document keyed by TradeSettingId, and raises
 * PropertyChanged when a stored value actually changes so bound views can follow edits. Each
 * setter compares the new value with its backing field and returns early if they are equal, so
 * repeated assignments raise nothing. The three plan flags are linked: a structural plan excludes
 * both floor and reflected ceiling plans, while those two may be on together. The two Hide…Icon
 * properties are not stored but computed from those flags on every read.
 */
using LiteDB;
using System.ComponentModel;

namespace GaltaTo.Shared.Models
{
    public class TradeSetting : INotifyPropertyChanged
    {
        [BsonId] public ObjectId TradeSettingId { get; set; }

        /// <summary>
        /// The flag setters keep this and HideNonStructuralIcon from both being true; with all
        /// three plan flags off, both are false.
        /// </summary>
        public bool HideStructuralIcon => FloorPlan || ReflectedCeilingPlan;
        public bool HideNonStructuralIcon => StructuralPlan;

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                // Strings compare by ordinal value, so a change of letter case counts as a change
                // and raises an event.
                if (value == _name) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _abbreviation;
        public string Abbreviation
        {
            get => _abbreviation;
            set
            {
                if (value == _abbreviation) return;
                _abbreviation = value;
                OnPropertyChanged(nameof(Abbreviation));
            }
        }

        private string _floorPlanViewTemplate;
        public string FloorPlanViewTemplate
        {
            get => _floorPlanViewTemplate;
            set
            {
                if (value == _floorPlanViewTemplate) return;
                _floorPlanViewTemplate = value;
                OnPropertyChanged(nameof(FloorPlanViewTemplate));
            }
        }

        private string _reflectedCeilingPlanViewTemplate;
        public string ReflectedCeilingPlanViewTemplate
        {
            get => _reflectedCeilingPlanViewTemplate;
            set
            {
                if (value == _reflectedCeilingPlanViewTemplate) return;
                _reflectedCeilingPlanViewTemplate = value;
                OnPropertyChanged(nameof(ReflectedCeilingPlanViewTemplate));
            }
        }

        private string _structuralPlanViewTemplate;
        public string StructuralPlanViewTemplate
        {
            get => _structuralPlanViewTemplate;
            set
            {
                if (value == _structuralPlanViewTemplate) return;
                _structuralPlanViewTemplate = value;
                OnPropertyChanged(nameof(StructuralPlanViewTemplate));
            }
        }

        private bool _floorPlan;
        public bool FloorPlan
        {
            get => _floorPlan;
            set
            {
                if (value == _floorPlan) return;
                _floorPlan = value;

                // Turning a floor plan on clears StructuralPlan through its setter, which raises
                // its own StructuralPlan event before this FloorPlan event; turning it off leaves
                // StructuralPlan untouched.
                if (value) StructuralPlan = false;

                OnPropertyChanged(nameof(FloorPlan));
            }
        }

        private bool _reflectedCeilingPlan;
        public bool ReflectedCeilingPlan
        {
            get => _reflectedCeilingPlan;
            set
            {
                if (value == _reflectedCeilingPlan) return;
                _reflectedCeilingPlan = value;

                // Same exclusion as FloorPlan: with StructuralPlan true, setting this true raises
                // StructuralPlan first, then ReflectedCeilingPlan.
                if (value) StructuralPlan = false;
                OnPropertyChanged(nameof(ReflectedCeilingPlan));
            }
        }

        private bool _structuralPlan;
        public bool StructuralPlan
        {
            get => _structuralPlan;
            set
            {
                if (value == _structuralPlan) return;
                _structuralPlan = value;

                // Clears both other plan flags through their setters; each raises an event only if
                // it was true, and setting them to false never reaches back into this setter.
                // Example: with FloorPlan true, StructuralPlan = true raises FloorPlan, then
                // StructuralPlan.
                if (value)
                {
                    FloorPlan = false;
                    ReflectedCeilingPlan = false;
                }

                OnPropertyChanged(nameof(StructuralPlan));
            }
        }

        private bool _hideFloorPlanViewTitle;
        public bool HideFloorPlanViewTitle
        {
            get => _hideFloorPlanViewTitle;
            set
            {
                if (value == _hideFloorPlanViewTitle) return;
                _hideFloorPlanViewTitle = value;
                OnPropertyChanged(nameof(HideFloorPlanViewTitle));
            }
        }

        private bool _hideReflectedCeilingPlanViewTitle;
        public bool HideReflectedCeilingPlanViewTitle
        {
            get => _hideReflectedCeilingPlanViewTitle;
            set
            {
                if (value == _hideReflectedCeilingPlanViewTitle) return;
                _hideReflectedCeilingPlanViewTitle = value;
                OnPropertyChanged(nameof(HideReflectedCeilingPlanViewTitle));
            }
        }

        private bool _hideStructuralPlanViewTitle;
        public bool HideStructuralPlanViewTitle
        {
            get => _hideStructuralPlanViewTitle;
            set
            {
                if (value == _hideStructuralPlanViewTitle) return;
                _hideStructuralPlanViewTitle = value;
                OnPropertyChanged(nameof(HideStructuralPlanViewTitle));
            }
        }

        private string _discipline;
        public string Discipline
        {
            get => _discipline;
            set
            {
                if (value == _discipline) return;
                _discipline = value;
                OnPropertyChanged(nameof(Discipline));
            }
        }

        public TradeSetting()
        {
            // The string fields start null, so these assignments pass the equality guard and raise
            // events, though no handler can be attached yet.
            Name = "";
            Abbreviation = "";
            Discipline = "";

            // These fields already default to false, so the setters return early; the lines only
            // make the starting state explicit.
            FloorPlan = false;
            ReflectedCeilingPlan = false;
            StructuralPlan = false;

            // Each plan's view template starts as the literal "<None>" rather than an empty
            // string.
            FloorPlanViewTemplate = "<None>";
            ReflectedCeilingPlanViewTemplate = "<None>";
            StructuralPlanViewTemplate = "<None>";

            HideFloorPlanViewTitle = false;
            HideReflectedCeilingPlanViewTitle = false;
            HideStructuralPlanViewTitle = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName when it is omitted, but the setters here pass nameof
        /// explicitly. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
