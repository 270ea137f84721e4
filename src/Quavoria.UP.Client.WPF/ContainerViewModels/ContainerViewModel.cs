/*
 * Wraps a ContainerModel and keeps an observable list of thematic view models in step with the
 * model's own list of thematic models. The constructor builds a view model for each model whose
 * selected line matches the given line or that is global, and only then subscribes to
 * CollectionChanged. From then on, every add to or removal from ThematicViewModels is mirrored
 * into the container model by the handler, matched by display name and line name. Serialize
 * switches query object collection serialization on for every view model for the duration of the
 * model's serialization.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml.Serialization;
using Quavoria.UP.Base.Models;
using System.Dynamic;
using Quavoria.UP.Mvvm.WPF.ViewModel;


using Quavoria.UP.Client.WPF;
using Quavoria.UP.Client.WPF.Models;
using System.Windows.Controls;
using System.Windows;
using Quavoria.UP.Client.WPF.DataViewModels.General;

namespace Quavoria.UP.Client.WPF.ContainerViewModels
{
    /// <summary>
    /// Container view models derive from this class.
    /// </summary>
    public class ContainerViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing model; zoom settings are read from it and written to it, and the thematic models
        /// are kept here.
        /// </summary>
        private readonly ContainerModel _containerModel;
        private readonly ObservableCollection<ThematicViewModel> thematicViewModels;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerViewModel"/> class.
        /// </summary>
        /// <param name="containerModel">The container model.</param>
        public ContainerViewModel(ContainerModel containerModel, string lineName)
        {
            // Created before CreateThematicViewModels runs, because that method adds straight into
            // this collection.
            thematicViewModels = new ObservableCollection<ThematicViewModel>();

            _containerModel = containerModel;
            CreateThematicViewModels(lineName);
            // Subscribed after the initial population, so building the view models from existing
            // models never calls back into the container model.
            ThematicViewModels.CollectionChanged += ThematicViewModels_CollectionChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets container thematic view models.
        /// </summary>
        public ObservableCollection<ThematicViewModel> ThematicViewModels
        {
            get { return thematicViewModels; }
        }

        /// <summary>
        /// Gets the zoom settings.
        /// </summary>
        public ZoomSettings ZoomSettings
        {
            // No property change notification is raised here or in SetZoomSettings; the value
            // lives only on the model.
            get { return _containerModel.ZoomSettings; }
        }

        #endregion Properties

        #region Public Methods

        public void SetZoomSettings(ZoomSettings zoomSettings)
        {
            _containerModel.ZoomSettings = zoomSettings;
        }

        /// <summary>
        /// Creates the thematic view models.
        /// </summary>
        public void CreateThematicViewModels(string lineName)
        {
            // The non-short-circuit | calls IsGlobal() even when the line already matches. When no
            // model qualifies, nothing is added.
            if (_containerModel.Models.Any(i => (i.SelectedLine == lineName | i.IsGlobal())))
            {
                // ToList takes a snapshot of the matching models before any view models are added.
                foreach (ThematicModel thematic in _containerModel.Models.Where(i => (i.SelectedLine == lineName | i.IsGlobal())).ToList())
                {
                    // Each type test is independent, so a model gets one view model per listed
                    // type it is an instance of. A model of none of these types gets no view
                    // model.
                    if (thematic is ClavisIndexModel)
                        ThematicViewModels.Add(new ClavisIndexViewModel(thematic as ClavisIndexModel));
                    if (thematic is ResamplingParametersModel)
                        ThematicViewModels.Add(new ResamplingParametersViewModel(thematic as ResamplingParametersModel));
                    if (thematic is TestResultCountModel)
                        ThematicViewModels.Add(new TestResultCountViewModel(thematic as TestResultCountModel));
                    if (thematic is RejectMessagesModel)
                        ThematicViewModels.Add(new RejectMessagesViewModel(thematic as RejectMessagesModel));
                    if (thematic is TopNRejectsModel)
                        ThematicViewModels.Add(new TopNRejectsViewModel(thematic as TopNRejectsModel));
                    if (thematic is AllSingleValuesModel)
                        ThematicViewModels.Add(new AllSingleValuesViewModel(thematic as AllSingleValuesModel));
                    if (thematic is SingleValuesOfSerialModel)
                        ThematicViewModels.Add(new SingleValuesOfSerialViewModel(thematic as SingleValuesOfSerialModel));
                    if (thematic is SingleValueStatisticsTimeSeriesModel)
                        ThematicViewModels.Add(new SingleValueStatisticsTimeSeriesViewModel(thematic as SingleValueStatisticsTimeSeriesModel));
                    if (thematic is SingleValueStatisticsBoxplotModel)
                        ThematicViewModels.Add(new SingleValueStatisticsBoxplotViewModel(thematic as SingleValueStatisticsBoxplotModel));
                    if (thematic is SingleValueStatisticsTableModel)
                        ThematicViewModels.Add(new SingleValueStatisticsTableViewModel(thematic as SingleValueStatisticsTableModel));
                    if (thematic is ResultHistoryCountModel)
                        ThematicViewModels.Add(new ResultHistoryCountViewModel(thematic as ResultHistoryCountModel));
                    if (thematic is ResultHistoryRejectsModel)
                        ThematicViewModels.Add(new ResultHistoryRejectsViewModel(thematic as ResultHistoryRejectsModel));
                    if (thematic is RejectsByShiftModel)
                        ThematicViewModels.Add(new RejectsByShiftViewModel(thematic as RejectsByShiftModel));
                    if (thematic is LinesActivityModel)
                        ThematicViewModels.Add(new LinesActivityViewModel(thematic as LinesActivityModel));
                    if (thematic is CurrentRejectsModel)
                        ThematicViewModels.Add(new CurrentRejectsViewModel(thematic as CurrentRejectsModel));
                    if (thematic is DatabaseMonitoringModel)
                        ThematicViewModels.Add(new DatabaseMonitoringViewModel(thematic as DatabaseMonitoringModel));                    
                }

            }
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        /// <returns></returns>
        public bool Serialize(ThematicModelSerialization thematicModelSerialization = ThematicModelSerialization.None)
        {
            // The flag is set on each view model only for this call. The result of the model's
            // serialization is returned unchanged.
            foreach (ThematicViewModel thematicViewModel in ThematicViewModels)
                thematicViewModel.SetQueryObjectCollectionSerialize(true);

            var serialized = _containerModel.Serialize(thematicModelSerialization);

            foreach (ThematicViewModel thematicViewModel in ThematicViewModels)
                thematicViewModel.SetQueryObjectCollectionSerialize(false);

            return serialized;

        }

        public void UpdateLanguage()
        {
            foreach (ThematicViewModel thematicViewModel in ThematicViewModels)
            {
                thematicViewModel.UpdateLanguage();
            }
        }

        /// <summary>
        /// A view model is identified by DisplayName plus Line.Name. Only the first match is
        /// removed, and nothing happens when none matches. The removal fires the handler, which
        /// drops the thematic model from the container model.
        /// </summary>
        public void RemoveViewModel(string name, string lineName)
        {
            if (ThematicViewModels.Any(i => i.DisplayName == name & i.Line.Name == lineName))
            {
                ThematicViewModels.Remove(ThematicViewModels.Where(i => i.DisplayName == name & i.Line.Name == lineName).First());
            }
        }

        public void AddViewModel(ThematicViewModel thematicViewModel)
        {
            // When an entry with the same display name and line already exists, it is replaced and
            // the new one goes to the end of the list. The old entry is removed first, so the
            // handler deletes its model before the add. The handler's existence check then finds
            // no match and stores the new view model's ThematicModel.
            if (ThematicViewModels.Any(i => i.DisplayName == thematicViewModel.DisplayName & i.Line.Name == thematicViewModel.Line.Name) == false)
            {
                ThematicViewModels.Add(thematicViewModel);
            }
            else
            {
                ThematicViewModels.Remove(ThematicViewModels.Where(i => i.DisplayName == thematicViewModel.DisplayName & i.Line.Name == thematicViewModel.Line.Name).First());
                ThematicViewModels.Add(thematicViewModel);
            }


        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Called when [thematic view models collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ThematicViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Adds store the view model's ThematicModel only if no model with the same display
            // name and selected line is present yet, so duplicates are not created. A Clear raises
            // Reset with no OldItems, so it leaves the model's list unchanged.
            if (e.NewItems != null)
                foreach (ThematicViewModel tvm in e.NewItems)
                {
                    if (_containerModel.Models.Any(i => i.DisplayName == tvm.DisplayName & i.SelectedLine == tvm.Line.Name) == false)
                        _containerModel.AddToModels(tvm.ThematicModel);
                }

            if (e.OldItems != null)
                foreach (ThematicViewModel tvm in e.OldItems)
                {
                    // Removal only happens when the model still holds an entry with that display
                    // name and line.
                    if (_containerModel.Models.Any(i => i.DisplayName == tvm.DisplayName & i.SelectedLine == tvm.Line.Name))
                    {
                        _containerModel.RemoveFromModels(tvm.ThematicModel);
                    }

                }
        }

        #endregion Private Methods
    }
}
