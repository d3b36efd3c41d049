// Stand-in for the application server, which is not on this machine: a plain WCF service behind the
// contract IKNmBeproWCF whose every answer is computed from the call's input, so that KNmBepro can be
// run and tested against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmBeproBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Host(port);
            Console.WriteLine("Servidor de aplicaciones (stand-in) escuchando en net.tcp://localhost:" + port + "/KNmBeproWCF");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Opens the service (KNmBeproWCF unless another is given) at net.tcp://localhost:port/KNmBeproWCF.</summary>
        public static ServiceHost Host(int port, Type service = null)
        {
            ServiceHost host = new ServiceHost(service ?? typeof(KNmBeproWCF));
            host.AddServiceEndpoint(typeof(IKNmBeproWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmBeproWCF");
            host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmBeproWCF : IKNmBeproWCF
    {
        static readonly object Lock = new object();
        static int logins;
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();
        /// <summary>Program codes received by ActualizarSalidas.</summary>
        public static readonly List<string> Salidas = new List<string>();

        string empresa;

        static void Log(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args) + ")");
        }

        static List<string> Provider(string name)
        {
            List<string> values;
            if (!Providers.TryGetValue(name, out values))
                throw new FaultException("El proveedor " + name + " no existe en el servidor");
            return values;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            Log("ProgramLogin", user);
            pDataOUT = new object[0];
            pStError = user == "" ? "Falta el usuario" : password == "" ? "Falta la contraseña" : "";
            if (pStError != "")
                return 1;
            lock (Lock)
                pDataOUT = new object[] { user, ++logins };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN);
            pDataOUT = pDataIN;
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
            lock (Lock)
                Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(folder, code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
            Log("AsignaEmpresa", empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Log("EjecutarSQL", sql);
            pDataOUT = new object[0];
            pStError = sql == "" ? "Falta la sentencia SQL" : "";
            if (sql == "")
                return 1;
            pDataOUT = new object[] { sql, empresa ?? "" };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta);
            lock (Lock)
            {
                if (!Providers.ContainsKey(ProviderName))
                    Providers[ProviderName] = new List<string>();
                Providers[ProviderName].Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, CommandText);
            lock (Lock)
            {
                List<string> values = Provider(ProviderName);
                string[] records = (Count == -1 ? values : values.Take(Count)).ToArray();
                RecsOut = records.Length;
                return string.Join("\n", records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName);
            lock (Lock)
                Provider(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (Lock)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            lock (Lock)
                return Provider(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row);
            lock (Lock)
                Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText);
            lock (Lock)
                Provider(ProviderName).Add(CommandText);
        }
    }
}
