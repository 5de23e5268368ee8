using System;
using System.Collections;

using NetworkCredential = System.Net.NetworkCredential;

using dradaria.agent.framework;
using dradaria.agent.framework.serverproxy;
using dradaria.agent.framework.util;
using dradaria.agent.framework.rpc;
using dradaria.agent.framework.execution;

namespace dradaria.agent.module.RemoteExecutionModule.LocalRC
{
	/// <summary>
	/// Base for agent-side remote-control jobs; Execute runs ParseParameter, DoBeforeLaunch, Launch
	/// and DoAfterLaunch in that fixed order, so subclasses can rely on parameters being parsed
	/// before either hook runs.
	/// </summary>
	abstract class LocalRCTask : RemoteExecutionBase
	{
		protected const int RC_TASK_SUCCESS = 0;
		protected const int RC_TASK_FAILURE = 1;
        protected const int CONNECTIVITY_FAILURE_ERROR_CODE = 999;

		protected string uniqueID = null; // alphanumeric ID used to uniquely identify the underlying SSH tunnel

		protected int remoteControlTaskID = 0;  // ID of remote control task on the server... used to connect tunnel. Only used by certain types of RC tasks.

		protected abstract void DoBeforeLaunch();

		protected abstract void Launch();

		/// <summary>
		/// this is the directory that the agent uses to dump various files related to RC tasks
		/// it resides in the same directory structure as that of the agent
		/// </summary>
		protected string RCTaskDirectory
		{
			get
			{
				// Plain concatenation with no separator, so the directory is a sibling name under
				// the agent base directory; when uniqueID is null this is just the base directory
				// itself.
				return AppDomain.CurrentDomain.BaseDirectory + uniqueID;
			}
		}

		/// <summary>
		/// Returns true only when the parameter holds exactly one address; a missing key, a
		/// non-string value, an empty string or a list of two or more all return false with
		/// ipAddress left null.
		/// </summary>
		public static bool ExtractSingleTargetIP(Hashtable taskParameters, out string ipAddress)
		{
			ipAddress = null;

			object resultObj = taskParameters[KEY_TARGETIPS];

			if (resultObj == null)
			{
				return false;
			}

			string result = resultObj as string;

			if (string.IsNullOrEmpty(result))
			{
				return false;
			}

			// a trailing ';' would cause an error.
			if (result.EndsWith(";"))
			{
				result = result.TrimEnd(';');
			}

            string[] ipAddresses = result.Split(';');

			// Split always yields at least one element, so this branch is not reached; a value
			// made only of ';' trims to "" and comes back as one empty address with true.
			if (ipAddresses.Length == 0)
			{
				return false;
			}
			else if (ipAddresses.Length == 1)
			{
				ipAddress = ipAddresses[0];
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// remoteControlTaskID stays 0 when the task carries no "RemoteControlTaskId".
		/// </summary>
		protected override void ParseParameter(Hashtable taskParameter)
		{
			base.ParseParameter(taskParameter);

			// grab the unique ID for the RC task, used to identify the tunnel
			ParseParameter(taskParameter, KEY_UNIQUEID, ref uniqueID);

			// Grab the task id for this remote control. In this way, server can hook us up when it needs to.
			ParseParameter(taskParameter, "RemoteControlTaskId", ref remoteControlTaskID, 0);
		}

		public override T_RemoteExecutionTaskResult Execute(Hashtable taskParameter)
		{
			if (Logger.IsInfoEnabled)
			{
				Logger.Info("Execute - begin");
			}

			try
			{
				// Each step may depend on fields set by the one before it, so this order must be
				// kept; an exception from any step skips the rest and propagates after the end log
				// line.
				ParseParameter(taskParameter);
				DoBeforeLaunch();
				Launch();
				DoAfterLaunch();
				return GenerateTaskResult();
			}
			finally
			{
				if (Logger.IsInfoEnabled)
				{
					Logger.Info("Execute - end");
				}
			}
		}

		protected LocalRCTask()
		{
		}

		#region test code
		/// <summary>
		/// Console harness for ExtractSingleTargetIP covering a missing key, one address, two
		/// addresses, a null value and an empty string.
		/// </summary>
		private class TestExtractSingleTargetIP
		{
			static void Main(string[] args)
			{
				Test1();
				Test2();
				Test3();
				Test4();
				Test5();

				Console.WriteLine("Done");
				Console.ReadLine();
			}

			private static void Test1()
			{
				Console.WriteLine("Test1");
				Hashtable ht = new Hashtable();

				string ipAddress;
				bool singleIP = LocalRCTask.ExtractSingleTargetIP(ht, out ipAddress);

				Console.WriteLine("singleIP: " + singleIP);
				Console.WriteLine("targetIP: " + ipAddress);
			}

			private static void Test2()
			{
				Console.WriteLine("Test2");
				Hashtable ht = new Hashtable();
				ht.Add("TargetIPs", "192.168.20.10");

				string ipAddress;
				bool singleIP = LocalRCTask.ExtractSingleTargetIP(ht, out ipAddress);

				Console.WriteLine("singleIP: " + singleIP);
				Console.WriteLine("targetIP: " + ipAddress);
			}

			private static void Test3()
			{
				Console.WriteLine("Test3");
				Hashtable ht = new Hashtable();
				ht.Add("TargetIPs", "192.168.20.10;192.168.20.11");

				string ipAddress;
				bool singleIP = LocalRCTask.ExtractSingleTargetIP(ht, out ipAddress);

				Console.WriteLine("singleIP: " + singleIP);
				Console.WriteLine("targetIP: " + ipAddress);
			}

			private static void Test4()
			{
				Console.WriteLine("Test4");
				Hashtable ht = new Hashtable();
				ht.Add("TargetIPs", null);

				string ipAddress;
				bool singleIP = LocalRCTask.ExtractSingleTargetIP(ht, out ipAddress);

				Console.WriteLine("singleIP: " + singleIP);
				Console.WriteLine("targetIP: " + ipAddress);
			}

			private static void Test5()
			{
				Console.WriteLine("Test5");
				Hashtable ht = new Hashtable();
				ht.Add("TargetIPs", "");

				string ipAddress;
				bool singleIP = LocalRCTask.ExtractSingleTargetIP(ht, out ipAddress);

				Console.WriteLine("singleIP: " + singleIP);
				Console.WriteLine("targetIP: " + ipAddress);
			}
		}
		#endregion
	}
}
