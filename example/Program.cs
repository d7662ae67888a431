// Does a COM client's part: Example.exe HOST PORT USER PASSWORD goes through ComAppServer's calls
// in a client's order against the application server and prints each result.
using System;
using System.Runtime.InteropServices;
using AppServerBridge;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Byte arrays print as hyphen-separated hex pairs, such as 01-02-03, and object arrays as
        /// a comma list in braces. Anything else goes through Convert.ToString, which turns null
        /// and DBNull.Value into an empty string.
        /// </summary>
        private static string Show(object value)
        {
            if (value is byte[])
                return BitConverter.ToString((byte[])value);
            if (value is object[])
                return "{" + string.Join(", ", (object[])value) + "}";
            return Convert.ToString(value);
        }

        /// <summary>
        /// Expects HOST, PORT, USER and PASSWORD in args[0] to args[3]; the exit code is 0 only
        /// when every call below completes.
        /// </summary>
        public static int Main(string[] args)
        {
            // There is no COM here: the client's CreateObject("KGnLsiifBD.KGnLsiif") becomes new.
            ComAppServer server = new ComAppServer();
            try
            {
                // Set_Appserver comes before any other call, as in the client's order; the calls
                // below go to the server it names.
                server.Set_Appserver(args[0], args[1]);
                Console.WriteLine("Set_Appserver: " + args[0] + ":" + args[1]);

                object data;
                string error;
                int code = server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error);
                Console.WriteLine("ProgramLogin: " + code + " data " + Show(data) + " error '" + error + "'");
                // A nonzero login code ends the run with exit code 1 before any session call is
                // made.
                if (code != 0)
                    return 1;

                // Company "01" is set for the session before the calls that follow.
                server.AsignaEmpresa(new object[] { "01" });
                Console.WriteLine("AsignaEmpresa: 01");
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

                int errorCount;
                object ownerData = null;
                object result = server.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + Show(result) + " errors " + errorCount);
                Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));

                int recsOut;
                // DBNull.Value is passed as the parameters value.
                object parameters = DBNull.Value;
                result = server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Show(result) + " records " + recsOut);

                code = server.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error);
                Console.WriteLine("EjecutarSQL: " + code + " data " + Show(data) + " error '" + error + "'");
                return 0;
            }
            catch (COMException e)
            {
                // The bridge reports server faults and timeouts as COMException, so this handler
                // covers failed calls after the login.
                Console.WriteLine("COMException: " + e.Message);
                return 1;
            }
            finally
            {
                // Dispose runs on every path, including the early return after a failed login.
                server.Dispose();
            }
        }
    }
}
