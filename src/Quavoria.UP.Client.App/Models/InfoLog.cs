/*
 * Keeps an XML-persisted list of log entries, filtered by a severity level. PrintToLog numbers
 * each incoming item and stores it only if its message type passes LogLevel. SaveToXML and
 * RestoreFromXML move the whole log and its level to and from the type-named file through
 * LocalObjectSerializer.
 */
using Quavoria.Project;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Quavoria.UP.Client.App.Models
{
    /// <summary>
    /// Higher values keep more: None stores nothing and All stores every type.
    /// </summary>
    public enum LogLevel
    {
        None = 1,
        ErrorsOnly = 2,
        ErrorsAndWarnings = 3,
        All=4

    }
    public class InfoItem
    {
        public int Id { get; set; } 
        public DateTime Date { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public string Type { get; set; }
        public UiMessage.eType MessageType { get; set; }
    }

    public class InfoLog : ILocalSerializableObject
    {
        public string InstancePath { get; set; }

        [XmlElement]
        public LogLevel LogLevel { get; set; }

        [XmlArray]
        [XmlArrayItem("LogItem")]
        public ObservableCollection<InfoItem> Log { get; set; } = new ObservableCollection<InfoItem>();

        public InfoLog()
        {
            LogLevel = LogLevel.ErrorsAndWarnings;
            InstancePath = @"C:\Quavoria\Analysis\WebPalViewer\";
        }

        public InfoLog(string instancePath)
        {
            LogLevel = LogLevel.ErrorsAndWarnings;
            InstancePath = instancePath;
        }

        public InfoLog(string instancePath, LogLevel logLevel)
        {
            InstancePath = instancePath;
            LogLevel = logLevel;
        }

        public void PrintToLog(InfoItem infoItem)
        {
            // Ids continue from the largest stored id, not the count, so with ids 1, 2 and 5
            // stored the next is 6. An item the level then rejects still gets an id but is not
            // kept, so the next item receives the same number.
            if (Log.Count == 0)
            {
                infoItem.Id = 1;
            }
            else
            {
                infoItem.Id = Log.Max(i => i.Id)+1;
            }


            if (LogLevel == LogLevel.All)
            {
                Log.Add(infoItem);
            }
            else if (LogLevel == LogLevel.ErrorsAndWarnings)
            {
                // Info and any other types are dropped at this level.
                if (infoItem.MessageType == UiMessage.eType.Error |
                    infoItem.MessageType == UiMessage.eType.Warning|
                    infoItem.MessageType == UiMessage.eType.Fatal)
                {
                    Log.Add(infoItem);
                }
                
            }
            else if (LogLevel == LogLevel.ErrorsOnly)
            {
                if (infoItem.MessageType == UiMessage.eType.Error|
                   infoItem.MessageType == UiMessage.eType.Fatal)
                {
                    Log.Add(infoItem);
                }
                
            }

        }

        public void SaveToXML()
        {
            LocalObjectSerializer<InfoLog>.Serialize(this);
        }

        public InfoLog RestoreFromXML()
        {
            // Reads from the current directory and returns a new object, so callers must use the
            // return value.
            return LocalObjectSerializer<InfoLog>.Deserialize(this, Environment.CurrentDirectory);
        }

    }

}
