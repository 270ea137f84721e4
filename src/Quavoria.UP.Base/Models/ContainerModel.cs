/*
 * Holds a list of ThematicModel objects and zoom settings, and persists the container through
 * ObjectSerializer under an instance name and context. Create deserializes an instance, then
 * attaches the context and clears the under-construction flag; the two context-taking constructors
 * set the same state for new instances. Serialize(ThematicModelSerialization) first sets or
 * restores each model's backup and blanks its result connection string, then writes the container
 * only if the flag has been cleared.
 */
using Quavoria.Project;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models
{/// <summary>
 /// Each radio button, when selected on results screen, represents different view of the results,
 /// that is different thematic model.
 /// ContainerModel contains List<ThematicModel> where elements of that list represent thematic model for
 /// each individual view.
 /// </summary>
    public class ContainerModel : ISerializableObject
    {
        /// <summary>
        /// Starts in full-page mode with a zoom percent of 0.
        /// </summary>
        public ZoomSettings ZoomSettings { get; set; } = new ZoomSettings(ZoomSetting.FullPage, 0);

        private List<ThematicModel> models;

        public List<ThematicModel> Models
        {
            get => models;
            set => models = value;
        }

        /// <summary>
        /// Leaves m_isUnderConstruction true and the context unset, so
        /// Serialize(ThematicModelSerialization) still updates the models but returns false without
        /// writing.
        /// </summary>
        public ContainerModel()
        {
            Models = new List<ThematicModel>();
        }

        public ContainerModel(
            string instanceName,
            ObjectSerializerContext sc
            )
        {
            InstanceName = instanceName;
            m_objectSerializerContext = sc;
            m_isUnderConstruction = false;
            Models = new List<ThematicModel>();
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so changes made through either
        /// reference affect both.
        /// </summary>
        public ContainerModel(
            string instanceName,
            ObjectSerializerContext sc,
            List<ThematicModel> models
            )
        {
            InstanceName = instanceName;
            m_objectSerializerContext = sc;
            m_isUnderConstruction = false;
            Models = models;
        }

        /// <summary>
        /// Only models whose SelectedLine equals lineName, or whose IsGlobal returns true, are set
        /// up; the non-short-circuit | evaluates both tests for each model but selects the same
        /// models as ||. For each one, query object definitions are created before
        /// Initialize(true), and SetBackup runs last, after both setup steps.
        /// </summary>
        public void Initialize(string lineName)
        {
            //Do not intitilize if model is for specific line but we are searching for another specific line
            foreach (ThematicModel model in Models.Where(i => i.SelectedLine == lineName | i.IsGlobal()))
            {
                model.CreateQueryObjectDefinitions();
                model.Initialize(true);
                model.SetBackup();
            }
        }

        protected ObjectSerializerContext m_objectSerializerContext;

        public void AddToModels(ThematicModel model)
        {
            this.models.Add(model);
        }

        public void RemoveFromModels(ThematicModel model)
        {
            this.models.Remove(model);
        }

        public string InstanceName { get; set; }

        /// <summary>
        /// The deserialized object gets the context and the cleared flag here, so a later
        /// Serialize(ThematicModelSerialization) writes it back to the same context.
        /// </summary>
        public static ContainerModel Create(
            string instanceName,
            ObjectSerializerContext sc
            )
        {
            ContainerModel obj = ObjectSerializer<ContainerModel>.Deserialize(instanceName, sc);
            obj.m_objectSerializerContext = sc;
            obj.m_isUnderConstruction = false;
            return obj;
        }

        /// <summary>
        /// True until a context-taking constructor or Create clears it; while it is true,
        /// Serialize(ThematicModelSerialization) returns false without writing. CreateFromXml does
        /// not change it.
        /// </summary>
        protected bool m_isUnderConstruction = true;

        public bool Serialize(ThematicModelSerialization thematicModelSerialization)
        {
            // An index loop is used because a restored backup replaces the list slot, which a
            // foreach over Models could not do.
            for (var i = 0; i < Models.Count; ++i)
            {
                ThematicModel model = Models[i];
                if (thematicModelSerialization == ThematicModelSerialization.SetBackup)
                {
                    model.SetBackup();
                }
                else if (thematicModelSerialization == ThematicModelSerialization.RestoreBackup)
                {
                    ThematicModel backUpModel = model.GetBackup();
                    // Without a backup, the current model stays in place and is still handled
                    // below.
                    if (backUpModel != null)
                    {
                        // The list slot and the local model both point to the restored object, so
                        // the connection-string clearing below acts on the restored one.
                        Models[i] = backUpModel;
                        model = backUpModel;
                    }
                }

                // Runs for every serialization mode, so each model that has a query object list
                // ends up with an empty result connection string.
                if (model.QueryObjectList != null)
                {
                    model.QueryObjectList.ResultDbConnectionString = "";
                }
            }

            if (m_isUnderConstruction)
            {
                return false;
            }

            // Returns whatever ObjectSerializer reports for the write.
            return ObjectSerializer<ContainerModel>.Serialize(this, m_objectSerializerContext);
        }

        /// <summary>
        /// Replaces the stored context and writes the container without checking
        /// m_isUnderConstruction; the result of the write is discarded.
        /// </summary>
        public void Serialize(ObjectSerializerContext sc)
        {
            m_objectSerializerContext = sc;
            ObjectSerializer<ContainerModel>.Serialize(this, m_objectSerializerContext);
        }

        public static ContainerModel CreateFromXml(string xml)
        {
            return ObjectSerializer<ContainerModel>.DeserializeFromXml(xml);
        }

        /// <summary>
        /// The produced XML comes back through str.
        /// </summary>
        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<ContainerModel>.SerializeToXml(this, ref str);
        }
    }
}
