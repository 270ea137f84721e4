/*
 * Imports lines from a project XML file into the factory model. The constructor or
 * ImportProjectFile loads the file's root element, and InsertAcwProjectIntoLines must run after
 * that. It lists the distinct line names, builds a new FMLine for each from that line's session
 * key/value pairs, and appends it as an FMLineViewModel marked IsAdded, unless a line with the
 * same name is already in the collection. Setting Success also sets Failure to its opposite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class ProjectDataFileViewModel : ViewModelBase
    {
        public string Name { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Holds the root element of the loaded file. It stays null if no file has been loaded or
        /// the file does not exist, and LineList and InsertLineSection both read it.
        /// </summary>
        private XElement m_projectDataRoot = null;

        public ProjectDataFileViewModel(){}
        public ProjectDataFileViewModel(string acwProjectFile)
        { 
            Path = acwProjectFile;
            Name = System.IO.Path.GetFileName(acwProjectFile);
            m_projectDataRoot = ReadXml(acwProjectFile);
        }
        private bool success;
        public bool Success
        {
            get { return success; }
            set { success = value; Failure = !value; OnPropertyChanged("Success"); }
        }
        private bool processing;
        public bool Processing
        {
            get { return processing; }
            set { processing = value; OnPropertyChanged("Processing"); }
        }
        private bool failure;
        public bool Failure
        {
            get { return failure; }
            set { failure = value; OnPropertyChanged("Failure"); }
        }

        public void ImportProjectFile(string acwProjectFile)
        {
            Path = acwProjectFile;
            Name = System.IO.Path.GetFileName(acwProjectFile);
            OnPropertyChanged(nameof(Name));
            m_projectDataRoot = ReadXml(acwProjectFile);
        }

        /// <summary>
        /// Shows an error and returns false when the file lists no line names. Otherwise it inserts
        /// each line and returns true, even if some lines were skipped as duplicates.
        /// </summary>
        public bool InsertAcwProjectIntoLines(ObservableCollection<FMLineViewModel> lines)
        {
            List<string> lineList = LineList();

            if (lineList.Count == 0)
            {
                UiMessage.Display("The AcwProject files contains no lines.", "The AcwProject files contains no lines.", UiMessage.eType.Error);
                return false;
            }

            foreach (string acwLine in lineList)
            {
                InsertLineSection(acwLine, lines);
            }

            return true;
        }

        private void InsertLineSection(string lineName, ObservableCollection<FMLineViewModel> lines)
        {
            // Only the first Line element with this name is read. LineList has already merged
            // repeated names, so sessions in later elements with the same name are not imported.
            XElement lineSessionElements = m_projectDataRoot
                .Elements("Line")
                .Where(sect => ((string)sect.Attribute("Name")) == lineName)
                .FirstOrDefault();
            if (lineSessionElements != null)
            {
                FMLine line = new FMLine(lineName, false);
                // Windows authentication starts off, so it is on only if a
                // ResultDbIntegratedSecurity entry read in the loop below turns it on.
                line.ResultDb.UseWindowsAuthentication = false;
                foreach (XElement session in lineSessionElements.Elements("session"))
                {
                    // Each session element needs both key and value attributes; if either is
                    // missing, .Value throws.
                    string key = session.Attribute("key").Value;
                    string value = session.Attribute("value").Value;
                    ReadLineEntries(line, key, value);
                }
                // The line is enabled only after all entries are applied. Its view model has no
                // parent, so it becomes a root node.
                line.SetIsEnabled(true);
                FMLineViewModel lineVM = new FMLineViewModel(line, null);
                lineVM.IsAdded = true;
                // Duplicates are judged by line name: a line already in the collection is kept and
                // the newly built one is dropped.
                if (!lines.Any(i => i.Name == lineVM.Name))
                {
                    lines.Add(lineVM);
                }
            }
        }

        /// <summary>
        /// Returns the first non-empty segment between backslashes; \\srv01\wav splits into "", "",
        /// "srv01", "wav" and gives "srv01". A value without backslashes is returned whole, and an
        /// empty value gives "".
        /// </summary>
        private string ParseIp(string value)
        {
            string ip = "";
            string[] temp = value.Split("\\".ToCharArray());
            if (temp.Any(i => !string.IsNullOrEmpty(i)))
                ip = temp.Where(i => !string.IsNullOrEmpty(i)).First();
            return ip;
        }

        private void ReadLineEntries(FMLine line, string key, string value)
        {
            // The order of these tests matters because they use Contains. A "CompressedWavPath-"
            // key also contains "WavPath-", and each prefixed key also contains its plain form, so
            // the most specific test must come first.
            if (key.Contains("CompressedWavPath-"))
            {
                line.Sound.CompressedWavFromTestStand = true;
                // The stand name is everything after the first hyphen, so
                // "CompressedWavPath-Stand-2" gives "Stand-2".
                string testStand = key.Substring(key.IndexOf("-") + 1);
                FMTestStand stand = new FMTestStand(line.Name, true) { Name = testStand, IP = ParseIp(value), CompressedWavPath = value };
                // When a stand with this name already exists, the new stand is dropped and the
                // existing one keeps its old IP but takes this path.
                if (line.TestStands.Stands.Any(i => i.Name == testStand))
                {
                    stand = line.TestStands.Stands.Where(i => i.Name == testStand).First();
                    stand.CompressedWavPath = value;
                }
                else
                {
                    line.TestStands.Stands.Add(stand);
                }
            }
            else if (key.Contains("WavPath-"))
            {
                line.Sound.WavFromTestStand = true;
                string testStand = key.Substring(key.IndexOf("-") + 1);
                // A stand first created by a compressed key already exists at this point, so it
                // takes this WavPath instead of a second stand being made.
                FMTestStand stand = new FMTestStand(line.Name, true) { Name = testStand, IP = ParseIp(value), WavPath = value };
                if (line.TestStands.Stands.Any(i => i.Name == testStand))
                {
                    stand = line.TestStands.Stands.Where(i => i.Name == testStand).First();
                    stand.WavPath = value;
                }
                else
                {
                    line.TestStands.Stands.Add(stand);
                }
            }
            else if (key.Contains("CompressedWavPath"))
            {
                line.Sound.CompressedWavFromTestStand = false;
                line.Sound.CompressedWavPath = value;
            }
            else if (key.Contains("WavPath"))
            {
                line.Sound.WavFromTestStand = false;
                line.Sound.WavPath = value;
            }
            else if (key.Contains("Rapport-"))
            {
                line.Archive.PresentationReport = key.Substring(key.IndexOf("-") + 1);
                line.Archive.PresentationReportValue = value;
            }
            // This switch runs after the chain above whatever that chain did. A plain "WavPath"
            // key is therefore applied twice, with the same value.
            switch (key)
            {
                case "ResultDbServer":
                    line.ResultDb.Server = value;
                    break;
                case "ResultDatabase":
                    line.ResultDb.Name = value;
                    break;
                case "ResultDbUserId":
                    line.ResultDb.User = value;
                    break;
                case "ResultDbPassword":
                    line.ResultDb.Password = value;
                    break;
                case "ResultDbIntegratedSecurity":
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case; any
                    // other text throws a FormatException.
                    line.ResultDb.UseWindowsAuthentication = Convert.ToBoolean(value);
                    break;
                case "ArchiveSearchPath":
                    // ArchiveSearchPath is appended after any existing path, while
                    // ExternalSystemMapPath is put in front. With map M and search S, both become
                    // parts of one backslash-joined path with M first, whichever key is read
                    // first.
                    if (string.IsNullOrEmpty(line.Archive.Path))
                    {
                        line.Archive.Path = value;
                    }
                    else
                    {
                        line.Archive.Path = ConcatWSeparator.Concat(line.Archive.Path, "\\", value);
                    }
                    break;
                case "ArchiveSearchPathLocal":
                    line.Archive.AlternativePath = value;
                    break;
                case "ExternalSystemMapPath":
                    if (string.IsNullOrEmpty(line.Archive.Path))
                    {
                        line.Archive.Path = value;
                    }
                    else
                    {
                        line.Archive.Path = ConcatWSeparator.Concat(value, "\\", line.Archive.Path);
                    }
                    break;
                case "WavPath":
                    line.Sound.WavPath = value;
                    break;
                case "PresentationPath":
                    line.Archive.PresentationPath = value;
                    break;
                case "IgnoreLineInConnectionTest":
                    line.IgnoreInConnectionTest = System.Convert.ToBoolean(value);
                    break;
                case "SerialDateSortRegExp":
                    break;
                case "SerialDateSortRegExpGrouping":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Collects each distinct Line name in file order and skips "$AllLinesOverview". A Line
        /// element without a Name attribute makes .Value throw.
        /// </summary>
        private List<string> LineList()
        {
            List<string> lineList = new List<string>();
            List<XElement> lines = m_projectDataRoot.Elements("Line").ToList();
            foreach (XElement element in lines)
            {
                string lineName = element.Attribute("Name").Value;
                if (lineName != "$AllLinesOverview" && !lineList.Contains(lineName))
                {
                    {
                        lineList.Add(lineName);
                    }
                }
            }
            return lineList;
        }

        /// <summary>
        /// Returns null when the file does not exist. Any error while opening or parsing is
        /// replaced by a plain Exception that names the file but does not carry the original error.
        /// </summary>
        private XElement ReadXml(string fileName)
        {
            XElement rootElement = null;

            try
            {
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    var fileStream = fileInfo.OpenRead();
                    rootElement = XDocument.Load(fileStream).Root;
                    fileStream.Close();
                }
                return rootElement;
            }
            catch (Exception e)
            {
                throw new Exception("Cannot access project file " + fileName);
            }
        }
    }
}
