using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Quavoria.UP.Base.LangResources;

namespace Quavoria.UP.Base.Utility
{
    public static class Util
    {
        public static string ObfuscateText(string text)
        {
            // Padding source whose last delta characters fill short input up to minLenght; its
            // length equals minLenght, so Substring(minLenght - delta) yields exactly delta
            // characters.
            string lastResortValue = @"_Birkenstrasse123";
            const int minLenght = 17;

            int originalLenght = (text.Length);
            // 72 is the code of 'H', the header kept when no padding is added.
            int hConverted = 72;
            char csHleader = (char)hConverted;
            int multi = 5;

            // The stride multi starts at 5 and moves through the primes 7, 13, 23 and 37 until it
            // no longer divides the length, falling back to 1. A prime that is not a divisor is
            // coprime with the length, so i -> multi*i mod length hits every slot once. Example:
            // length 21 is over 19 so it takes 7, 21 % 7 == 0 so it takes 13, and 21 % 13 = 8 so
            // it stays 13.
            if (text.Length > 19
                || text.Length % 5 == 0)
            {
                multi = 7;
            }
            if (text.Length % multi == 0
                || text.Length > 40)
            {
                multi = 13;
            }
            if (text.Length % multi == 0)
            {
                multi = 23;
            }
            if (text.Length % multi == 0)
            {
                multi = 37;
            }
            if (text.Length % multi == 0)
            {
                multi = 1;
            }

            // Short input is padded to exactly 17 characters, and the header records the original
            // length as 72 + length, so 3 characters give header code 75.
            if (originalLenght < minLenght)
            {
                int delta = minLenght - originalLenght;
                text = text + lastResortValue.Substring(minLenght - delta);
                csHleader = (char)(hConverted + originalLenght);
            }

            // Two slots are added in front: the header, then the stride stored as character code
            // 97 + multi, followed by the permuted characters.
            char[] conc = new char[text.Length + 2];
            char plausability = (char)(97 + multi);

            conc[0] = csHleader;
            conc[1] = plausability;
            for (int i = 0; i < text.Length; i++)
            {
                // Character i lands at slot (multi*i mod length) + 2; for a 3-character input
                // padded to 17 with multi 5, i = 0, 1, 2 go to slots 2, 7, 12.
                int pos = ((multi * i) % text.Length) + 2;
                int splitChar = text[i];
                conc[pos] = (char)(splitChar + 1);
            }
            string result = new string(conc);
            return result;
        }

        /// <summary>
        /// Rebuilds the stride from the second character and the permuted length from the total
        /// length. It then reads each original character from its slot and lowers its code by one.
        /// Null or empty input returns an empty string.
        /// </summary>
        public static string ObfuscateBack(string result)
        {
            if (string.IsNullOrEmpty(result))
                return "";
            int hConverted = 72;// (char)'H';
            // This is the length of the permuted block including padding; the slot formula must
            // use it, not the original length, to land on the same positions.
            int originalLenghtReplace = result.Length-2;
            int originalLenght = originalLenghtReplace;
            // A header other than 'H' means padding was added, and header minus 72 is the original
            // length.
            if(result.First().ToString() != "H")
                originalLenght = result.First() - hConverted;
            int multiRevers = (result[1] - 97);

            char[] conc = new char[originalLenght];

            // Only the first originalLenght positions are mapped back, so padding characters are
            // never read.
            for (int i = 0; i < originalLenght; i++)
            {
                int pos = ((multiRevers * i) % originalLenghtReplace) + 2;
                int redReplace =  result[pos];
                char red = (char)(redReplace - 1);

                conc[i] = red;
            }
            return new string(conc);
        }

        /// <summary>
        /// Each listed character becomes one space, so "a/b:c" gives "a b c" and the length is
        /// unchanged. Regex.Escape keeps metacharacters such as '(' and '|' literal inside the
        /// bracket class.
        /// </summary>
        public static string ReplaceSpecialCharacters(string text)
        {
            string specialChars = System.Text.RegularExpressions.Regex.Escape(@"@&'()<>#*'\,|^?/:");
            string regex = "[" + specialChars + "]";
            return System.Text.RegularExpressions.Regex.Replace(text, regex, " ");
        }

