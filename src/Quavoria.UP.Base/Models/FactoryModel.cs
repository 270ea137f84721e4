/*
 * Models the plant configuration as a list of lines, stored as XML through ObjectSerializer. Each
 * line groups an archive, a collector service, a result and a parameter SQL database, sound
 * folders and test stands. Create deserializes the model, then Initialize either seeds one default
 * line or pushes each line's name down to its parts; only after that does the parameterless
 * Serialize write anything. Renaming an FMLine records the previous name and can rewrite that name
 * inside its parts' paths and names. Lines are found by their current or previous name, ignoring
 * case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Quavoria.Project;
using System.Xml;
using System.Net.Http.Headers;
using Quavoria.UP.Base.Database.Models;
using Microsoft.Data.SqlClient;

namespace Quavoria.UP.Base.Models
{
    public class FactoryModel : ISerializableObject
    {
        /// <summary>
        /// Line name used by Initialize and by FMLine's constructor when no name is given.
        /// </summary>
        public const string DefaultLineName = "QuavoriaData";

        /// <summary>
        /// Set by Create or by Serialize(sc); the parameterless Serialize writes to this context.
        /// </summary>
        protected ObjectSerializerContext m_objectSerializerContext;

        /// <summary>
        /// Written as a Lines element that holds one Line element per entry.
        /// </summary>
        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public List<FMLine> Lines { get; set; }


        /// <summary>
        /// Computed on each call and not serialized. It gives two entries per line, ParamDb before
        /// ResultDb, and includes a null where a line lacks one. The FMSqlDb objects are the lines'
        /// own, so edits made through this list change the lines.
        /// </summary>
        [XmlIgnore]
        public List<FMSqlDb> Databases
        {
            get
            {
                return Lines.SelectMany(t => new[] { t.ParamDb, t.ResultDb }).ToList();
            }
        }

        [XmlElement("CustomerReportLogo")]
        public string CustomerReportLogo { get; set; }

        [XmlElement("QuavoriaReportLogo")]
        public string QuavoriaReportLogo { get; set; }


        /// <summary>
        /// Lines starts empty, so Initialize seeds a default line unless deserialization fills the
        /// list.
        /// </summary>
        public FactoryModel()
        {
            this.InstanceName = "FactoryModel";

            this.Lines = new List<FMLine>();
        }

        /// <summary>
        /// With an empty list and "L1", the new line gets collector
        /// "Quavoria.Collector.Service.L1", archive "D:\Archives\L1", sound "D:\Sound\L1" and
        /// databases "L1_ParamDb" and "L1_ProdDb". Both databases sit on "(local)" with Windows
        /// authentication and a timeout of 3. With existing lines, nothing is added.
        /// </summary>
        public void Initialize(string lineName = DefaultLineName)
        {
            if (this.Lines.Count == 0)
            {
                FMCollector collector = new FMCollector(lineName, "Quavoria.Collector.Service." + lineName);
                FMArchive archive = new FMArchive(lineName, @"D:\Archives\" + lineName, "", "", "", "");
                FMSound sound = new FMSound(lineName, @"D:\Sound\" + lineName, "");
                FMSqlDb paramDb = new FMSqlDb(lineName, Database.Models.QuavoriaDbType.ParamDb, lineName + "_ParamDb", "(local)", @"D:\Backup\Database", "", "", true, false, 3);
                FMSqlDb resultDb = new FMSqlDb(lineName, Database.Models.QuavoriaDbType.ResultDb, lineName + "_ProdDb", "(local)", @"D:\Backup\Database", "", "", true, false, 3);
                FMTestStands testStands = new FMTestStands(lineName);
                // The constructor assigns the parts before Name, so the Name setter sets each
                // part's LineName. OldLineName stays null because no earlier name exists, so no
                // property is rewritten.
                FMLine line = new FMLine(lineName,archive, collector, resultDb, paramDb, sound, testStands);
                this.Lines.Add(line);
            }
            else
            {
                // The parts' LineName is XmlIgnore and so absent after deserialization; this loop
                // restores it from each line's Name.
                foreach (var line in Lines)
                {
                    line.PropagateLineName();
                }
            }
        }

        /// <summary>
        /// Builds a model holding only the named lines, and only CustomerReportLogo is carried
        /// over. The result has no serializer context and stays under construction, so its
        /// parameterless Serialize returns false.
        /// </summary>
        public FactoryModel GetFactoryModelByLines(List<string> lines)
        {
            FactoryModel fmRet = new FactoryModel()
            {
                CustomerReportLogo = this.CustomerReportLogo
            };
            // "*" anywhere in the list shares this model's own list object, so adding or removing
            // lines on the result also changes this model.
            if (lines.Contains("*"))
            {
                fmRet.Lines = this.Lines;
            }else
            {
                // Otherwise the result gets a new list with the same FMLine objects, in this
                // model's order. Names are matched by List.Contains, which is case-sensitive.
                foreach (var item in this.Lines.Where(i => lines.Contains(i.Name)))
                {
                    fmRet.Lines.Add(item);
                }
            }
            return fmRet;
        }

        /// <summary>
        /// Sets the flag on each line, its non-null parts and every test stand, as
        /// FMLine.SetIsEnabled does for one line. IsEnabled is XmlIgnore, so the state is not
        /// saved.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            foreach (var line in this.Lines)
            {
                line.IsEnabled = isEnabled;
                if (line.ParamDb != null)
                {
                    line.ParamDb.IsEnabled = isEnabled;
                }
                if (line.ResultDb != null)
                {
                    line.ResultDb.IsEnabled = isEnabled;
                }
                if (line.Archive != null)
                {
                    line.Archive.IsEnabled = isEnabled;
                }
                if (line.Collector != null)
                {
                    line.Collector.IsEnabled = isEnabled;
                }
                if (line.Sound != null)
                {
                    line.Sound.IsEnabled = isEnabled;
                }
                if (line.TestStands != null)
                {
                    line.TestStands.IsEnabled = isEnabled;
                    foreach (var tse in line.TestStands.Stands)
                    {
                        tse.IsEnabled = isEnabled;
                    }
                }

            }            
        }

        /// <summary>
        /// Compares ignoring case with the invariant culture, and skips null or empty names. A line
        /// renamed from "L1" to "L2" is found by either name.
        /// </summary>
        public bool LineExists(string name)
        {
            if (Lines.Any(i => !string.IsNullOrEmpty(i.Name) && i.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            else if (Lines.Any(i => !string.IsNullOrEmpty(i.OldLineName) && i.OldLineName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A current-name match anywhere wins over a previous-name match. Example: line X has name
        /// "L2" and previous name "L1", and line Y has name "L1"; GetLine("L1") returns Y. It
        /// returns null when nothing matches.
        /// </summary>
        public FMLine GetLine(string name)
        {
            if (Lines.Any(i => !string.IsNullOrEmpty(i.Name) && i.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                return Lines.Where(i => !string.IsNullOrEmpty(i.Name) && i.Name.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)).First();
            }
            else if (Lines.Any(i => !string.IsNullOrEmpty(i.OldLineName) && i.OldLineName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)))
            {
                return Lines.Where(i => !string.IsNullOrEmpty(i.OldLineName) && i.OldLineName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase)).First();
            }
            return null;
        }

        /// <summary>
        /// Empties the model. A later Initialize would then seed a fresh default line.
        /// </summary>
        public void Reset()
        {
            this.QuavoriaReportLogo = "";
            this.CustomerReportLogo = "";

            if (Lines.Count > 0)
            {
                Lines.Clear();
            }
        }

        public string InstanceName { get; set; }

        /// <summary>
        /// Runs Initialize before storing the context and clearing m_isUnderConstruction, so the
        /// parameterless Serialize stays blocked until all these steps are done.
        /// </summary>
        public static FactoryModel Create(string instanceName, ObjectSerializerContext sc)
        {
            FactoryModel factoryModel = ObjectSerializer<FactoryModel>.Deserialize(instanceName, sc);
            factoryModel.Initialize();
            factoryModel.m_objectSerializerContext = sc;
            factoryModel.m_isUnderConstruction = false;
            return factoryModel;
        }

        /// <summary>
        /// True for every instance not built by Create, including those from the constructor,
        /// GetFactoryModelByLines and deserialization.
        /// </summary>
        protected bool m_isUnderConstruction = true;

        /// <summary>
        /// Returns false without writing while the model is under construction.
        /// </summary>
        public bool Serialize()
        {
            if (m_isUnderConstruction) return false;

            return ObjectSerializer<FactoryModel>.Serialize(this, m_objectSerializerContext);
        }

        /// <summary>
        /// Skips the construction check and stores sc, so later calls without an argument write to
        /// the same context once the flag is cleared.
        /// </summary>
        public bool Serialize(ObjectSerializerContext sc)
        {
            m_objectSerializerContext = sc;

            return ObjectSerializer<FactoryModel>.Serialize(this, m_objectSerializerContext);
        }

        /// <summary>
        /// Writes the model's XML into str instead of a serializer context.
        /// </summary>
        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<FactoryModel>.SerializeToXml(this, ref str);
        }
    }

    /// <summary>
    /// The XmlInclude list makes the serializer aware of every derived part type.
    /// </summary>
    [XmlInclude(typeof(FMArchive))]
    [XmlInclude(typeof(FMCollector))]
    [XmlInclude(typeof(FMSound))]
    [XmlInclude(typeof(FMSqlDb))]
    [XmlInclude(typeof(FMTestStands))]
    [XmlInclude(typeof(FMTestStand))]
    [XmlInclude(typeof(FMLine))]
    public class FMBaseItem
    {
        /// <summary>
        /// Runtime-only switch, set through the SetIsEnabled methods and never written to XML.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabled { get; set; }

        
        public FMBaseItem()
        {

        }

        /// <summary>
        /// The base does nothing. FMTestStands and FMTestStand keep this behaviour, and the other
        /// parts override it.
        /// </summary>
        public virtual void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            return;
        }

        /// <summary>
        /// Replaces only the first, case-sensitive occurrence of oldLineName. Example: "L1_ProdDb"
        /// with old "L1" and new "L2" gives index 0, copy start 2 and length 7, so the result is
        /// "L2" + "_ProdDb". A null or empty property is returned unchanged.
        /// </summary>
        public string ReplaceLineNameInProperty(string property, string newLineName, string oldLineName)
        {
            if (!string.IsNullOrEmpty(property))
            {
                int index = property.IndexOf(oldLineName);
                if (index < 0)
                {
                    // An empty result means the old name was not found; callers then keep their
                    // current value.
                    return "";
                }
                // length is 0 when the old name ends the string, so nothing follows the new name.
                int copyIndexFrom = index + oldLineName.Length;
                int length = property.Length - copyIndexFrom;
                return property.Substring(0, index) + newLineName + (length > 0 ? property.Substring(copyIndexFrom, length) : "");
            }
            else
            {
                return property;
            }
        }

    }

    public class FMLine : FMBaseItem
    {
        /// <summary>
        /// Backing field for Name, which PropagateLineName reads directly.
        /// </summary>
        string name;

        [XmlAttribute("Name", DataType = "string")]
        public string Name
        {
            get
            {
                return this.name;
            }
            // Assigning the same value does nothing. Otherwise a non-null previous name moves into
            // OldLineName, and the new name is pushed to the parts. Example: renaming "L1" to "L2"
            // sets OldLineName "L1" and each part's LineName "L2".
            set
            {
                if (this.name == value)
                {
                    return;
                }

                // The first assignment, from null, records no previous name, so constructing or
                // deserializing a line never triggers a property rewrite.
                if (this.name!=null)
                {
                    this.OldLineName = this.name;
                }
                this.name = value;
                this.PropagateLineName();                
            }
        }

        /// <summary>
        /// Holds only the latest previous name and is not serialized. After "L1" to "L2" to "L3" it
        /// is "L2", so "L1" no longer finds the line.
        /// </summary>
        [XmlIgnore]
        public string OldLineName { get; private set; }

        /// <summary>
        /// Defaults to "" so an element missing from the XML leaves an empty string rather than
        /// null.
        /// </summary>
        [XmlElement("RegEx")]
        public string SerialDateSortRegExp { get; set; } = "";

        [XmlElement("RegExGrouping")]
        public string SerialDateSortRegExpGrouping { get; set; } = "";

        [XmlElement("Archive")]
        public FMArchive Archive { get; set; }

        [XmlElement("Collector")]
        public FMCollector Collector { get; set; }

        [XmlElement("ResultDb")]
        public FMSqlDb ResultDb { get; set; }

        [XmlElement("ParamDb")]
        public FMSqlDb ParamDb { get; set; }

        [XmlElement("IgnoreInConnectionTest")]
        public bool IgnoreInConnectionTest { get; set; }

        /// <summary>
        /// Read by PropagateLineName. When false, or left at its default, a rename changes only the
        /// parts' LineName and not their paths or names.
        /// </summary>
        [XmlElement("ReplaceLineNameInProperties")]
        public bool ReplaceLineNameInProperties { get; set; }

        [XmlElement("Sound")]
        public FMSound Sound { get; set; }

        [XmlElement("TestStands")]
        public FMTestStands TestStands { get; set; }


        /// <summary>
        /// Leaves every part null until the XML supplies it; PropagateLineName and SetIsEnabled
        /// skip null parts.
        /// </summary>
        public FMLine()
        {
        }

        /// <summary>
        /// With initialize false, the parts are created without default paths or names; only DbType
        /// and the empty stand list are set.
        /// </summary>
        public FMLine(string name = FactoryModel.DefaultLineName, bool initialize = true)
        {
            this.Archive = new FMArchive(name, initialize);
            this.Collector = new FMCollector(name, initialize);
            this.ResultDb = new FMSqlDb(name, QuavoriaDbType.ResultDb, initialize);
            this.ParamDb = new FMSqlDb(name, QuavoriaDbType.ParamDb, initialize);
            this.Sound = new FMSound(name, initialize);
            this.TestStands = new FMTestStands(name);

            // Assigned last so that the Name setter's propagation reaches the parts created above.
            this.Name = name;
        }

        public FMLine(string name, FMArchive archive, FMCollector collector, FMSqlDb resultDb, FMSqlDb paramDb, FMSound sound, FMTestStands testStands)
        {
            this.Archive = archive;
            this.Collector = collector;
            this.ResultDb = resultDb;
            this.ParamDb = paramDb;
            this.Sound = sound;
            this.TestStands = testStands;

            this.Name = name;
        }

        /// <summary>
        /// Passes the current name, OldLineName and the rewrite flag to each non-null part and each
        /// stand. The test stand containers ignore the call, so their LineName is not changed here.
        /// </summary>
        public  void PropagateLineName()
        {
            if (Archive != null)
            {
                Archive.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
            }
            if (Collector != null)
            {
                Collector.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
            }
            if (ResultDb != null)
            {
                ResultDb.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
            }
            if (ParamDb != null)
            {
                ParamDb.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
            }
            if (Sound != null)
            {
                Sound.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
            }
            if (TestStands != null)
            {
                TestStands.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
                foreach (var ts in TestStands.Stands)
                {
                    ts.ChangeLineName(this.name, this.OldLineName, this.ReplaceLineNameInProperties);
                }
            }
        }

        /// <summary>
        /// Does for one line what FactoryModel.SetIsEnabled does for every line.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
            if (this.ParamDb != null)
            {
                this.ParamDb.IsEnabled = isEnabled;
            }
            if (this.ResultDb != null)
            {
                this.ResultDb.IsEnabled = isEnabled;
            }
            if (this.Archive != null)
            {
                this.Archive.IsEnabled = isEnabled;
            }
            if (this.Collector != null)
            {
                this.Collector.IsEnabled = isEnabled;
            }
            if (this.Sound != null)
            {
                this.Sound.IsEnabled = isEnabled;
            }
            if (this.TestStands != null)
            {
                this.TestStands.IsEnabled = isEnabled;
                foreach (var tse in this.TestStands.Stands)
                {
                    tse.IsEnabled = isEnabled;
                }
            }
        }
    }

    public class FMArchive : FMBaseItem
    {
        /// <summary>
        /// Filled by ChangeLineName or by the six-argument constructor; it is not serialized.
        /// </summary>
        [XmlIgnore]
        public string LineName { get; set; } = "";

        [XmlElement("Path")]
        public string Path { get; set; } = "";

        [XmlElement("AlternativePath")]
        public string AlternativePath { get; set; } = "";

        [XmlElement("PresentationPath")]
        public string PresentationPath { get; set; } = "";

        [XmlElement("PresentationReport")]
        public string PresentationReport { get; set; } = "";

        [XmlElement("PresentationReportValue")]
        public string PresentationReportValue { get; set; } = "";


        public FMArchive()
        { }

        /// <summary>
        /// Leaves LineName at "" and sets only Path, so the owning line's Name assignment must fill
        /// LineName.
        /// </summary>
        public FMArchive(string lineName, bool initialize = true)
        {
            if(initialize)
            {
                this.Path = @"D:\Archives\" + lineName;
            }
        }

        public FMArchive(string lineName, string path, string alternativePath, string presentationPath, string presentationReport, string presentationReportValue)
        {
            this.LineName = lineName;

            this.Path = path;
            this.AlternativePath = alternativePath;
            this.PresentationPath = presentationPath;
            this.PresentationReport = presentationReport;
            this.PresentationReportValue = presentationReportValue;
        }

        /// <summary>
        /// Only Path and AlternativePath are rewritten. Example: "D:\Archives\L1" with "L1" renamed
        /// to "L2" becomes "D:\Archives\L2". The presentation settings stay as they are.
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            this.LineName = newName;
            if(oldName!=null && replaceLineNameInProperties)
            {
                string path = ReplaceLineNameInProperty(this.Path, newName, oldName);
                string alternativePath = ReplaceLineNameInProperty(this.AlternativePath, newName, oldName);
                // An empty result means the old name was not in the value, so the current value is
                // kept.
                if(!string.IsNullOrEmpty(path))
                {
                    this.Path = path;
                }
                if (!string.IsNullOrEmpty(alternativePath))
                {
                    this.AlternativePath = alternativePath;
                }
            }
        }
    }

    public class FMSqlDb : FMBaseItem
    {
        [XmlIgnore]
        public string LineName { get; set; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name {
            get;
            set;
        }

        [XmlElement("Server")]
        public string Server { 
            get;
            set;
        }

        [XmlElement("User")]
        public string User { 
            get;
            set;
        }

        [XmlElement("Password")]
        public string Password { 
            get;
            set;
        }

        [XmlElement("WindowsAuthentication")]
        public bool UseWindowsAuthentication {
            get;
            set;
        }

        [XmlElement("Encryption")]
        public bool UseEncryption {
            get;
            set;
        }

        /// <summary>
        /// At construction, this type chooses the default database name suffix.
        /// </summary>
        [XmlElement("DatabaseType")]
        public QuavoriaDbType DbType {
            get;
            set;
        }


        [XmlElement("BackupPath")]
        public string BackupPath {
            get;
            set;
        }

        [XmlElement("ConnectTimeout")]
        public int ConnectTimeout { 
            get;
            set; 
        }

        public FMSqlDb()
        {
        }

        /// <summary>
        /// Example: "L1" with ResultDb gives Name "L1_ProdDb", Server "(local)", BackupPath
        /// "D:\Backup\L1", Windows authentication and timeout 3. Types other than ResultDb and
        /// ParamDb get the "_Db" suffix. User, Password and LineName stay unset.
        /// </summary>
        public FMSqlDb(string lineName, QuavoriaDbType dbType, bool initialize = true)
        {
            this.DbType = dbType;
            if (initialize)
            {
                if(dbType == QuavoriaDbType.ResultDb)
                {
                    this.Name = lineName + "_ProdDb";
                }
                else if (dbType == QuavoriaDbType.ParamDb)
                {
                    this.Name = lineName + "_ParamDb";
                }
                else
                {
                    this.Name = lineName + "_Db";
                }
                this.Server = "(local)";
                this.BackupPath = @"D:\Backup\" + lineName;
                this.UseWindowsAuthentication = true;
                this.ConnectTimeout = 3;
            }
        }

        public FMSqlDb(string lineName, QuavoriaDbType dbType, string name, string server, string backupPath, string user = "", string password = "", bool useWindowsAuthentication = true, bool useEncryption = false, int connectTimeout = 3)
        {
            this.LineName = lineName;

            this.DbType = dbType;
            this.Name = name;
            this.Server = server;
            this.BackupPath = backupPath;
            this.User = user;
            this.Password = password;
            this.UseWindowsAuthentication = useWindowsAuthentication;
            this.UseEncryption = useEncryption;
            this.ConnectTimeout = connectTimeout;
        }

        /// <summary>
        /// Returns "" for any host other than MsSqlServer, when Server is empty, or when SQL login is
        /// chosen without a user name. Example: server "(local)", database "L1_ProdDb", Windows
        /// authentication, timeout 3 gives
        /// "Server=(local);Database=L1_ProdDb;Trusted_Connection=True;Connection Timeout=3".
        /// </summary>
        public string GetConnectionString(SqlServerHost sqlDbHost)
        {
            string connectionString = "";

            if (sqlDbHost == SqlServerHost.MsSqlServer)
            {
                // Needs a non-empty Server, and either Windows authentication or a non-empty User.
                if (!(string.IsNullOrEmpty(this.Server) || string.IsNullOrEmpty(this.Server) || (string.IsNullOrEmpty(this.User) && string.IsNullOrEmpty(this.User) && !this.UseWindowsAuthentication)))
                {
                    // Windows authentication adds Trusted_Connection and leaves out User ID and
                    // Password; SQL login adds both instead. Encrypt=True appears only when
                    // UseEncryption is set, and the timeout comes last without a trailing
                    // semicolon.
                    connectionString += "Server=" + this.Server + ";" +
                                        "Database=" + Name + ";" +
                                        (!this.UseWindowsAuthentication ? "User ID=" + this.User + ";" : "") +
                                        (!this.UseWindowsAuthentication ? "Password=" + this.Password + ";" : "") +
                                        (this.UseWindowsAuthentication ? "Trusted_Connection=True;" : "") +
                                        (this.UseEncryption ? "Encrypt=True;" : "") +
                                        "Connection Timeout=" + this.ConnectTimeout.ToString();
                }
            }

            return connectionString;
        }

        /// <summary>
        /// Name and BackupPath are rewritten. Example: "L1_ProdDb" becomes "L2_ProdDb" when "L1" is
        /// renamed to "L2".
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            this.LineName = newName;
            if (oldName != null && replaceLineNameInProperties)
            {
                string name = ReplaceLineNameInProperty(this.Name, newName, oldName);
                string backupPath = ReplaceLineNameInProperty(this.BackupPath, newName, oldName);
                if (!string.IsNullOrEmpty(name))
                {
                    this.Name = name;
                }
                if (!string.IsNullOrEmpty(backupPath))
                {
                    this.BackupPath = backupPath;
                }
            }
        }
    }

    /// <summary>
    /// Collector service name of a line, by default "Quavoria.Collector.Service." followed by the
    /// line name.
    /// </summary>
    public class FMCollector : FMBaseItem
    {
        [XmlIgnore]
        public string LineName { get; set; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name
        {
            get;
            set;
        }

        public FMCollector()
        {
        }

        /// <summary>
        /// Sets only the service name; LineName is filled later by the owning line's Name
        /// assignment.
        /// </summary>
        public FMCollector(string lineName, bool initialize = true)
        {
            if (initialize)
            {
                this.Name = "Quavoria.Collector.Service." + lineName;
            }
        }

        public FMCollector(string lineName, string name)
        {
            this.LineName = lineName;
            this.Name = name;
        }

        /// <summary>
        /// Example: "Quavoria.Collector.Service.L1" becomes "Quavoria.Collector.Service.L2" when
        /// the line is renamed from "L1" to "L2" with rewriting on.
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            this.LineName = newName;
            if (oldName != null && replaceLineNameInProperties)
            {
                string serviceName = ReplaceLineNameInProperty(this.Name, newName, oldName);
                if (!string.IsNullOrEmpty(serviceName))
                {
                    this.Name = serviceName;
                }
            }
        }

    }

    public class FMSound : FMBaseItem
    {
        [XmlIgnore]
        public string LineName { get; set; }

        [XmlElement("WavPath")]
        public string WavPath
        {
            get;
            set;
        }

        [XmlElement("CompressedWavPath")]
        public string CompressedWavPath
        {
            get;
            set;
        }

        [XmlElement("WavFromTestStand")]
        public bool WavFromTestStand
        {
            get;
            set;
        }


        [XmlElement("CompressedWavFromTestStand")]
        public bool CompressedWavFromTestStand
        {
            get;
            set;
        }


        public FMSound()
        {
        }

        /// <summary>
        /// Both folders default to the same path, and both from-test-stand flags start false.
        /// </summary>
        public FMSound(string lineName, bool initialize = true)
        {
            if (initialize)
            {
                this.WavPath = @"D:\Sound\" + lineName;
                this.CompressedWavPath = @"D:\Sound\" + lineName;
                this.WavFromTestStand = false;
                this.CompressedWavFromTestStand = false;
            }
        }

        public FMSound(string lineName, string wavPath, string compressedWavPath)
        {
            this.LineName = lineName;

            this.WavPath = wavPath;
            this.CompressedWavPath = compressedWavPath;
        }

        /// <summary>
        /// Rewrites both sound folders in the same way as the archive paths, keeping a value when
        /// the old name is absent.
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            this.LineName = newName;
            if (oldName != null && replaceLineNameInProperties)
            {
                string wavPath = ReplaceLineNameInProperty(this.WavPath, newName, oldName);
                string compressedWavPath = ReplaceLineNameInProperty(this.CompressedWavPath, newName, oldName);
                if (!string.IsNullOrEmpty(wavPath))
                {
                    this.WavPath = wavPath;
                }
                if (!string.IsNullOrEmpty(compressedWavPath))
                {
                    this.CompressedWavPath = compressedWavPath;
                }
            }
        }
    }

    public class FMTestStands : FMBaseItem
    {
        [XmlIgnore]
        public string LineName { get; set; }

        /// <summary>
        /// Each stand is written as a TestStand element inside the list element.
        /// </summary>
        [XmlArrayItem("TestStand")]
        public List<FMTestStand> Stands
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with an empty list so the stand loops in PropagateLineName and SetIsEnabled have
        /// something to iterate.
        /// </summary>
        public FMTestStands()
        {
            this.Stands = new List<FMTestStand>();
        }

        public FMTestStands(string lineName)
        {
            this.LineName = lineName;
            this.Stands = new List<FMTestStand>();
        }

        /// <summary>
        /// Stores the given list itself, so later changes to that list show up here.
        /// </summary>
        public FMTestStands(string lineName, List<FMTestStand> testStands)
        {
            this.LineName = lineName;

            this.Stands = testStands;
        }

        /// <summary>
        /// Does nothing, so LineName keeps its constructor value and is not updated by a rename.
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            return;
        }

    }

    public class FMTestStand : FMBaseItem
    {
        [XmlIgnore]
        public string LineName { get; set; }

        [XmlElement("Name")]
        public string Name
        {
            get;
            set;
        }

        [XmlElement("IP")]
        public string IP
        {
            get;
            set;
        }

        [XmlElement("WavPath")]
        public string WavPath
        {
            get;
            set;
        }

        [XmlElement("CompressedWavPath")]
        public string CompressedWavPath
        {
            get;
            set;
        }

        public FMTestStand()
        {
        }

        /// <summary>
        /// Sets only the two sound folders; Name, IP and LineName stay unset.
        /// </summary>
        public FMTestStand(string lineName, bool initialize = true)
        {
            if (initialize)
            {
                this.WavPath = @"D:\Sound\" + lineName;
                this.CompressedWavPath = @"D:\Sound\" + lineName;
            }
        }

        public FMTestStand(string lineName, string name, string ip, string wavPath, string compressedWavPath)
        {
            this.LineName = lineName;

            this.Name = name;
            this.IP = ip;
            this.WavPath = wavPath;
            this.CompressedWavPath = compressedWavPath;
        }

        /// <summary>
        /// Does nothing, so a stand's folders are never rewritten when its line is renamed.
        /// </summary>
        public override void ChangeLineName(string newName, string oldName, bool replaceLineNameInProperties = false)
        {
            return;
        }
    }

    /// <summary>
    /// Wraps a single ResultDbConnectionSettings so it can be handled as one object.
    /// </summary>
    public class ResultDbConnectionSettingsContainer
    {
        public ResultDbConnectionSettings ResultDbConnectionSettings { get; set; }

        public ResultDbConnectionSettingsContainer()
        {

        }

        public ResultDbConnectionSettingsContainer(ResultDbConnectionSettings resultDbConnectionSettings)
        {
            this.ResultDbConnectionSettings = resultDbConnectionSettings;
        }
    }

    public class ResultDbConnectionSettings
    {
        public string Authentication { get; set; }
        /// <summary>
        /// CommandTimeout 30 and ConnectionTimeout 5 apply when an instance is built through the
        /// parameterless constructor and the values are not set.
        /// </summary>
        public int CommandTimeout { get; set; } = 30;
        public int ConnectionTimeout { get; set; } = 5;
        public bool Encryption { get; set; }
        public string Database { get; set; }
        public string Label { get; set; }
        public string Login1 { get; set; }
        public string Login2 { get; set; }
        public string Provider { get; set; }
        public string Server { get; set; }

        public ResultDbConnectionSettings()
        {

        }

        public ResultDbConnectionSettings(string authentication, int commandTimeout, int connectionTimeout, bool encryption, string database, string label, string login1, string login2, string provider, string server)
        {
            this.Authentication = authentication;
            this.CommandTimeout = commandTimeout;
            this.ConnectionTimeout = connectionTimeout;
            this.Encryption = encryption;
            this.Database = database;
            this.Label = label;
            this.Login1 = login1;
            this.Login2 = login2;
            this.Provider = provider;
            this.Server = server;
        }
    }
}
