/*
 * Holds the fields of one target's result. The constructor fixes the task ID and target, and may
 * leave the user name null. setOutput stores the exit code, times, cut console text and zipped
 * capture. setStatus records the final code, its success or failure text and a description that
 * replaces the constructor's.
 */
using System;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// One target's run of a Script or SoftwareDistribution task, as its device result reports
    /// it. It starts in progress; a return code of int.MinValue means the command gave none.
    /// </summary>
    public class RemoteExecutionTaskInfo
    {
        private readonly int taskId;
        private readonly String targetIP;
        private String userName;
        private int statusCode;
        /// <summary>
        /// In progress until setStatus runs, which may be never when a result is submitted mid-run.
        /// </summary>
        private String statusString = RemoteExecutionTaskKeys.T_ACTIVITY_IN_PROGRESS;
        private String description;
        private int returnCode = int.MinValue;
        /// <summary>
        /// Both times are the creation time, so a target that fails before running reports a
        /// zero-length run.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        private DateTime finishTime = DateTime.Now;
        private String limitedOutput = String.Empty;
        private byte[] outputCaptureFile;

        public RemoteExecutionTaskInfo(int taskId, String targetIP, String userName, String description)
        {
            this.taskId = taskId;
            this.targetIP = targetIP;
            this.userName = userName;
            this.description = description;
        }

        /// <summary>Sets the final status: 0 for success, any other code for failure.</summary>
        public void setStatus(int statusCode, String description)
        {
            this.statusCode = statusCode;
            // The description is overwritten too, so the constructor's text, such as the running
            // message, is lost.
            this.statusString = statusCode == 0 ? RemoteExecutionTaskKeys.T_ACTIVITY_SUCCESS : RemoteExecutionTaskKeys.T_ACTIVITY_FAILED;
            this.description = description;
        }

        public void setOutput(int returnCode, DateTime startTime, DateTime finishTime, String limitedOutput, byte[] outputCaptureFile)
        {
            this.returnCode = returnCode;
            this.startTime = startTime;
            this.finishTime = finishTime;
            this.limitedOutput = limitedOutput;
            this.outputCaptureFile = outputCaptureFile;
        }

        public int getTaskId() { return taskId; }

        public String getTargetIP() { return targetIP; }

        public String getUserName() { return userName; }

        public void setUserName(String userName) { this.userName = userName; }

        public int getStatusCode() { return statusCode; }

        public String getStatusString() { return statusString; }

        public String getDescription() { return description; }

        public int getReturnCode() { return returnCode; }

        public DateTime getStartTime() { return startTime; }

        public DateTime getFinishTime() { return finishTime; }

        public String getLimitedOutput() { return limitedOutput; }

        public byte[] getOutputCaptureFile() { return outputCaptureFile; }

        /// <summary>
        /// False for a null or zero-length capture, so no empty zip is sent.
        /// </summary>
        public bool ShouldWeSubmitZipFile()
        {
            return outputCaptureFile != null && outputCaptureFile.Length > 0;
        }
    }
}
