/*
 * Holds the results of one remote-execution task and turns them into a zipped byte array. Callers
 * set the task id, exit code, start and finish times, and error and console output through the
 * properties and setExitcode. WriteOutputFile then saves those values as an XML file.
 * CreateZipedOutputFileAsLimitedByteArray moves a file to a .txt name, cuts it down if it is over
 * the size limit, and zips it in memory. Writing and reading each take their own lock, so a write
 * and a read can run at the same time.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;

using dradaria.agent.framework;
using Ionic.Zip;//Zipping

namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RemoteExecutionTaskFileIOUtil
    {
        /// <summary>
        /// These public instance fields become the child element names in the XML. Changing one
        /// changes the names that readers of the output file see.
        /// </summary>
        public String STD_ERROR = "ErrorOutput";
        public String STD_OUTPUT = "ConsoleOutput";
        public String START_TIME = "StartTime";
        public String FINISH_TIME = "FinishTime";
        public String EXIT_CODE = "ExitCode";
        public String TASK_ID = "TaskID";

        /// <summary>
        /// Each of these two separate locks serializes only its own method. They do not keep
        /// WriteOutputFile and CreateZipedOutputFileAsLimitedByteArray apart.
        /// </summary>
        private Object FileWriterLock;
        private Object FileReaderLock;
        private AgentLog Logger;

        private string taskid;
        private int exitcode;
        /// <summary>
        /// This flag tells an exit code of 0 apart from one that was never set. While it is false,
        /// ExitCode is written as empty text. It is set only by setExitcode and is never cleared.
        /// </summary>
        private bool exitCodeHasBeenSet;

        private string errorString;
        private string outputString;

        private string processStartTime;
        private string processFinishTime;

        public RemoteExecutionTaskFileIOUtil(AgentLog IN_Logger)
        {
            FileWriterLock = new Object();
            FileReaderLock = new Object();
            this.Logger = IN_Logger;
        }

        /// <summary>
        /// Method for writing task output to the filesystem.
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public FileInfo WriteOutputFile(String fName)
        {
            lock (FileWriterLock)
            {
                // The writer is declared outside the try so that the finally block can still reach
                // it and close it after a failure.
                XmlTextWriter xtw = null;
                try
                {
                    if (this.Logger.IsDebugEnabled)
                        this.Logger.DebugFormat("RemoteExecutionTaskUtil:WriteOutputFile: OutputFileName {0}", fName);

                    // The XmlTextWriter is given a file name and a null encoding, so it creates or
                    // overwrites fName and writes UTF-8 without an encoding attribute in the
                    // declaration.
                    xtw = new XmlTextWriter(fName, null);
                    xtw.WriteStartDocument();
                    if (!String.IsNullOrEmpty(this.taskid))
                        xtw.WriteComment("Output of TaskID:" + this.taskid);
                    else
                        xtw.WriteComment("Output of TaskID: unknown");

                    // The layout is a TaskOutput root with six children in a fixed order. Every
                    // child is written even when its value is missing, in which case it gets empty
                    // text, so a reader always finds all six.
                    xtw.WriteStartElement("TaskOutput");

                        xtw.WriteStartElement(TASK_ID, String.Empty);
                        if (!String.IsNullOrEmpty(this.taskid))
                            xtw.WriteString(this.taskid);
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement(EXIT_CODE, String.Empty);
                        if (this.exitCodeHasBeenSet)
                            xtw.WriteString(this.exitcode.ToString());
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement(START_TIME, String.Empty);
                        if (!String.IsNullOrEmpty(this.processStartTime))
                            xtw.WriteString(this.processStartTime);
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement(FINISH_TIME, String.Empty);
                        if (!String.IsNullOrEmpty(this.processFinishTime))
                            xtw.WriteString(this.processFinishTime);
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement(STD_ERROR, String.Empty);
                        if (!String.IsNullOrEmpty(this.errorString))
                            xtw.WriteString(this.errorString);
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                        xtw.WriteStartElement(STD_OUTPUT, String.Empty);
                        if (!String.IsNullOrEmpty(this.outputString))
                            xtw.WriteString(this.outputString);
                        else
                            xtw.WriteString("");
                        xtw.WriteEndElement();

                    xtw.WriteEndElement();//TaskOutput

                    xtw.WriteEndDocument();

                    // The writer is closed on the success path before the FileInfo is built, so
                    // the file is fully flushed when the caller gets it.
                    xtw.Close();

                    return new FileInfo(fName);
                }
                catch (Exception exc)
                {
                    // Only the exception message is logged. Control then falls through to the
                    // finally block and the null return.
                    if (this.Logger.IsErrorEnabled)
                        this.Logger.ErrorFormat("RemoteExecutionTaskUtil:WriteOutputFile: Failed to write the output file. Exception: {0}", exc.Message);
                }
                finally
                {
                    // Closed on failure too, so the file is not left open. Closing releases the
                    // file even when its last flush fails, as on a full disk; that error is dropped.
                    try
                    {
                        if (xtw != null)
                            xtw.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Null is returned only when writing fails, and the error is logged. The writer
                // is closed by then.
                return null;
            }
        }

        /// <summary>
        /// Method for reading the file. File is truncated if it is larger than the
        /// second parameter.
        /// </summary>
        /// <returns></returns>
        public byte[] CreateZipedOutputFileAsLimitedByteArray(String outputFile, Int32 maximumSizeOfTheFile)
        {
            lock (FileReaderLock)
            {
                // The result starts as an empty array. Every failure path returns that, not null.
                byte[] RetVal = new Byte[0];
                try
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("ReadOutputFile: Starting to read output file.");

                    FileInfo fInfo = new FileInfo(outputFile);

                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("ReadOutputFile: FileInfo created {0}", fInfo.Name);

                    MemoryStream memStream = new MemoryStream();
                    ZipFile zip = new ZipFile();

                    // The inner try means a failure while moving or adding the file is logged and
                    // the archive is still saved. In that case the caller gets an archive without
                    // the file instead of an empty result.
                    try
                    {
                        // if the output file does not exist there are not file so not zip it anywhere and just send the empty zip file    
                        if (File.Exists(fInfo.FullName))
                        {
                            //if file is longer than we can send give back truncated file.
                            if (fInfo.Length > maximumSizeOfTheFile)
                            {
                                // The cut is aimed at 120 below the limit. For a limit of 1000
                                // that is 880 characters. The check above compares the file's
                                // length in bytes, while the cut counts characters. If the limit
                                // is 120 or less, the chunk size is 0 or less, and
                                // CreateSmallerFile hands back the original file unchanged.
                                FileInfo newFileInfo = CreateSmallerFile(fInfo, maximumSizeOfTheFile - 120);

                                // ChangeExtension replaces everything after the last dot. A cut
                                // file named out.xml-Truncated therefore becomes out.txt, the same
                                // name an uncut out.xml would get. The copy below overwrites any
                                // existing file of that name.
                                String zipItemName = System.IO.Path.ChangeExtension(newFileInfo.FullName, ".txt");

                                File.Copy(newFileInfo.FullName, zipItemName, true);
                                // Only the temporary "-Truncated" file is deleted here. The
                                // original output file stays on disk in this branch.
                                File.Delete(newFileInfo.FullName);

                                // The empty directory argument puts the entry at the root of the
                                // archive. The .txt file is left on disk because its content is
                                // read from there when zip.Save runs below.
                                zip.AddFile(zipItemName, "");

                                if (Logger.IsDebugEnabled)
                                    Logger.DebugFormat("ReadOutputFile: Added truncated file for zipping: {0}", newFileInfo.Name);
                            }
                            else
                            {
                                // change the name of the file in order to have readable archive
                                String zipItemName = System.IO.Path.ChangeExtension(fInfo.FullName, ".txt");

                                // Copying and then deleting acts as a move that overwrites, so the
                                // original output file is gone after this branch.
                                File.Copy(fInfo.FullName, zipItemName, true);
                                File.Delete(fInfo.FullName);

                                zip.AddFile(zipItemName, "");

                                if (Logger.IsDebugEnabled)
                                    Logger.DebugFormat("ReadOutputFile: Added not truncated file zipping: {0}", fInfo.Name);
                            }
                        }
                        else
                        {
                            // A missing file only logs a warning. The archive is still saved with
                            // no entries and its bytes are returned.
                            if (Logger.IsWarnEnabled)
                                Logger.WarnFormat("ReadOutputFile: File not found: {0}", fInfo.Name);
                        }
                    }
                    catch (Exception exc)
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.ErrorFormat("ReadOutputFile: Error compressing file: {0}", exc.ToString());
                    }

                    zip.Save(memStream);
                    if (Logger.IsDebugEnabled)
                        Logger.DebugFormat("ReadOutputFile: Stream size: {0}", memStream.Length);

                    // A byte array's length is an Int32, so a stream this large cannot be turned
                    // into one. RetVal then stays empty.
                    if (memStream.Length < Int32.MaxValue)
                    {
                        RetVal = memStream.ToArray();

                        if (RetVal != null && RetVal.Length > 0)
                            return RetVal;
                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.Warn("ReadOutputFile: Stream exceeds the maximum capacity of the Int32.MaxValue.");
                    }
                }
                catch (Exception exc)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("ReadOutputFile: *** ERROR: Failed to read output file: {0}", exc.Message);
                }
                return RetVal;
            }
        }

        /// <summary>
        /// Method for cutting the file at first chars.
        /// </summary>
        /// <param name="IN_fileInfo"></param>
        /// <param name="sizeOfTheChunck"></param>
        /// <returns></returns>
        private FileInfo CreateSmallerFile(FileInfo IN_fileInfo, Int32 sizeOfTheChunck)
        {
            // The original file is returned without a new file in several cases: when the argument
            // is null, when the file does not exist, when the size is 0 or less, or when the file
            // is no longer than the size. An error is logged only for a null argument.
            if (IN_fileInfo != null)
            {
                if (IN_fileInfo.Exists && sizeOfTheChunck > 0 && IN_fileInfo.Length > sizeOfTheChunck && sizeOfTheChunck < Int32.MaxValue)
                {
                    // Create cup of the original file
                    Char[] chars = new Char[sizeOfTheChunck];
                    Int32 readChars;
                    using (StreamReader reader = File.OpenText(IN_fileInfo.FullName))
                    {
                        // File.OpenText reads the file as UTF-8, so the count is in characters and
                        // can be lower than the byte length. For example, a 900-byte file of 450
                        // two-byte characters cut at 880 returns only 450 characters, which sends
                        // control to the else branch.
                        readChars = reader.Read(chars, 0, sizeOfTheChunck);
                    }

                    if (readChars == sizeOfTheChunck)
                    {
                        // Create new file and write cup to it
                        String fileName = IN_fileInfo.FullName + "-Truncated";
                        using (StreamWriter sw = File.CreateText(fileName))
                        {
                            // The whole buffer is written. That is safe only because the check
                            // above made sure all of it was filled. The new file is written as
                            // UTF-8 next to the original with "-Truncated" added to its name.
                            sw.Write(chars);
                        }

                        return new FileInfo(fileName);
                    }
                    else
                    {
                        if (Logger.IsErrorEnabled)
                            Logger.ErrorFormat("CreateSmallerFile: *** ERROR: Returned original not truncated file because reading of the file has failed. We should have read {0} chars but we actually read {1} chars.", sizeOfTheChunck, readChars);
                        // not a lot of sense to truncate if we can not verify it.
                        return IN_fileInfo;
                    }
                }
            }
            else if(this.Logger.IsErrorEnabled)
            {
                this.Logger.ErrorFormat("CreateSmallerFile: *** ERROR: Some arguments for the file truncation were invalid: File: {0}, Size: {1}", IN_fileInfo, sizeOfTheChunck);
            }

            return IN_fileInfo;
        }

        public String Taskid
        {
            set { this.taskid = value; }
            get { return this.taskid; }
        }

        /// <summary>
        /// Calling this is the only way to make WriteOutputFile write an exit code. Without it the
        /// ExitCode element stays empty.
        /// </summary>
        public void setExitcode(int IN_exitCode)
        {
            this.exitCodeHasBeenSet = true;
            this.exitcode = IN_exitCode;
        }

        public String ErrorString
        {
            set { this.errorString = value; }
            get { return errorString; }
        }

        public String OutputString
        {
            set { this.outputString = value; }
            get { return outputString; }
        }

        public String ProcessStartTime
        {
            set { this.processStartTime = value; }
            get { return processStartTime; }
        }

        public String ProcessFinishTime
        {
            set { this.processFinishTime = value; }
            get { return processFinishTime; }
        }
    }
}
