/*
 * Backs a layout with a main content area and two collapsible side panels, right (Rs) and left
 * (Ls). Each panel's open state and pixel width live in an ExpanderModel that is loaded by
 * instance name at construction and written back by Serialize. The toggle commands flip a panel's
 * open state and then reset its GridLength. That length reads as the stored width when the panel
 * is open and as Auto when it is closed.
 */
using Quavoria.Project;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Mvvm.WPF.ViewModel
{
    public class DockAndExpandableViewModel : WorkspaceViewModel
    {
        #region Members

        /// <summary>
        /// Per-panel state persisted through ObjectSerializer; a newly constructed one starts
        /// closed at 200 pixels wide.
        /// </summary>
        public class ExpanderModel : ISerializableObject
        {
            public bool IsExpanded { get; set; }
            public double ExpanderPixelWidth { get; set; }

            public ExpanderModel()
            {
                this.IsExpanded = false;
                this.ExpanderPixelWidth = 200;
            }

            public string InstanceName { get; set; }

            // Deserialize
            public static ExpanderModel Create(string instanceName) 
            {
                // Loads a panel's state by name; the view model passes its instance name plus
                // ".Rs" or ".Ls".
                return ObjectSerializer<ExpanderModel>.Deserialize(instanceName);
            }

            // Serialize
            public void Serialize()
            {
                ObjectSerializer<ExpanderModel>.Serialize(this);
            }

            // Serialize
            public void SerializeToXml(ref string str)
            {
                ObjectSerializer<ExpanderModel>.SerializeToXml(this, ref str);
            }
        }

        /// <summary>
        /// Every expander and size property reads and writes through these, so the constructor must
        /// fill them before any binding reads the view model.
        /// </summary>
        private ExpanderModel m_expanderModelRs;
        private ExpanderModel m_expanderModelLs;

        /// <summary>
        /// Protected so subclasses can assign content directly, bypassing the PropertyChanged
        /// notification the public setters raise.
        /// </summary>
        protected object m_mainContent;
        protected object m_expandableContentRs;
        protected object m_expandableContentLs;
        #endregion

        #region Public
        public object MainContent 
        { 
            get
            {
                return m_mainContent;
            }
            set
            {
                m_mainContent = value;
                OnPropertyChanged("MainContent");
            }
        }
        public object ExpandableContentRs
        {
            get
            {
                return m_expandableContentRs;
            }
            set
            {
                m_expandableContentRs = value;
                OnPropertyChanged("ExpandableContentRs");
            }
        }
        public object ExpandableContentLs
        {
            get
            {
                return m_expandableContentLs;
            }
            set
            {
                m_expandableContentLs = value;
                OnPropertyChanged("ExpandableContentLs");
            }
        }
        public bool IsFilterMenuRsExpanded
        {
            get
            {
                return this.m_expanderModelRs.IsExpanded;
            }
            set
            {
                // Returns early on an unchanged value, so a binding that re-sends the current
                // state raises no notification.
                if (value == this.m_expanderModelRs.IsExpanded)
                {
                    return;
                }

                this.m_expanderModelRs.IsExpanded = value;
                OnPropertyChanged("IsFilterMenuRsExpanded");
            }
        }
        public bool IsFilterMenuLsExpanded
        {
            get
            {
                return this.m_expanderModelLs.IsExpanded;
            }
            set
            {
                if (value == this.m_expanderModelLs.IsExpanded)
                {
                    return;
                }

                this.m_expanderModelLs.IsExpanded = value;
                OnPropertyChanged("IsFilterMenuLsExpanded");
            }
        }

        private RelayCommand _toggleFilterMenuRsCommand;
        public ICommand ToggleFilterMenuRsCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same command
                // instance.
                if (_toggleFilterMenuRsCommand == null)
                    _toggleFilterMenuRsCommand = new RelayCommand(param => this.ToggleFilterMenuRs());

                return _toggleFilterMenuRsCommand;
            }
        }
        private RelayCommand _toggleFilterMenuLsCommand;
        public ICommand ToggleFilterMenuLsCommand
        {
            get
            {
                if (_toggleFilterMenuLsCommand == null)
                {
                    _toggleFilterMenuLsCommand = new RelayCommand(param => this.ToggleFilterMenuLs());
                }

                return _toggleFilterMenuLsCommand;
            }
        }
        private void ToggleFilterMenuRs()
        {
            // The state is flipped first because the width chosen next depends on it. Closing
            // sends Auto, which the size setter does not store, so a saved width of 250 comes back
            // on reopening.
            this.IsFilterMenuRsExpanded = !this.IsFilterMenuRsExpanded;

            if(this.IsFilterMenuRsExpanded == true)
                this.ExpandableContentSizeRs = new GridLength(m_expanderModelRs.ExpanderPixelWidth);
            else
                this.ExpandableContentSizeRs = new GridLength(0, GridUnitType.Auto);
        }
        private void ToggleFilterMenuLs()
        {
            this.IsFilterMenuLsExpanded = !this.IsFilterMenuLsExpanded;

            if (this.IsFilterMenuLsExpanded == true)
                this.ExpandableContentSizeLs = new GridLength(m_expanderModelLs.ExpanderPixelWidth);
            else
                this.ExpandableContentSizeLs = new GridLength(0, GridUnitType.Auto);
        }
        /// <summary>
        /// Computed from the panel state: open gives the saved pixel width, e.g. new
        /// GridLength(200), and closed gives Auto so the column sizes to its content.
        /// </summary>
        public GridLength ExpandableContentSizeRs
        {
            get
            {
                if (this.IsFilterMenuRsExpanded == true)
                {
                    return new GridLength(this.m_expanderModelRs.ExpanderPixelWidth);
                }
                return new GridLength(0, GridUnitType.Auto);
            }
            set
            {
                // Auto values are not stored, so the last pixel width survives a close. A pixel
                // width set from the view, say 320, is stored even while the panel is closed.
                if (!value.IsAuto)
                {
                    if (this.m_expanderModelRs.ExpanderPixelWidth != value.Value)
                    {
                        this.m_expanderModelRs.ExpanderPixelWidth = value.Value;
                    }
                }
                // Raised on every set, Auto included, so the view rereads the getter and gets the
                // width that matches the current state.
                this.OnPropertyChanged("ExpandableContentSizeRs");
            }
        }
        /// <summary>
        /// Left-side twin of ExpandableContentSizeRs with the same rules.
        /// </summary>
        public GridLength ExpandableContentSizeLs
        {
            get
            {
                if (this.IsFilterMenuLsExpanded == true)
                {
                    return new GridLength(this.m_expanderModelLs.ExpanderPixelWidth);
                }
                return new GridLength(0, GridUnitType.Auto);
            }
            set
            {
                if (!value.IsAuto)
                {
                    if (this.m_expanderModelLs.ExpanderPixelWidth != value.Value)
                    {
                        this.m_expanderModelLs.ExpanderPixelWidth = value.Value;
                    }
                }
                this.OnPropertyChanged("ExpandableContentSizeLs");
            }
        }
        #endregion

        #region Construction & Destructions
        /// <summary>
        /// With instance name "Editor", state is read from "Editor.Rs" and "Editor.Ls", so views
        /// with different names keep separate layouts.
        /// </summary>
        public DockAndExpandableViewModel(string instanceName)
        {
            this.m_expanderModelRs = ExpanderModel.Create(instanceName + ".Rs");
            this.m_expanderModelLs = ExpanderModel.Create(instanceName + ".Ls");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Panel state changes stay in memory until this writes both models back.
        /// </summary>
        public void Serialize()
        {
            this.m_expanderModelRs.Serialize();
            this.m_expanderModelLs.Serialize();
        }
        #endregion
    }
}
