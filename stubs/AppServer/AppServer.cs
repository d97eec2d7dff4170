// Stand-in for the application server, which can't be had here: a small WCF service written from
// the contract IKSlAreasWCF and its callers. Every answer is computed from the call and the state.
using KSlAreasBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;


namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KSlAreasService : IKSlAreasWCF
    {
        /// <summary>
        /// Provider name to records, shared by all sessions.
        /// </summary>
        private static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();

        private string user;
        private string company = "";

        public static ServiceHost Host(string port)
        {
            ServiceHost host = new ServiceHost(typeof(KSlAreasService));
            host.AddServiceEndpoint(typeof(IKSlAreasWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKSlAreasWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8090";
            ServiceHost host = Host(port);
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Show(object value)
        {
            if (value is byte[]) return "\"" + Encoding.UTF8.GetString((byte[])value).Replace("\n", "|") + "\"";
            if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>
        /// Prints the call, and refuses it with a fault while the session has not logged in.
        /// </summary>
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null)
                throw new FaultException(operation + ": the session has not logged in");
        }

        private static List<string> Records(string providerName)
        {
            List<string> records;
            if (!Providers.TryGetValue(providerName ?? "", out records))
                throw new FaultException("Unknown provider " + providerName);
            return records;
        }

        private static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", records));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName)) Providers[ProviderName] = new List<string>();
                Providers[ProviderName].AddRange(Encoding.UTF8.GetString((byte[])Delta).Split('\n'));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (Providers)
            {
                List<string> records = Records(ProviderName);
                List<string> taken = records.Take(Count == -1 ? records.Count : Count).ToList();
                RecsOut = taken.Count;
                OwnerData = Params.Length + ":" + string.Join(",", Params);
                return Packet(taken);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Providers) return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            lock (Providers) return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Providers) return Packet(Records(ProviderName).Where(r => r.StartsWith(Row.ToString())));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            if (CommandText == "DELETE")
                lock (Providers) Records(ProviderName).Clear();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin(" + Show(pDataIN) + ")");
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "A user and a password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", (object)pDataIN);
            pDataOUT = new object[] { company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            Console.WriteLine(user + " left " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStCodUsua + "/" + p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
            company = pDataIN[0].ToString();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", (object)pDataIN);
            string sql = pDataIN[0] as string;
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrWhiteSpace(sql))
            {
                pStError = "Empty statement";
                return 1;
            }
            pDataOUT = sql.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Cast<object>().ToArray();
            return 0;
        }
    }
}
