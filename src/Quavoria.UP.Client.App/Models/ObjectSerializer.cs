/*
 * Reads and writes ILocalSerializableObject types as XML files named after the type, and reports
 * every failure through UiMessage instead of throwing. Deserialize looks in the given directory. A
 * missing file produces a default instance that CreateNew immediately writes out, while an
 * unreadable or malformed file yields a default that is not saved. Serialize takes no directory,
 * so it always writes relative to the process's current directory.
 */
using Quavoria.UP.Client.App.LangResources;
using System;
using System.IO;
using System.Xml.Serialization;
using Quavoria.Project;

namespace Quavoria.UP.Client.App.Models
{
    public interface ILocalSerializableObject
    {
        string InstancePath { get; set; }
        
    }

    public static class LocalObjectSerializer<T> where T : ILocalSerializableObject, new()
    {
        /// <summary>
        /// Example: for T = AppConfig, 'D:\cfg' and 'D:\cfg\' both give 'D:\cfg\AppConfig.xml', and
        /// an empty directory gives just 'AppConfig.xml'; the name depends only on T.
        /// </summary>
        static string GetFilename(ILocalSerializableObject so, string workingDirectory="")
        {
            var filename = "";
            Type itemType = typeof(T);

            if (itemType != null)
            {
                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    if (workingDirectory.EndsWith(@"\"))
                    {
                        filename = workingDirectory + itemType.Name + ".xml";
                    }
                    else
                    {
                        filename = workingDirectory+ @"\" + itemType.Name + ".xml";
                    }
                      
                }
                else
                {
                    filename = itemType.Name + ".xml";
                }
                
            }
            return filename;
        }

        static public void Serialize(ILocalSerializableObject so)
        {
            var filename = GetFilename(so);
            try
            {
                // FileMode.Create overwrites an existing file; the outer catch reports failures to
                // open it and the inner one failures while writing XML.
                using (FileStream fsout = new FileStream(filename, FileMode.Create))
                {
                    try
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(T)); 
                        xs.Serialize(fsout, so);
                    }
                    catch (Exception ex)
                    {
                        UiMessage.Display(filename + " " + LangResource.ObjectSerializer_SerFail + LangResource.General_MsgDetails, ex.Message, UiMessage.eType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                UiMessage.Display(filename + " " + LangResource.ObjectSerializer_SerFileFail + LangResource.General_MsgDetails, ex.Message, UiMessage.eType.Error);
            }
        }

        static public T Deserialize(ILocalSerializableObject so, string workingDirectory="")
        {
            var filename = GetFilename(so, workingDirectory);
            try
            {
               
                // Catch order matters: FileNotFoundException must come before the general handler
                // so that a missing file is created instead of reported as an error. A missing
                // directory throws a different exception and goes to the general handler.
                using (FileStream fsin = new FileStream(filename, FileMode.Open))
                {
                    try
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(T));
                        return (T)xs.Deserialize(fsin);
                    }
                    catch (Exception)
                    {
                        UiMessage.Display(filename + " " + LangResource.ObjectSerializer_DeSerFail + LangResource.General_MsgDetails, "", UiMessage.eType.Error);
                        return DefaultInstance();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                UiMessage.Display(filename + " " + LangResource.ObjectSerializer_DeSerFailCreate, "", UiMessage.eType.Info);
                return CreateNew(filename);
            }
            catch (Exception)
            {
                UiMessage.Display(filename + " " + LangResource.ObjectSerializer_DeSerFileFail + LangResource.General_MsgDetails, "", UiMessage.eType.Error);
                return DefaultInstance();
            }
        }
        static T CreateNew(string path)
        {
            // Uses the parameterless constructor, so T's constructor defaults are what gets saved;
            // InstancePath is set to the looked-up file name before writing.
            var newInstance = new T();
            newInstance.InstancePath = path;
            Serialize(newInstance);
            return newInstance;
        }
        static T DefaultInstance()
        {
            return new T();
        }

    }
}
