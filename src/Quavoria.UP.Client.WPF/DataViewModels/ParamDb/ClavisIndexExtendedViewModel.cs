/*
 * Holds one extended clavis index row for the parameter database UI. It keeps change-notifying
 * values (ids, base type, bench group, measure flag, store), selection and highlight state, and
 * the list of limit-info view models that belong to the row. The values live in this object's own
 * fields, not in the model passed to a constructor. Compare decides whether two rows match on the
 * properties a filter turns on. ClavisIndexLimitInfoViewModel has a Compare of the same shape for
 * the rows in Collection.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ParameterDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ParamDb
{
    public class ClavisIndexExtendedViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the first two constructors; the two constructors that take values leave it
        /// null.
        /// </summary>
        private readonly ClavisIndexExtended _clavisIndexExtended;

        private int id;
        private int clavisId;
        private IdNameItem baseType;
        private IdNameItem benchGroup;
        private bool measure;
        private IdNameItem store;

        private bool isSelected;
        private bool isHighlighted;
        
        public int Id
        {
            get { return id; }
            set
            {
                // The equality guard stops a re-assignment of the same value from raising
                // PropertyChanged, so bindings refresh only on real changes; the other guarded
                // setters here work the same way.
                if (value == id) return;
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public int ClavisId
        {
            get { return clavisId; }
            set
            {
                if (value == clavisId) return;
                clavisId = value;
                OnPropertyChanged("ClavisId");
            }
        }

        public IdNameItem BaseType
        {
            get { return baseType; }
            set
            {
                if (value == baseType) return;
                baseType = value;
                OnPropertyChanged("BaseType");
            }
        }

        public IdNameItem BenchGroup
        {
            get { return benchGroup; }
            set
            {
                if (value == benchGroup) return;
                benchGroup = value;
                OnPropertyChanged("BenchGroup");
            }
        }

        

        public bool Measure
        {
            get { return measure; }
            set
            {
                if (value == measure) return;
                measure = value;
                OnPropertyChanged("Measure");
            }
        }

        public IdNameItem Store
        {
            get { return store; }
            set
            {
                if (value == store) return;
                store = value;
                OnPropertyChanged("Store");
            }
        }
        /// <summary>
        /// The list-taking constructors store the caller's list itself, so later additions made
        /// through either reference are seen by both.
        /// </summary>
        public List<ClavisIndexLimitInfoViewModel> Collection { get; set; }

        public ClavisIndexExtendedViewModel()
        {
            _clavisIndexExtended = new ClavisIndexExtended();
            Collection = new List<ClavisIndexLimitInfoViewModel>();
        }

        public ClavisIndexExtendedViewModel(ClavisIndexExtended clavisIndexExtended)
        {
            _clavisIndexExtended = clavisIndexExtended;
            Collection = new List<ClavisIndexLimitInfoViewModel>();
        }

        /// <summary>
        /// Goes through the setters, so PropertyChanged fires during construction; Measure stays
        /// false and Store stays null.
        /// </summary>
        public ClavisIndexExtendedViewModel(IdNameItem baseType, IdNameItem benchGroup, List<ClavisIndexLimitInfoViewModel> collection)
        {
            BaseType = baseType;
            BenchGroup = benchGroup;
            Collection = collection;
        }

        public ClavisIndexExtendedViewModel(IdNameItem baseType, IdNameItem benchGroup, bool measure, IdNameItem store, List<ClavisIndexLimitInfoViewModel> collection)
        {
            BaseType = baseType;
            BenchGroup = benchGroup;
            Measure = measure;
            Store = store;
            Collection = collection;
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set
            {
                // Unlike the other setters this has no equality guard, so every assignment raises
                // PropertyChanged even when the value is unchanged.
                isHighlighted = value;
                OnPropertyChanged("IsHighlighted"); 
            }
        }

        /// <summary>
        /// Each true key in FilterKeys enforces equality of one property, and a false key lets that
        /// property pass. All four keys (BaseType, BenchGroup, Measure, Store) must be present,
        /// because the SortedList indexer throws KeyNotFoundException on a missing key. Example:
        /// with BaseType true, BenchGroup false, Measure true and Store false, equal BaseType ids
        /// and equal Measure return true even if the bench groups differ. When a key is true, both
        /// rows need a non-null item for it, because its Id is read.
        /// </summary>
        public bool Compare(ClavisIndexExtendedViewModel excivm, SortedList<string, bool> FilterKeys)
        {
            if (FilterKeys["BaseType"] ? BaseType.Id == excivm.BaseType.Id : true)
                if (FilterKeys["BenchGroup"] ? BenchGroup.Id == excivm.BenchGroup.Id : true)
                    
                        if (FilterKeys["Measure"] ? Measure == excivm.Measure : true)
                            if (FilterKeys["Store"] ? Store.Id == excivm.Store.Id : true)
                                return true;

            return false;
        }
    }
}
