/*
 * Defines const suffix, extension and empty-path strings; const values are compiled into every
 * caller.
 */
namespace dradaria.agent.module.RemoteExecutionModule
{
    public class RemoteExecutionTaskConst
    {
        public const string OUTPUT_FILE_POSTPENDER = "-Output";
        public const string OUTPUT_FILE_TRUNCATED = "-Truncated";
        public const string OUTPUT_FILE_EXTENSION = ".txt";
        public const string ZIP_NO_PATH = "";
    }
}
