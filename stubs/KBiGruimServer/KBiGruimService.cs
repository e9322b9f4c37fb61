// Stand-in for the remote service behind IKBiGruimWCF, which can't be had here. Each session
// keeps its login and its context (key=value); the providers, named lists of text rows, are
// shared by every session. A packet of rows is a UTF-8 byte[], a row a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KBiGruimBD.ServiceReference;

namespace KBiGruimServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiGruimService : IKBiGruimWCF
    {
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();
        readonly Dictionary<string, string> context = new Dictionary<string, string>();
        string login;

        public static ServiceHost Open(int port, string service)
        {
            var host = new ServiceHost(typeof(KBiGruimService));
            host.AddServiceEndpoint(typeof(IKBiGruimWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + service);
            host.Open();
            return host;
        }

        void Call(string name)
        {
            Console.WriteLine(name + " (" + (login ?? "no login") + ")");
            if (login == null)
                throw new FaultException("No se ha realizado el login");
        }

        static List<string> Rows(string provider)
        {
            List<string> rows;
            if (!providers.TryGetValue(provider, out rows))
                throw new FaultException("No existe el proveedor " + provider);
            return rows;
        }

        static byte[] Packet(IEnumerable<string> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin");
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "Falta el login";
                return 1;
            }
            login = pDataIN[0].ToString();
            pDataOUT = new object[] { login, DateTime.Now };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates");
            string[] rows = Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                    providers[ProviderName] = new List<string>();
                providers[ProviderName].AddRange(rows);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords");
            lock (providers)
            {
                List<string> rows = Rows(ProviderName);
                List<string> records = (Count == -1 ? rows : rows.Take(Count)).ToList();
                RecsOut = records.Count;
                return Packet(records);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest");
            lock (providers)
                return Packet(Rows(ProviderName).Where(row => row.Contains(Data[0].ToString())));
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (providers)
                return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams");
            lock (providers)
                return Rows(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest");
            int index = Convert.ToInt32(Row);
            lock (providers)
            {
                List<string> rows = Rows(ProviderName);
                if (index < 0 || index >= rows.Count)
                    throw new FaultException("La fila " + index + " no existe en " + ProviderName);
                return rows[index];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute");
            lock (providers)
                OwnerData = Rows(ProviderName).RemoveAll(row => row == CommandText);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL");
            pDataOUT = new object[0];
            foreach (object item in pDataIN)
            {
                string[] pair = item.ToString().Split(new[] { '=' }, 2);
                if (pair.Length < 2)
                {
                    pStError = "El elemento " + item + " no es llave=valor";
                    return 1;
                }
                context[pair[0]] = pair[1];
            }
            pDataOUT = context.Select(pair => (object)(pair.Key + "=" + pair.Value)).ToArray();
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic");
            string[] keys = pDataIN.Select(key => key.ToString()).ToArray();
            pDataOUT = keys.Where(context.ContainsKey).Select(key => (object)(key + "=" + context[key])).ToArray();
            return pDataOUT.Length == keys.Length ? 1 : 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa");
            context["EMPRESA"] = pDataIN[0].ToString();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas");
            context["SALIDA"] = pStCodProg;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT");
            if (pDataIN == null || pDataIN.Length == 0)
                return 1;
            context["RMT"] = string.Join(",", pDataIN);
            return 0;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo");
            string folder = Path.GetDirectoryName(typeof(KBiGruimService).Assembly.Location);
            pDataOUT = new object[] { Path.Combine(folder, pArrPrograma[0] + ".exe") };
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }
    }
}
