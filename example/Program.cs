/*
 * Drives a KIgIndic client through each of its calls once and prints each result or COM error,
 * using the server named by up to four positional arguments. Run wraps every call, so a
 * COMException from one call is printed and the next call still runs. Show turns the results,
 * including nested object arrays, into one line of text. The client is pointed at a server with
 * Set_Appserver before any call and logs in first, so later calls run in a logged-in session. The
 * captured variables outData, owner and parameters are shared by the lambdas, so a call can see
 * values that an earlier call left in them.
 */
using System;
using System.Runtime.InteropServices;
using KIgIndicBD;

namespace Example
{
    /// <summary>
    /// Plays the COM client: creates KIgIndic, connects, logs in and makes every call once.
    /// Arguments: base address, service name, user, password.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Recursive: an object[] becomes "[a, b]" with each element shown the same way, while any
        /// other value goes through Convert.ToString, which gives an empty string for null; for
        /// example { "demo", { 1, 2 } } prints as "[demo, [1, 2]]".
        /// </summary>
        static string Show(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", Array.ConvertAll(items, Show)) + "]";
        }

        /// <summary>
        /// Only COMException is caught here, so any other exception thrown by a call leaves Main.
        /// </summary>
        static void Run(string name, Func<object> call)
        {
            try { Console.WriteLine(name + ": " + Show(call())); }
            catch (COMException ex) { Console.WriteLine(name + ": COMException " + ex.Message); }
        }

        static void Main(string[] args)
        {
            // Each default applies by position: with one argument only the base address changes
            // and the other three keep their defaults.
            string baseAddress = args.Length > 0 ? args[0] : "net.tcp://localhost:8523/";
            string service = args.Length > 1 ? args[1] : "KIgIndicWCF";
            string user = args.Length > 2 ? args[2] : "demo";
            string password = args.Length > 3 ? args[3] : "clave";
            // The same user-then-password array is the input of the login and of several later
            // calls.
            object[] data = { user, password };
            // These are typed object because C# needs a ref argument's variable to match the
            // parameter type exactly.
            object outData, owner = user, parameters = data;
            string error;
            int count;

            KIgIndic client = new KIgIndic();
            client.Set_Appserver(baseAddress, service);
            // A call with out parameters gives several values, so the lambda packs the return code
            // and the outs into one array; a code of 0, data { demo, 2 } and an empty error would
            // print "ProgramLogin: [0, [demo, 2], ]".
            Run("ProgramLogin", () => new object[] { client.ProgramLogin(data, out outData, out error), outData, error });
            Run("Generic", () => new object[] { client.Generic(data, out outData), outData });
            Run("BuscarFechaServidor", () => client.BuscarFechaServidor());
            // Void calls return a fixed text so that Run has something to print.
            Run("ActualizarSalidas", () => { client.ActualizarSalidas(service); return "enviado " + service; });
            Run("BuscarPathProgramaArreglo", () => { client.BuscarPathProgramaArreglo(new object[] { service }, password, "U", user, out outData); return outData; });
            Run("GenerarRMT", () => client.GenerarRMT(data));
            Run("AsignaEmpresa", () => { client.AsignaEmpresa(data); return "enviado " + Show(data); });
            // The first element is the SQL text and the user follows it as the value for :1.
            Run("EjecutarSQL", () => new object[] { client.EjecutarSQL(new object[] { "SELECT * FROM usuarios WHERE codigo = :1", user }, out outData, out error), outData, error });
            Run("AS_GetProviderNames", () => client.AS_GetProviderNames());
            Run("AS_GetParams", () => client.AS_GetParams(service, ref owner));
            // Array initializer elements are evaluated left to right, so count is read after
            // AS_GetRecords has assigned it.
            Run("AS_GetRecords", () => new object[] { client.AS_GetRecords(service, -1, out count, 0, "SELECT * FROM " + service, ref parameters, ref owner), count });
            Run("AS_DataRequest", () => client.AS_DataRequest(service, data));
            Run("AS_RowRequest", () => client.AS_RowRequest(service, user, 1, ref owner));
            // owner is shown after the call so that any change made through the ref parameter is
            // printed.
            Run("AS_ApplyUpdates", () => new object[] { client.AS_ApplyUpdates(service, data, -1, out count, ref owner), count, owner });
            Run("AS_Execute", () => { client.AS_Execute(service, "DELETE " + user, ref parameters, ref owner); return "enviado " + user; });
            // After Dispose the client no longer works; a later call fails with a COMException.
            client.Dispose();
        }
    }
}
