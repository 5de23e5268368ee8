/*
 * Sends a power-down, power-up or power-cycle command to each target device's remote-control SOAP
 * endpoint and reports each device's outcome as it arrives. Execute parses the parameters to pick
 * the command, timeout and credentials, then ExecuteCommand starts one call per target. For
 * power-up or power-down it first reads the current power state and finishes that device at once
 * if it is already there. Each outcome is queued as a "Running" result, and m_targetCount, guarded
 * by m_targetCountLock, is decremented as each target finishes so that ExecuteCommand can wait for
 * all of them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

using dradaria.agent.framework;
using dradaria.agent.framework.amt;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;

namespace dradaria.agent.module.RemoteExecutionModule
{
    class PowerControlTask : RemoteExecutionBase
    {		
		/// <summary>
		/// Status codes for the RemoteControl result; only PT_STATUS_SUCCESS is compared here, and
		/// other codes are turned into text through AMTConstants.
		/// </summary>
		enum INTEL_PT_STATUS : int
		{
			PT_STATUS_SUCCESS              = 0,
			PT_STATUS_INTERNAL_ERROR       = 1,
			PT_STATUS_NOT_PERMITTED        = 0x0010,
			PT_STATUS_INVALID_PARAMETER    = 0x0024,
			PT_STATUS_INVALID_COMMAND      = 0x0803,
			PT_STATUS_INVALID_SPECIAL_COMMAND = 0x0804,
			PT_STATUS_UNSUPPORTED_OEM_NUMBER  = 0x0801,
			PT_STATUS_UNSUPPORTED_BOOT_OPTION = 0x0802
		};

		/// <summary>
		/// IntelIanaNumber is passed as the IANA argument of each RemoteControl call.
		/// </summary>
		enum IanaNumbers : int
		{
			IntelIanaNumber = 0x157,
			ASFIanaNumber   = 0x11c6,
		}

		/// <summary>
		/// Cast to a byte and sent as the command argument; ParseParameter only ever picks
		/// PowerDown, PowerUp or PowerCycleReset.
		/// </summary>
		enum REMOTECONTROLCOMMANDTYPE : int
		{
			Reset = 0x10,
			PowerUp = 0x11,
			PowerDown = 0x12,
			PowerCycleReset = 0x13,
			SetBootOptions = 0x21
		};

		//command type description
		private REMOTECONTROLCOMMANDTYPE m_commandType = REMOTECONTROLCOMMANDTYPE.PowerCycleReset;
		/// <summary>
		/// In minutes; StartPowerControlAction converts it to milliseconds for the SOAP timeout.
		/// </summary>
		private int m_timeOut = 2;
		private string m_amtUser;
		private string m_amtPass;

		/// <summary>
		/// Targets still outstanding; the catch in ExecuteCommand, the already-in-state path and
		/// the completion handler each decrement it under m_targetCountLock.
		/// </summary>
		private int m_targetCount;
		private readonly object m_targetCountLock = new object();

		/// <summary>
		/// Remote execution association ctor
		/// </summary>
		public PowerControlTask()
		{
		}

		#region private methods

		/// <summary>
		/// Parse task parameters.
		/// </summary>
		/// <param name="taskParameter">hashtable of task parameters in the RemoteExecutionTask</param>
		/// <exception cref="InvalidParameterException">Unsupported remote execution item.</exception>
		protected override void ParseParameter(Hashtable taskParameter)
		{            
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("IntelAMTPowerControl start parsing parameters");
			}
			base.ParseParameter(taskParameter);

			//parse AMT specific parameters
			int RemoteExecutionItemID = 0;
			// Seeded with the full target count before any call starts, so the wait loop cannot
			// end early.
			m_targetCount = m_TargetList.Count;
			
			ParseParameter(taskParameter, Keys.TIMEOUT_VAL, ref m_timeOut, 2);
			ParseParameter(taskParameter, Keys.INTELAMT_USER, ref m_amtUser);
			ParseParameter(taskParameter, Keys.INTERAMT_PASSWORD, ref m_amtPass);
			// The item ID alone chooses the command, with two IDs per command; any other ID throws
			// before any device is contacted.
			ParseParameter(taskParameter, Keys.RemoteExecutionItemID, ref RemoteExecutionItemID);
			
			//Power down
			if(RemoteExecutionItemID == 50 || RemoteExecutionItemID == 70)
		    {
				m_commandType = PowerControlTask.REMOTECONTROLCOMMANDTYPE.PowerDown;
			}
			//Power up
			else if(RemoteExecutionItemID == 51 || RemoteExecutionItemID == 71)
			{
				m_commandType = PowerControlTask.REMOTECONTROLCOMMANDTYPE.PowerUp;
			}
			//Hard reboot
			else if(RemoteExecutionItemID == 52 || RemoteExecutionItemID == 72)
			{
				m_commandType = PowerControlTask.REMOTECONTROLCOMMANDTYPE.PowerCycleReset;
			}
			else
			{
				throw new InvalidParameterException (NLocalMsg.Get_Exception_String("AG_ERR_REMO_037", 2) + RemoteExecutionItemID);
			}
			if(Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("IntelAMTPowerControl paramenter, command: {0}, user: {1}",
									RemoteExecutionItemID, m_amtUser);
			}
		}

		private void ExecuteCommand()
		{            
			if (Logger.IsDebugEnabled)
            {
                Logger.Debug("IntelAMTPowerControl ExecuteCommand started");
			}
		
			foreach (RemoteExecutionTarget target in m_TargetList )
			{
				try
				{
					// A failure to start, including a WebException rethrown after the last retry,
					// is reported for that device and counted as finished so the wait loop still
					// ends.
					StartPowerControlAction(target.URI);
				}
				catch(Exception e)
				{
				    lock(m_targetCountLock)
				    {
					    CreateDeviceResult(target.URI, "Failed", e.Message);
					    m_targetCount--;
				    }
				}
			}
			// Polls once a second until every target is accounted for; Execute does not return
			// before that.
			do
			{
				Thread.Sleep(1000);
			}
			while(m_targetCount > 0);

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("IntelAMTPowerControl ExecuteCommand succeded");
			}
		}

		private void StartPowerControlAction(string strTargetUri)
		{

			// The endpoint is built from the target's host and the fixed port 16992;
			// RetrieveHostName later parses this same shape.
			String strUri = "http://" + strTargetUri + ":16992/RemoteControlService";

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("IntelAMTPowerControl ExecuteCommand started, uri is {0}",
									strUri);
			}

			RemoteControlService amtPowerControlService = new NARemoteControlService();
			amtPowerControlService.Url = strUri;
			// For example, the default m_timeOut of 2 gives 120000 ms.
			amtPowerControlService.Timeout = m_timeOut * 60 * 1000;
			amtPowerControlService.Credentials = new System.Net.NetworkCredential(m_amtUser, m_amtPass, "");
			// The handler is attached before RemoteControlAsync is called, so the asynchronous
			// completion always reaches the counter.
			amtPowerControlService.RemoteControlCompleted +=
				new RemoteControlCompletedEventHandler(amtPowerControlService_RemoteControlCompleted);
			amtPowerControlService.Proxy = ServerProxy.GetWebProxy();
			// A power-cycle reset skips the state check and always sends the command.
			if (REMOTECONTROLCOMMANDTYPE.PowerCycleReset != m_commandType)
			{
				// do not perform power reset for already desired state			
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("IntelAMTPowerControl check current power status for device {0}", strTargetUri);
				}

				bool	bCurrentStateIsDesired = false;
				// If reading the power state throws, the exception is swallowed and the command is
				// sent anyway.
				try
				{
					UInt32	powerState = 0;
					uint	ret = 0;
		    
					ret = amtPowerControlService.GetSystemPowerState(out powerState);
					if(0 == ret)
					{
						// Only the low four bits are compared; for example 0x15 gives 5, which
						// counts as off.
						byte	bPowerState = (byte)(powerState & 0x0F);
						if (0 == bPowerState || 11 == bPowerState)			// current state S0 or SD - on
						{
							if (REMOTECONTROLCOMMANDTYPE.PowerUp == m_commandType)
							{
								bCurrentStateIsDesired = true;
							}
						}
						else if (5 == bPowerState || 7 == bPowerState || 12 == bPowerState) // current state S5 or S3 or SH - off
						{
							if (REMOTECONTROLCOMMANDTYPE.PowerDown == m_commandType)
							{
								bCurrentStateIsDesired = true;
							}
						}
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("IntelAMTPowerControl target {0} current power status is {1}, command is {2}, bCurrentStateIsDesired is {3}", strTargetUri, bPowerState, m_commandType, bCurrentStateIsDesired);
						}
				
						// Here the device is finished without sending a command, so the count is
						// decremented before returning.
						if (bCurrentStateIsDesired)
						{
							lock(m_targetCountLock)
							{
								// power state already what we need
								CreateDeviceResult(strTargetUri, "Completed", 
												   NLocalMsg.Get_Exception_String("AG_STA_CMN_001", 0));
								m_targetCount--;
							}
							return;
						}
					}
				}
				catch (Exception)
				{
					// do power event ignore current power state exception
				}
			}

			// Values above 100 fall back to 0, meaning a single attempt; a value of 2 allows up to
			// three attempts with a 100 ms pause between them.
			UInt16 retries = AMTSupportConfig.Instance.MaxSoapRetries;
			if ( retries < 0 || retries > 100 )
				retries = 0;

			for ( int i = 0; i <= retries; i++ )
			{
				try
				{
					// Only WebException is retried; any other exception propagates to
					// ExecuteCommand.
					amtPowerControlService.RemoteControlAsync((Byte)m_commandType,
						(uint)IanaNumbers.IntelIanaNumber, (Byte)0, false, (UInt16)0, false, (UInt16)0, false, (UInt16)0, false);
				}
				catch (System.Net.WebException e)
				{
					// Allow for intermittent problems with the device
					if (i < retries)
						Thread.Sleep(100);
						// Try again
					else
						// Flag failure
						throw e;

					continue;
				}

				// No Web exceptions
				break;
			}
			return;
		}

		private void amtPowerControlService_RemoteControlCompleted(
			object sender, RemoteControlCompletedEventArgs e)
		{
		    string hostname;
			// Runs when an asynchronous call completes; the device is identified only through the
			// sender's URL.
			lock(m_targetCountLock)
			{
				hostname = RetrieveHostName((RemoteControlService)sender);
				try
				{
  					// Reading e.Result rethrows the call's error if it failed, which lands in the
  					// catch below and is reported as Failed.
  					if(e.Result == (uint)INTEL_PT_STATUS.PT_STATUS_SUCCESS)
					{
						CreateDeviceResult(hostname, "Completed", 
										   NLocalMsg.Get_Exception_String("AG_STA_CMN_001", 0));
					}
					else//remote control error
					{
						if(Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("{0} Intel AMT PowerControl error: {1}", hostname,
								AMTConstants.ConvertStatusToString((AMTConstants.INTEL_PT_STATUS)e.Result));
						}
				
						//Create Description
						throw new Exception (hostname + NLocalMsg.Get_Exception_String("AG_ERR_REMO_043", 3) +
											AMTConstants.ConvertStatusToString((AMTConstants.INTEL_PT_STATUS)e.Result));
					}
				}
				catch (Exception exc)
				{
					CreateDeviceResult(hostname, "Failed", exc.Message);
				}
				// Reached on success and on failure alike, so each completed call is counted once.
				m_targetCount--;
			}
		}

		private string RetrieveHostName( RemoteControlService sender)
		{
			//Find the target by URI
			int startIndex = sender.Url.IndexOf("//") + 2;
			int endIndex = sender.Url.IndexOf(":", startIndex);
			return sender.Url.Substring(startIndex, endIndex - startIndex);
		}

		//collect a single device execution result
		private void CreateDeviceResult(string targetIP, String status, String description)
		{
			T_ActivityResult item = new T_ActivityResult();
			item.DeviceURI = targetIP;
			item.Status = status;
			item.Message = description;

			ArrayList oneItemList = new ArrayList();
			oneItemList.Add(item);

            // This is an intermediate result until all devices are finished so the status
            // if 'running'.
			T_RemoteExecutionTaskResult taskResult = new T_RemoteExecutionTaskResult();
			taskResult.RemoteExecutionTaskID = m_taskID;
			taskResult.Status = "Running";
			taskResult.StatusMessage = "";
			taskResult.DeviceResults = (T_ActivityResult[])oneItemList.ToArray(typeof(T_ActivityResult));

			ArrayList allResults = new ArrayList();
			allResults.Add(taskResult);

			// Each device result is submitted on its own, keyed by the task ID, rather than
			// waiting for all targets.
			DTOResponse submitDTO = new DTOResponse((T_RemoteExecutionTaskResult[])allResults.ToArray(typeof(T_RemoteExecutionTaskResult)), m_taskID);		
			DataSender.getInstance().EnqueueForSubmit(submitDTO,m_taskID);
		}
		#endregion

		#region Override methods
		/// <summary>
		/// Execute task.
		/// </summary>
		/// <param name="taskParameter">Task parameters.</param>
		public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
		{
			// The base result list is emptied before this run adds to it.
			activityResultList.Clear();

			//parse IAMT parameters
			ParseParameter(taskParameter);


			//execute command
		    ExecuteCommand();

			return GenerateTaskResult();
		}
		#endregion
	}
}