        /// <summary>
        /// Removes every single quote, so it's becomes its; null and empty input are returned
        /// unchanged.
        /// </summary>
        public static string CheckString4SQLServerCompatibility(string inputString)
        {
            string outputString = "";

            // empty string, simply take it over
            if (string.IsNullOrEmpty(inputString))
            {
                outputString = inputString;
            }
            else if(inputString.Contains("'"))
            {
                outputString = inputString.Replace("'", "");
            }
            else
            {
                outputString = inputString;
            }
            return outputString;
        }

        /// <summary>
        /// Appends one backslash unless the path already ends with one; the path must be non-empty,
        /// since Last() throws on an empty sequence.
        /// </summary>
        public static string CheckTrailingBackslash(string path)
        {
            if (path.Last() != char.Parse("\\"))
                return path + "\\";
            return path;
        }

        /// <summary>
        /// Builds the cartesian product of the lists, taking them in key order so each combination
        /// holds one element per set in that order. Keys "a"-&gt;{1,2} and "b"-&gt;{3,4} give
        /// [1,3], [2,3], [1,4], [2,4]. Any empty list yields no combinations, and an empty
        /// SortedList throws at Values[0].
        /// </summary>
        public static List<List<T>> AllCombinationsOf<T>(SortedList<string, List<T>> sets)
        {
            List<List<T>> combinations = new List<List<T>>();

            // Initialize combinations with the elements of the first set
            foreach (T value in sets.Values[0])
                combinations.Add(new List<T> { value });

            // Add the elements of each other set to each combination in the set of combinations
            foreach (KeyValuePair<string, List<T>> set in sets.Skip(1))
                combinations = AddExtraSet(combinations, set.Value);

            return combinations;
        }

        /// <summary>
        /// The outer loop runs over the new values, so results are grouped by value. Each result is
        /// a fresh copy of its combination, so extending one combination with several values never
        /// makes the copies share a list.
        /// </summary>
        private static List<List<T>> AddExtraSet<T>(List<List<T>> combinations, List<T> set)
        {
            return
            (
                from value in set
                from combination in combinations
                select new List<T>(combination) { value }
            ).ToList();
        }

        /// <summary>
        /// Looks the key up in LangResource for the current UI culture with the ResourceManager's
        /// fallback; a missing key yields null.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            return LangResource.ResourceManager.GetString(key);
        }

