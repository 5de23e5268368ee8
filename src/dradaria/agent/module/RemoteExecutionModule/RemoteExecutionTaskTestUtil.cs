/*
 * Turns a task-parameter Hashtable into text lines and writes them to a text file in the current
 * directory. A "Files" entry becomes a bracketed list of the fields of each file, a
 * "TargetConfigs" entry becomes bracketed per-target settings, and any other entry becomes
 * Key=Value. Errors in either stage are printed to the console rather than thrown, so content
 * built before a formatting error is still written.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Text;
    using System.Collections.Generic;
    using dradaria.agent.framework;
    
    public class RemoteExecutionTaskTestUtil
    {
        public static void extractTaskParametersIntoTestCase(Hashtable taskParameter)
        {
            string content = "";
            // The timestamp goes down to seconds. It is replaced at 1227 by the last file's name
            // plus the date only, so two runs on the same day with the same last file write to the
            // same path.
            string testCasePath = "Output-" + DateTime.Now.ToString("yyyy-MMM-dd-HH-mm-ss") + ".txt";
            try
            {
                foreach (DictionaryEntry parameter in taskParameter)
                {
                    
                    // Equals on the key object means only a string key "Files" matches this
                    // branch.
                    if (parameter.Key.Equals("Files")){
                        // A value that is not an ArrayList throws here. The outer catch then skips
                        // every remaining entry, and Hashtable order decides which entries those
                        // are.
                        ArrayList fileList = (ArrayList)parameter.Value;
                        string inputs = "";
                        for (int i = 0; i < fileList.Count; i++)
                        {
                            ExeFile file = (ExeFile) fileList[i];
                            // For files a and b, inputs ends as
                            // "Digest=…|FileType=…|Length=…|Name=a & Digest=…|…|Name=b".
                            inputs = inputs + "Digest=" + file.Digest + "|";
                            inputs = inputs + "FileType=" + file.FileType + "|";
                            inputs = inputs + "Length=" + file.Length + "|";
                            if (i == fileList.Count - 1){
                                inputs = inputs + "Name=" + file.Name;
                                testCasePath = file.Name + "-TestCase-" + DateTime.Now.ToString("yyyy-MMM-dd") + ".txt";
                            }
                            else{ inputs = inputs + "Name=" + file.Name + " & "; }
                        }
                        // An empty list still writes "Files=[]" and keeps the default path.
                        content = content + parameter.Key.ToString() + "=[" + inputs + "]\n";
                    }
                    else if (parameter.Key.Equals("TargetConfigs"))
                    {
                        Dictionary<string, Dictionary<string, string>> input = (Dictionary<string, Dictionary<string, string>>)parameter.Value; 
                        string inputs = "";
                        foreach (KeyValuePair<string, Dictionary<string, string>> objectEntry in input)
                        {
                            string data = "";
                            foreach (KeyValuePair<string, string> setting in objectEntry.Value)
                            {
                                data = data + setting.Key + "=" + setting.Value + "|";
                            }
                            // Drops the trailing "|" separator; an empty inner dictionary leaves
                            // data empty, and the target is written with no settings.
                            if (data.Length > 0)
                                data = data.Substring(0, data.Length - 1);
                            // Targets are joined with " & ", as the files are.
                            inputs = inputs + (inputs.Length > 0 ? " & " : "") + objectEntry.Key + "|" + data;
                        }
                        content = content + parameter.Key.ToString() + "=[" + inputs + "]\n";
                    }
                    else
                    {
                        content = content + parameter.Key + "=" + parameter.Value + "\n";
                    }
                }
             }
             catch(Exception e)
             {
                 Console.WriteLine("ERROR: " + e.Message);
             }

            try
            {
                FileInfo testCaseFile = new FileInfo(testCasePath);
                // The false argument overwrites any existing file.
                using (StreamWriter objWriter = new StreamWriter(testCaseFile.FullName, false, Encoding.Default))
                {
                    // WriteLine adds a newline after content's final "\n", so the file ends with a
                    // blank line.
                    objWriter.WriteLine(content);
                    objWriter.Close();
                }
            }catch(Exception e){Console.WriteLine("ERROR: " + e.Message);}
        }
    }
}
