/*
 * Wraps a factory model in a tree of view models for a WPF tree and its editors. Building a node
 * with a parent creates its children from the model's runtime type: a line gets six fixed children
 * in a set order, a test-stands node gets one child per stand sorted by name, and other types get
 * none. Each subclass exposes its model's fields through setters that write straight into the
 * shared model object and notify only when the value actually differs. Modification state is kept
 * per node in HasPropertyChanged, and IsModified and ResetIsModified read and clear it over a
 * whole subtree.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class FactoryModelItemViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// This is the model object the node edits. Subclasses cast it to their concrete type, so
        /// it must match the subclass; for example, FMLineViewModel needs an FMLine.
        /// </summary>
        public readonly FMBaseItem BaseItem;
        /// <summary>
        /// Holds the runtime type name of BaseItem for the constructor's switch. It is matched as
        /// an exact string, so a type whose name differs from the cases gets no children.
        /// </summary>
        private readonly string BaseItemType;
        /// <summary>
        /// Children is created only by the two-argument constructor. With the one-argument
        /// constructor it stays null, and IsModified and ResetIsModified check for that.
        /// </summary>
        public ObservableCollection<FactoryModelItemViewModel> Children { get; }

        public FactoryModelItemViewModel Parent { get; }
        /// <summary>
        /// This constructor leaves Children, Parent and BaseItemType unset, so the node has no
        /// subtree and passes no expansion upward.
        /// </summary>
        public FactoryModelItemViewModel(FMBaseItem baseItem)
        {
            BaseItem = baseItem;
        }

        public FactoryModelItemViewModel(FMBaseItem baseItem, FactoryModelItemViewModel parent)
        {
            this.BaseItem = baseItem;
            Parent = parent;
            BaseItemType = baseItem.GetType().Name;
            Children = new ObservableCollection<FactoryModelItemViewModel>();
            // FMLineViewModel relies on the order of these Add calls and picks its named children
            // back out by index: 0 archive, 1 collector, 2 result DB, 3 parameter DB, 4 sound, 5
            // test stands.
            switch (BaseItemType)
            {
                case "FMLine":
                    Children.Add(new FMArchiveViewModel(((FMLine)baseItem).Archive, this));
                    Children.Add(new FMCollectorViewModel(((FMLine)baseItem).Collector, this));
                    Children.Add(new FMSqlDbViewModel(((FMLine)baseItem).ResultDb, this));
                    Children.Add(new FMSqlDbViewModel(((FMLine)baseItem).ParamDb, this));
                    Children.Add(new FMSoundViewModel(((FMLine)baseItem).Sound, this));
                    Children.Add(new FMTestStandsViewModel(((FMLine)baseItem).TestStands, this));
                break;
                case "FMTestStands":
                    // The stands are sorted by name only for the tree. OrderBy leaves the model's
                    // Stands list in its own order.
                    foreach (var stand in ((FMTestStands)baseItem).Stands.OrderBy(i => i.Name))
                    {
                        // Every child added here is an FMTestStandViewModel, which AddToStands and
                        // RemoveFromStands rely on when they cast children.
                        Children.Add(new FMTestStandViewModel(stand, this));
                    }
                    break;
                default:
                    break;
            }
        }

        public bool IsEnabled
        {
            get
            {               
                // The getter and setter read and write the model's flag directly, so any other
                // view model built over the same BaseItem sees the change.
                return BaseItem.IsEnabled;
            }
            set
            {
                BaseItem.IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public string TypeName
        {
            get
            {
                // Only SQL database nodes have a type to show. The line's ResultDb and ParamDb
                // children return their DbType name; every other node returns an empty string.
                if (BaseItem is FMSqlDb)
                    return ((FMSqlDb)BaseItem).DbType.ToString();
                return "";
            }
        }

        /// <summary>
        /// This is the node's display text. The base returns null unless a subclass overrides it,
        /// and UpdateLanguage re-announces it so localized labels refresh after a language switch.
        /// </summary>
        public virtual string Label { get; }

        public virtual string ObjectName { get; }

        public override void UpdateLanguage()
        {
            OnPropertyChanged(nameof(Label));
        }

        bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // The notification fires only on a real change. The upward walk below, however,
                // runs on every true assignment, and each parent's setter repeats it, so one
                // assignment expands every ancestor up to a node without a parent.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && Parent != null)
                    Parent.IsExpanded = true;
            }
        }

        /// <summary>
        /// Lets outside code raise a change notification for any property name, for example after
        /// it has written to the model directly.
        /// </summary>
        public void TriggerPropertyChangeNotification(string property)
        {
            OnPropertyChanged(property);
        }

        /// <summary>
        /// Returns true if this node or any descendant has HasPropertyChanged set. Every child is
        /// visited even after a hit, so the result is a plain OR over the subtree.
        /// </summary>
        public bool IsModified()
        {
            bool isModified = false;
            if (HasPropertyChanged) isModified = true;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    if (child.IsModified())
                        isModified = true;
                }
            }
            return isModified;
        }

        /// <summary>
        /// This is the counterpart of IsModified: it clears HasPropertyChanged on this node and
        /// then recursively on every descendant.
        /// </summary>
        public void ResetIsModified()
        {
            if (HasPropertyChanged)
                HasPropertyChanged = false;
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.ResetIsModified();
                }
            }
        }
    }

    /// <summary>
    /// The child view models here are the instances held in Children, so the tree and any editors
    /// bound to these properties use the same objects.
    /// </summary>
    public class FMLineViewModel : FactoryModelItemViewModel
    {
        public FMLine Line => (FMLine)BaseItem;
        public FMLineViewModel(FMLine line, FactoryModelItemViewModel parent) : base(line, parent)
        {
            // The constructor reuses the children the base constructor built, looking each up by
            // its index in Children. If a slot is missing or holds another type, a fresh view
            // model is created that is not in Children.
            paramDb = Children.ElementAtOrDefault(3) as FMSqlDbViewModel ?? new FMSqlDbViewModel(Line.ParamDb, this);
            resultDb = Children.ElementAtOrDefault(2) as FMSqlDbViewModel ?? new FMSqlDbViewModel(Line.ResultDb, this);
            sound = Children.ElementAtOrDefault(4) as FMSoundViewModel ?? new FMSoundViewModel(Line.Sound, this);
            archive = Children.ElementAtOrDefault(0) as FMArchiveViewModel ?? new FMArchiveViewModel(Line.Archive, this);
            collector = Children.ElementAtOrDefault(1) as FMCollectorViewModel ?? new FMCollectorViewModel(Line.Collector, this);
            testStands = Children.ElementAtOrDefault(5) as FMTestStandsViewModel ?? new FMTestStandsViewModel(Line.TestStands, this);
        }


        public string Name
        {
            get { return Line.Name; }
            set
            {
                // A null or empty value is ignored and the old name stays. The collector and
                // test-stand Name setters accept empty text.
                if (value != Line.Name && !string.IsNullOrEmpty(value))
                {
                    Line.Name = value;
                    OnPropertyChanged(nameof(Name), true);
                }
            }
        }

        public bool ReplaceLineNameInProperties
        {
            get { return Line.ReplaceLineNameInProperties; }
            set
            {
                if (value != Line.ReplaceLineNameInProperties)
                {
                    Line.ReplaceLineNameInProperties = value;
                    OnPropertyChanged(nameof(ReplaceLineNameInProperties), true);
                }
            }
        }

        private readonly FMSqlDbViewModel paramDb;
        public FMSqlDbViewModel ParamDb => paramDb;

        private readonly FMSqlDbViewModel resultDb;
        public FMSqlDbViewModel ResultDb => resultDb;

        private readonly FMSoundViewModel sound;
        public FMSoundViewModel Sound => sound;

        private readonly FMArchiveViewModel archive;
        public FMArchiveViewModel Archive => archive;

        private readonly FMCollectorViewModel collector;
        public FMCollectorViewModel Collector => collector;

        private readonly FMTestStandsViewModel testStands;
        public FMTestStandsViewModel TestStands => testStands;

        public string SerialDateSortRegExp
        {
            get { return Line.SerialDateSortRegExp; }
            set
            {
                if (value != Line.SerialDateSortRegExp)
                {
                    Line.SerialDateSortRegExp = value;
                    OnPropertyChanged(nameof(SerialDateSortRegExp), true);
                }
            }
        }
        public string SerialDateSortRegExpGrouping
        {
            get { return Line.SerialDateSortRegExpGrouping; }
            set
            {
                if (value != Line.SerialDateSortRegExpGrouping)
                {
                    Line.SerialDateSortRegExpGrouping = value;
                    OnPropertyChanged(nameof(SerialDateSortRegExpGrouping), true);
                }
            }
        }

        /// <summary>
        /// The line's label is its own name, not a localized string.
        /// </summary>
        public override string Label => Name;

        public override string ObjectName => this.GetType().Name;

        private bool isAdded;
        /// <summary>
        /// This flag exists only in the view model and is not stored in FMLine.
        /// ProjectDataFileViewModel sets it on each line it builds from a project file.
        /// </summary>
        public bool IsAdded
        {
            get => isAdded;
            set
            {
                if (isAdded != value)
                {
                    isAdded = value;
                    OnPropertyChanged("IsAdded");
                }
            }
        }
    }

    public class FMArchiveViewModel : FactoryModelItemViewModel
    {
        protected FMArchive Archive => (FMArchive)BaseItem;

        public FMArchiveViewModel(FMArchive archive, FactoryModelItemViewModel parent) : base(archive, parent)
        {}


        public string AlternativePath
        {
            get { return Archive.AlternativePath; }
            set
            {
                if (value != Archive.AlternativePath)
                {
                    Archive.AlternativePath = value;
                    OnPropertyChanged(nameof(AlternativePath), true);
                }
            }
        }

        public string Path
        {
            get { return Archive.Path; }
            set
            {
                if (value != Archive.Path)
                {
                    Archive.Path = value;
                    OnPropertyChanged(nameof(Path), true);
                }
            }
        }

        public string PresentationPath
        {
            get 
            {
                return Archive.PresentationPath; 
            }
            set
            {
                if (value != Archive.PresentationPath)
                {
                    Archive.PresentationPath = value;
                    OnPropertyChanged(nameof(PresentationPath), true);
                }
            }
        }

        public string PresentationReport
        {
            get { return Archive.PresentationReport; }
            set
            {
                if (value != Archive.PresentationReport)
                {
                    Archive.PresentationReport = value;
                    OnPropertyChanged(nameof(PresentationReport), true);
                }
            }
        }

        public string PresentationReportValue
        {
            get { return Archive.PresentationReportValue; }
            set
            {
                if (value != Archive.PresentationReportValue)
                {
                    Archive.PresentationReportValue = value;
                    OnPropertyChanged(nameof(PresentationReportValue), true);
                }
            }
        }

        /// <summary>
        /// When the localized lookup returns null or empty, the label falls back to fixed English
        /// text. The collector, sound and test-stands labels follow the same pattern with their own
        /// keys.
        /// </summary>
        public override string Label
        {
            get 
            {
                string label = Utility.GetLocalizedString("FacMod_Archive");
                if (string.IsNullOrEmpty(label)) 
                    return "Archives";
                else 
                    return label;
            }
        }

        public override string ObjectName => this.GetType().Name;
    }

    public class FMCollectorViewModel : FactoryModelItemViewModel
    {
        protected FMCollector Collector => (FMCollector)BaseItem;

        public FMCollectorViewModel(FMCollector collector, FactoryModelItemViewModel parent) : base(collector, parent)
        {}

        public string Name
        {
            get { return Collector.Name; }
            set
            {
                if (value != Collector.Name)
                {
                    Collector.Name = value;
                    OnPropertyChanged(nameof(Name), true);
                }
            }
        }
        public override string Label
        {
            get {
                string label = Utility.GetLocalizedString("FacMod_Collector");
                if (string.IsNullOrEmpty(label))
                    return "Collector";
                else
                    return label;
            }
        }

        public override string ObjectName => this.GetType().Name;
    }


    public class FMSoundViewModel : FactoryModelItemViewModel
    {
        protected FMSound Sound => (FMSound)BaseItem;

        public FMSoundViewModel(FMSound sound, FactoryModelItemViewModel parent) : base(sound, parent)
        {}

        public string WavPath
        {
            get { return Sound.WavPath; }
            set
            {
                if (value != Sound.WavPath)
                {
                    Sound.WavPath = value;
                    OnPropertyChanged(nameof(WavPath), true);
                }
            }
        }

        public string CompressedWavPath
        {
            get { return Sound.CompressedWavPath; }
            set
            {
                if (value != Sound.CompressedWavPath)
                {
                    Sound.CompressedWavPath = value;
                    OnPropertyChanged(nameof(CompressedWavPath), true);
                }
            }
        }

        /// <summary>
        /// The project import sets this flag and WavFromTestStand when it finds per-stand path
        /// keys. In that case the paths are stored on each FMTestStand rather than here.
        /// </summary>
        public bool CompressedWavFromTestStand
        {
            get { return Sound.CompressedWavFromTestStand; }
            set
            {
                if (value != Sound.CompressedWavFromTestStand)
                {
                    Sound.CompressedWavFromTestStand = value;
                    OnPropertyChanged(nameof(CompressedWavFromTestStand), true);
                }
            }
        }

        public bool WavFromTestStand
        {
            get => Sound.WavFromTestStand;
            set
            {
                if (value != Sound.WavFromTestStand)
                {
                    Sound.WavFromTestStand = value;
                    OnPropertyChanged(nameof(WavFromTestStand), true);
                }
            }
        }

        public override string Label
        {
            get
            {
                string label = Utility.GetLocalizedString("FacMod_Sound");

                if (string.IsNullOrEmpty(label))
                    return "Sound";
                else
                    return label;
            }
        }

        public override string ObjectName => this.GetType().Name;
    }

    public class FMTestStandsViewModel : FactoryModelItemViewModel
    {
        protected FMTestStands TestStands => (FMTestStands)BaseItem;

        public FMTestStandsViewModel(FMTestStands testStands, FactoryModelItemViewModel parent) : base(testStands, parent)
        {
        }

        public override string Label
        {
            get
            {
                string label = Utility.GetLocalizedString("FacMod_TestStands");
                if (string.IsNullOrEmpty(label))
                    return "Test Stands";
                else
                    return label;
            }
        }

        public override string ObjectName => this.GetType().Name;

        /// <summary>
        /// The tree and the model list are updated separately, each behind its own name check. A
        /// stand already present on one side is added only where it is missing, and a stand whose
        /// name matches an existing one is not added at all, even if it is a different object.
        /// </summary>
        public void AddToStands(FMTestStandViewModel testStandVM)
        {
            // Casting each child is valid as long as it holds only FMTestStandViewModel instances,
            // which is what the constructor and this method add.
            if (!Children.Any(i => ((FMTestStandViewModel)i).Name == testStandVM.Name))
            {
                Children.Add(testStandVM);
            }
            if (!TestStands.Stands.Any(i => i.Name == (testStandVM.Name)))
            {
                TestStands.Stands.Add((FMTestStand)testStandVM.BaseItem);
            }
        }

        /// <summary>
        /// The guards test by name, but each Remove call is passed this view model and its BaseItem
        /// themselves, not the entry that matched by name.
        /// </summary>
        public void RemoveFromStands(FMTestStandViewModel testStandVM)
        {
            if (Children.Any(i => ((FMTestStandViewModel)i).Name == testStandVM.Name))
            {
                Children.Remove(testStandVM);
            }
            if (TestStands.Stands.Any(i => i.Name == (testStandVM.Name)))
            {
                TestStands.Stands.Remove((FMTestStand)testStandVM.BaseItem);
            }
        }
    }


    public class FMTestStandViewModel : FactoryModelItemViewModel
    {
        protected FMTestStand TestStand => (FMTestStand)BaseItem;

        public FMTestStandViewModel(FMTestStand testStand, FactoryModelItemViewModel parent) : base(testStand, parent)
        {}

        public string Name
        {
            get { return TestStand.Name; }
            set
            {
                if (value != TestStand.Name)
                {
                    TestStand.Name = value;
                    OnPropertyChanged(nameof(Name), true);
                }
            }
        }

        public string IP
        {
            get { return TestStand.IP; }
            set
            {
                if (value != TestStand.IP)
                {
                    TestStand.IP = value;
                    OnPropertyChanged(nameof(IP), true);
                }
            }
        }

        public string WavPath
        {
            get { return TestStand.WavPath; }
            set
            {
                if (value != TestStand.WavPath)
                {
                    TestStand.WavPath = value;
                    OnPropertyChanged(nameof(WavPath), true);
                }
            }
        }

        public string CompressedWavPath
        {
            get { return TestStand.CompressedWavPath; }
            set
            {
                if (value != TestStand.CompressedWavPath)
                {
                    TestStand.CompressedWavPath = value;
                    OnPropertyChanged(nameof(CompressedWavPath), true);
                }
            }
        }

        public override string Label
        {
            // A stand's label is its name, so the name sorting done in the parent's constructor is
            // also label order.
            get { return Name; }
        }

        public override string ObjectName => this.GetType().Name;
    }
}
