using System;
using System.IO;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Runs one task file through the module as the agent does: Execute, then CleanUp. The
    /// console stands in for the management server's result endpoint.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RemoteExecution.exe <task-file>");
                return 2;
            }
            log4net.Config.XmlConfigurator.Configure();
            StatusMachine.Instance.Status = AgentStatus.Running;

            DTORequest request = new DTORequest(TaskFile.Read(args[0]));
            RemoteExecution module = new RemoteExecution();
            DTOResponse response = module.Execute(request);
            Console.Out.Write("result: " + response);
            module.CleanUp(request);
            return 0;
        }
    }
}
