namespace MtnReset
{
    class Program
    {
        /// <summary>
        /// The return value of execute is the process exit code.
        /// </summary>
        static int Main(string[] args)
        {
            Executer executer = new Executer(args);
            return executer.execute();
        }
    }
    

    public static class CDefine
    {
        public const uint SUCCESS = 0x00000000;
        public const uint ERR_FATAL_ERROR = 0xFFFFFFFF;
        /// <summary>
        /// The code logged for every caught exception in Executer.
        /// </summary>
        public const uint ERR_TRY_CATCH = 0x00010000;
    }
}
