using System;

namespace SyneVio
{
    /// <summary>
    /// The library's shared stores and its debug output.
    /// </summary>
    public static class Statics
    {
        /// <summary>
        /// The per-user store, PRINONIA.db.
        /// </summary>
        public static PRINONIADataSet Data = new PRINONIADataSet(false);

        /// <summary>
        /// The store shared by every user of the machine, which is the service store.
        /// </summary>
        public static ServiceDataSet DataGlobal
        {
            get { return PRINONIAService.ServiceStatics.Data; }
        }

        public static void DebugOut(string output)
        {
            Console.WriteLine(output);
        }

        public static void DebugOut(Exception ex)
        {
            DebugOut(ex.ToString());
        }
    }
}