        /// <summary>
        /// Wraps the value in double quotes so a path containing spaces stays one command-line
        /// argument; the value itself is inserted as is.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>
        /// SevenZipFile
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="compressOrUncompress"></param>
        /// <returns></returns>
        public static string SevenZipFile(string filePath, bool compressOrUncompress, string remoteServer = null)
        {
            // Compressing writes <dir>\<name>.7z beside filePath using Tools\7za.exe under
            // filePath's directory. Extracting unpacks filePath into its own directory and returns
            // an empty string. The exit code of 7za is not read.
            string resultPath = "";

            if (compressOrUncompress)
            {
                resultPath = Path.GetDirectoryName(filePath) + "\\" + Path.GetFileNameWithoutExtension(filePath) + ".7z";

                if (string.IsNullOrEmpty(remoteServer))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe";
                    info.Arguments = "a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                    Process.Start(info).WaitForExit();
                }
                else
                {
                    // Remote mode runs the same 7za command on remoteServer through PsExec from
                    // Tools\PSTools, and all paths are passed unchanged, so they must resolve the
                    // same way on that server.
                    Process process = new Process();

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = Path.GetDirectoryName(filePath) + "\\Tools\\PSTools\\PsExec.exe";
                    process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe") + " a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                    process.Start();
                    process.WaitForExit();
                }
            }
            else
            {
                if (string.IsNullOrEmpty(remoteServer))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe";
                    // The e command extracts into the -o directory without stored folder paths,
                    // and -y answers yes to every prompt.
                    info.Arguments = "e " + QuoteArgument(filePath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                    Process.Start(info).WaitForExit();
                }
                else
                {
                    Process process = new Process();

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = Path.GetDirectoryName(filePath) + "\\Tools\\PSTools\\PsExec.exe";
                    process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe") + " e " + QuoteArgument(filePath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                    process.Start();
                    process.WaitForExit();
                }
            }
            return resultPath;
        }

        /// <summary>
        /// SevenZipFileWithTimeStamp
        /// </summary>
        /// <param name="filePath">Mandatory if restore</param>
        /// <param name="loginTime">Mandatory if new backup</param>
        /// <param name="compressOrUncompress"></param>
        /// <returns></returns>
        public static bool SevenZipFileWithTimeStamp(string filePath, string _zipToolPath, string _remoteZipToolPath, bool compressOrUncompress, DateTime loginTime = new DateTime(), string remoteServer = null, string backupPath = "")
        {
            bool success = false;
            string resultPath = "";
            // zipTool gets a backslash before 7za.exe, but _remoteZipToolPath is joined directly,
            // so it must already end with a separator.
            string zipTool = _zipToolPath + "\\7za.exe";
            string pstoolsTool = _remoteZipToolPath + "PsExec.exe";

            // A default loginTime stands for no time given, and the current UTC time is used
            // instead; a given loginTime is formatted as is, without UTC conversion.
            if (loginTime != new DateTime())
            {
                if (string.IsNullOrEmpty(backupPath))
                    resultPath = Path.GetDirectoryName(filePath) + "\\Backup\\" + Path.GetFileNameWithoutExtension(filePath) + "_" + loginTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".7z";
                else
                    resultPath = backupPath + "\\" + Path.GetFileNameWithoutExtension(filePath) + "_" + loginTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".7z";
            }
            else
            {
                if (string.IsNullOrEmpty(backupPath))
                    resultPath = Path.GetDirectoryName(filePath) + "\\Backup\\" + Path.GetFileNameWithoutExtension(filePath) + "_" + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd_HH-mm-ss") + ".7z";
                else
                    resultPath = backupPath + "\\" + Path.GetFileNameWithoutExtension(filePath) + "_" + DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd_HH-mm-ss") + ".7z";
            }

            // Errors while building resultPath above propagate, while any exception from here on,
            // such as a missing 7za.exe, ends in return false.
            try
            {
                if (compressOrUncompress)
                {
                    if (string.IsNullOrEmpty(remoteServer))
                    {
                        ProcessStartInfo info = new ProcessStartInfo();
                        info.FileName = zipTool;
                        info.Arguments = "a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                        Process.Start(info).WaitForExit();
                    }
                    else
                    {
                        Process process = new Process();

                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.FileName = pstoolsTool;
                        process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(zipTool) + " a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                        process.Start();
                        process.WaitForExit();
                    }
                    // success only means the process started and exited, not that 7za reported
                    // success.
                    success = true;
                }
                else
                {
                    // A restore finds its archive only by rebuilding the same name, so loginTime
                    // and backupPath must match those used when the archive was written. A missing
                    // archive returns false without running anything. The existence test runs on
                    // this machine even when remoteServer is set.
                    if (File.Exists(resultPath))
                    {
                        if (string.IsNullOrEmpty(remoteServer))
                        {
                            ProcessStartInfo info = new ProcessStartInfo();
                            info.FileName = zipTool;
                            info.Arguments = "e " + QuoteArgument(resultPath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                            Process.Start(info).WaitForExit();
                        }
                        else
                        {
                            Process process = new Process();

                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.FileName = pstoolsTool;
                            process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(zipTool) + " e " + QuoteArgument(resultPath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                            process.Start();
                            process.WaitForExit();
                        }
                        success = true;
                    }
                }
                return success;
            }
            catch (Exception ex)
            {  }
            return false;
        }

        /// <summary>
        /// SevenZipFileWithKeyword
        /// </summary>
        /// <param name="filePath">Mandatory if restore</param>
        /// <param name="keyword">Mandatory if new backup</param>
        /// <param name="compressOrUncompress"></param>
        /// <returns></returns>
        public static string SevenZipFileWithKeyword(string filePath, bool compressOrUncompress, string keyword = "Current", string remoteServer = null)
        {
            // Compressing writes <name>_<keyword>.7z beside filePath, <name>_Current.7z by
            // default; extracting unpacks filePath itself into its directory and returns an empty
            // string. Locally 7za.exe is taken straight from filePath's directory, while the
            // remote form starts PsExec from PSTools there and points it at Tools\7za.exe.
            string resultPath = "";

            if (compressOrUncompress)
            {
                resultPath = Path.GetDirectoryName(filePath) + "\\" + Path.GetFileNameWithoutExtension(filePath) + "_" + keyword + ".7z";

                if (string.IsNullOrEmpty(remoteServer))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = Path.GetDirectoryName(filePath) + "\\7za.exe";
                    info.Arguments = "a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                    Process.Start(info).WaitForExit();
                }
                else
                {
                    Process process = new Process();

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = Path.GetDirectoryName(filePath) + "\\PSTools\\PsExec.exe";
                    process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe") + " a " + QuoteArgument(resultPath) + " " + QuoteArgument(filePath) + " -y";
                    process.Start();
                    process.WaitForExit();
                }
            }
            else
            {
                if (string.IsNullOrEmpty(remoteServer))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = Path.GetDirectoryName(filePath) + "\\7za.exe";
                    info.Arguments = "e " + QuoteArgument(filePath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                    Process.Start(info).WaitForExit();
                }
                else
                {
                    Process process = new Process();

                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = Path.GetDirectoryName(filePath) + "\\PSTools\\PsExec.exe";
                    process.StartInfo.Arguments = QuoteArgument(@"\\" + remoteServer) + " " + QuoteArgument(Path.GetDirectoryName(filePath) + "\\Tools\\7za.exe") + " e " + QuoteArgument(filePath) + " " + QuoteArgument("-o" + Path.GetDirectoryName(filePath)) + " -y";
                    process.Start();
                    process.WaitForExit();
                }
            }
            return resultPath;
        }



        public static List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            // Patterns are separated by '|', so "*.mdf|*.ldf" runs two searches and a file
            // matching both is listed twice; the merged list is sorted with the default string
            // comparer.
            string[] searchPatterns = searchPattern.Split('|');
            List<string> files = new List<string>();
            foreach (string sp in searchPatterns)
                files.AddRange(Directory.GetFiles(path, sp, searchOption));
            files.Sort();
            return files;
        }

        /// <summary>
        /// excludeFile is a full path here, used for the directory; its base name is compared with
        /// the file names below.
        /// </summary>
        public static void DeleteFilesOnServer(string excludeFile, int backupsToKeep)
        {
            /*
             * Delete Databases on Server (*.mdf, *_log.ldf)
             */
            foreach (string file in GetFiles(Path.GetDirectoryName(excludeFile), "*.mdf|*.ldf|*.bak", SearchOption.TopDirectoryOnly))
            {
                // Contains tests the full path, so 'ParamDb_' in the directory name also matches.
                // With ParamDb_A.mdf as excludeFile, ParamDb_B.mdf is deleted and ParamDb_A.mdf is
                // kept.
                if (file.Contains("ParamDb_") && Path.GetFileNameWithoutExtension(file) != Path.GetFileNameWithoutExtension(excludeFile))
                {
                    File.Delete(file);
                }
                // The excluded database's own backup, such as ParamDb_A.bak, is deleted too,
                // although the first test spares it.
                if (Path.GetFileName(file) == Path.GetFileNameWithoutExtension(excludeFile) + ".bak")
                {
                    File.Delete(file);
                }
            }

            /*
             * Delete Backups on Server (*.7z)
             */
            List<string> files = Directory.GetFiles(Path.GetDirectoryName(excludeFile), "*.7z").ToList();
            // Archives are keyed by the timestamp parsed from the last two name parts after
            // splitting on '_', so a name must end in _yyyy-MM-dd_HH-mm-ss; other names are
            // skipped. Two archives with the same timestamp throw.
            SortedList<DateTime, string> paths = new SortedList<DateTime, string>();
            foreach (string file in files)
            {
                if (file.Contains("ParamDb_") && Path.GetFileNameWithoutExtension(file) != Path.GetFileNameWithoutExtension(excludeFile))
                {
                    string[] backupDateTime = Path.GetFileNameWithoutExtension(file).Split('_');
                    DateTime backup;

                    if (backupDateTime.Length >= 2
                        && DateTime.TryParseExact(backupDateTime[backupDateTime.Length - 2] + "_" + backupDateTime[backupDateTime.Length - 1], "yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out backup))
                    {
                        paths.Add(backup, file);
                    }
                }
            }

            // SortedList orders timestamps ascending, so index 0 is the oldest archive and
            // deletion runs oldest first. Five dated archives with backupsToKeep 3 lose the 2
            // oldest, and names that did not parse are never counted or deleted.
            if (paths.Count > backupsToKeep)
            {
                while (paths.Count > backupsToKeep)
                {
                    File.Delete(paths.Values[0]);
                    paths.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Here excludeFile is a bare base name, and .7z archives are swept in the same pass. Every
        /// file whose path contains 'ParamDb_' and whose base name differs is deleted, plus
        /// excludeFile + ".bak", with no age-based keeping.
        /// </summary>
        public static void DeleteFilesOnLocalPC(string directory, string excludeFile)
        {
            /*
             * Delete Databases and Backups on local PC (*.mdf, *_log.ldf, *.bak, *.7z)
             */
            foreach (string file in GetFiles(directory, "*.mdf|*.ldf|*.bak|*.7z", SearchOption.TopDirectoryOnly))
            {
                if (file.Contains("ParamDb_") && Path.GetFileNameWithoutExtension(file) != excludeFile)
                {
                    File.Delete(file);
                }
                if (Path.GetFileName(file) == excludeFile + ".bak")
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against a fixed list, so "aliastype" returns false;
        /// AliasType is also in IsTypeVersion's list, so that table counts for both.
        /// </summary>
        public static bool IsGeneralVersion(string tableName)
        {
            List<string> generalTables = new List<string>()
            {
                "AliasBench",
                "AliasType",
                "ApplicationSignal",
                "AppSignalProperty",
                "Channel",
                "ChannelInheritance",
                "ChannelProperty",
                "ClavisUserNames",
                "DbDesignVersion",
                "ErrorCode",
                "ErrorGroup",
                "ExternalError",
                "Instrument",
                "InstrumentParam",
                "InstrumentProperty",
                "IpPolygon",
                "IpPolygonProperty",
                "IpPolygonValue",
                "LearnProcedures",
                "ResamplingGroup",
                "SensorGroup",
                "SensorGroupList",
                "ShadowGroupProps",
                "SignalUnit",
                "TpSensorConfig",
                "TpSensorConfigProperty",
                "Trigger"
            };

            if(generalTables.Contains(tableName))
            return true;

            return false;
        }

        /// <summary>
        /// Same exact, case-sensitive lookup as IsGeneralVersion over its own list; a table found
        /// only in the general list returns false here.
        /// </summary>
        public static bool IsTypeVersion(string tableName)
        {
            List<string> typeTables = new List<string>()
            {
                "AliasType",
                "BaseOrder",
                "FamilyXPhysMode",
                "BaseOrder",
                "Grex_Calc_RatioTest",
                "Grex_Calc_DifferentialTest",
                "Grex_Calc_TimeSignal",
                "Grex_Calc_IcLevel",
                "Grex_Calc_Spectrogram",
                "Grex_Calc_ModSpectrogram",
                "Grex_Calc_ShiftForceTrack",
                "Grex_Calc_ShiftForceTimeSignal",
                "Grex_Calc_CvTrack",
                "Grex_Calc_CrestTrack",
                "Grex_Calc_RmsTrack",
                "Grex_Calc_PeakTrack",
                "Grex_Calc_KurtosisTrack",
                "Grex_Calc_Spectrum",
                "Grex_Calc_CvValue",
                "Grex_Calc_Crest",
                "Grex_Calc_Rms",
                "Grex_Calc_Peak",
                "Grex_Calc_Kurtosis",
                "Grex_Calc_OrderValue",
                "Grex_Calc_Modulation",
                "Grex_Calc_OrderTrack",
                "Grex_Calc_RestSpecTrack",
                "Grex_Calc_ModTrack",
                "Grex_Calc_SpectrogramArea",
                "Grex_Calc_SpectrogramSlice",
                "Grex_Calc_VarAreaTrack",
                "Grex_Calc_TrackInterval",
                "Grex_Calc_TrackPolygon",
                "Grex_Calc_CurvePolygon",
                "Grex_Calc_SvSvBinOp",
                "Grex_Calc_Regression",
                "Grex_Calc_TrackTransformation",
                "Grex_Calc_TrackBinOp",
                "Grex_Calc_RunTest",
                "Grex_LearnedLimits_LearnData",
                "Grex_LearnedLimits_LimCValue",
                "Grex_LearnedLimits_LimSValue",
                "Grex_RelativeLimits_LimCValue",
                "Grex_RelativeLimits_LimSValue",
                "Grex_FixedLimits_LimCValue",
                "Grex_FixedLimits_LimSValue",
                "LearnParams",
                "Location",
                "LocationProperty",
                "Mode",
                "ModeProperty",
                "PhysMode",
                "Resampling",
                "Retype",
                "RotorSpeed",
                "RotorSpeedSource",
                "SignalDispatch",
                "SpeedSource",
                "TriggerParam",
                "TpTriggerParam",
                "Virtual2PhysGear",
            };
            if (typeTables.Contains(tableName))
                return true;

            return false;
        }
    }
}
