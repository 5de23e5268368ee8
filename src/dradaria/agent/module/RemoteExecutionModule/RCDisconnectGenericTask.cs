using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using dradaria.agent.framework.exception;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.module.probeserver;

namespace dradaria.agent.module.RemoteExecutionModule
{
	/// <summary>
	/// Ends what RCConnectGenericTask started for the target: the tunnel process whose id it
	/// recorded in the registry, the task's private key file and, for SOLIDER, the IDER session;
	/// then frees the connect task's slot. RemoteControlTask.ParseParameter already shuts down the
	/// task's UDP and HTTPS tunnels for a disconnect.
	/// </summary>
	class RCDisconnectGenericTask : RemoteControlTask
	{
		private const string SSH_PROCESS_ID = "SshProcessId";

		public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
		{
			ParseParameter(taskParameter);

			string host = m_targetIPList[0];
			try
			{
				StopTunnelProcess(host);
				DeletePrivateKeyFile();
				if (m_strRCType == "SOLIDER")
				{
					// AddClient gives the client already registered for the host.
					uint client = IDERWrapper.AddClient(host);
					if (client != UInt32.MaxValue)
					{
						IDERWrapper.IDERDisconnect(client);
					}
				}
				CreateActivityResultData(host, 0, NLocalMsg.Get_Exception_String("AG_STA_SOLE_005", 0));
			}
			catch (Exception e)
			{
				if (Logger.IsErrorEnabled)
				{
					Logger.Error("Disconnect failed: ", e);
				}
				CreateActivityResultData(host, 201, NLocalMsg.Get_Exception_String("AG_ERR_SOLE_006", 2) + e.Message);
			}
			finally
			{
				RCConnectGenericTask.DecreaseTaskNumber();
			}

			return GenerateTaskResult();
		}

		private void StopTunnelProcess(string host)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(RCConnectGenericTask.SSHProcessKey + @"\" + host, true))
			{
				object processId = rk == null ? null : rk.GetValue(SSH_PROCESS_ID);
				if (processId == null)
				{
					if (Logger.IsInfoEnabled)
					{
						Logger.Info("No tunnel process is recorded for " + host);
					}
					return;
				}

				try
				{
					using (Process process = Process.GetProcessById(Convert.ToInt32(processId)))
					{
						process.Kill();
						process.WaitForExit(5000);
					}
				}
				catch (ArgumentException)
				{
					if (Logger.IsInfoEnabled)
					{
						Logger.Info("The tunnel process " + processId + " has already ended.");
					}
				}
				rk.DeleteValue(SSH_PROCESS_ID, false);
			}
		}

		/// <summary>Deletes the key file RCConnectGenericTask wrote for the tunnel.</summary>
		private void DeletePrivateKeyFile()
		{
			if (String.IsNullOrEmpty(m_strTaskId))
			{
				return;
			}
			if (m_strTaskId.IndexOfAny(new char[] { '\\', '/' }) >= 0)
			{
				throw new InvalidParameterException(NLocalMsg.Get_Exception_String("AG_ERR_INV_008", 2) + ": " + m_strTaskId);
			}
			string workingDir = Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), CONFIG_SECTION);
			FileIOHelper.Delete(null, workingDir + @"\PrivateKey." + m_strTaskId);
		}
	}
}
