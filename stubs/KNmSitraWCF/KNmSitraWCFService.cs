// Stand-in for the application server behind ServiceReference.IKNmSitraWCF, which can't be had here.
// It serves the library's own contract on net.tcp://ARG1/ARG2 until its standard input ends, and tests
// host it in-process. Answers come from what the calls send and what earlier calls stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmSitraBD.ServiceReference;

namespace KNmSitraWCF
{
    // Mono sends a FaultException's own message only with exception details included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmSitraWCFService : IKNmSitraWCF
    {
        /// <summary>Provider data outlives the sessions, as the server's database would.</summary>
        static readonly Dictionary<string, object> Providers = new Dictionary<string, object>();
        /// <summary>The session that logged in last.</summary>
        public static KNmSitraWCFService LastLogin;
        public string User;
        public string Empresa;
        public readonly List<string> Salidas = new List<string>();

        static void Main(string[] args)
        {
            var host = Start(args[0], args[1]);
            Console.WriteLine("KNmSitraWCF stand-in on net.tcp://{0}/{1}", args[0], args[1]);
            Console.In.ReadToEnd();
            host.Close();
        }

        /// <summary>Hosts this service, or the subclass given, on net.tcp://valueA/valueB.</summary>
        public static ServiceHost Start(string valueA, string valueB, Type service = null)
        {
            var host = new ServiceHost(service ?? typeof(KNmSitraWCFService));
            host.AddServiceEndpoint(typeof(IKNmSitraWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB);
            host.Open();
            return host;
        }

        void CheckLogin()
        {
            if (User == null)
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
        }

        object Stored(string ProviderName)
        {
            CheckLogin();
            lock (Providers)
            {
                object data;
                if (!Providers.TryGetValue(ProviderName, out data))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                return data;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            pStError = "";
            if (user == "")
            {
                pStError = "Usuario no valido";
                return 1;
            }
            User = user;
            pDataOUT = new object[] { user };
            LastLogin = this;
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Providers)
                Providers[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            if (CommandText == null)
                throw new FaultException("CommandText es obligatorio");
            object data = Stored(ProviderName);
            RecsOut = 1;
            OwnerData = CommandText + "|" + Params.Length + "|" + string.Join(",", Params);
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return ProviderName + ":" + Data.Length + ":" + string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys.OrderBy(k => k));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return ProviderName + ":" + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Stored(ProviderName);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Params = ProviderName + ":" + CommandText + "(" + Params + ")";
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)string.Join("/", pStParams, pStTipUsua, pStCodUsua, p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            string sql = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[0];
            pStError = "";
            if (sql == "")
            {
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = new object[] { User, sql };
            return 0;
        }
    }
}
