// Stand-in for the application server behind ServiceReference.IKIgIndicWCF, a host program that can't be had here.
// It keeps a login per session and answers every call with values made from its arguments.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KIgIndicBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KIgIndicService : IKIgIndicWCF
    {
        /// <summary>The providers that this stand-in declares. The contract knows no array type for
        /// AS_GetProviderNames, so they are answered as one string.</summary>
        static readonly string[] Providers = { "dspEmpleados", "dspNomina" };

        string user;

        /// <summary>The session's user; a session that has not logged in gets a fault.</summary>
        string User
        {
            get
            {
                if (user == null) { throw new FaultException("La sesion no ha iniciado: llame ProgramLogin primero"); }
                return user;
            }
        }

        /// <summary>The session's user followed by the given values.</summary>
        object[] Echo(params object[] values)
        {
            return new object[] { User }.Concat(values).ToArray();
        }

        void Log(string operation, params object[] values)
        {
            Console.WriteLine(User + " " + operation + ": " + string.Join(", ", values));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "Usuario vacio: ingreso rechazado";
                return 1;
            }
            user = name;
            pDataOUT = Echo(pDataIN.Length);
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Echo(pDataIN);
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            string query = "?" + pStParams + "&usuario=" + User;
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + query)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = Echo(pDataIN);
            pStError = "";
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            ErrorCount = 0;
            OwnerData = ProviderName;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return Echo(new object[] { ProviderName, CommandText, Count, Options }.Concat(Params).ToArray());
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Echo(new object[] { ProviderName }.Concat(Data).ToArray());
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(";", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Echo(ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Echo(ProviderName, Row, RequestType);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params);
        }
    }

    public static class Program
    {
        /// <summary>Opens the stand-in at baseAddress, under the service name name.</summary>
        public static ServiceHost Host(string baseAddress, string name)
        {
            ServiceHost host = new ServiceHost(typeof(KIgIndicService), new Uri(baseAddress));
            KactusDiscovery.KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKIgIndicWCF), new NetTcpBinding(SecurityMode.None), name).Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Host(args.Length > 0 ? args[0] : "net.tcp://localhost:8523/", args.Length > 1 ? args[1] : "KIgIndicWCF");
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
