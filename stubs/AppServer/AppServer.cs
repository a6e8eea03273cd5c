// Stand-in for the application server, which can't be had here: it keeps everything in memory and
// answers from what it is given. It is not the real server; it only lets the library's calls run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using ComBridge.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        public static readonly Dictionary<string, byte[]> Providers = new Dictionary<string, byte[]>();
        public static readonly List<string> Salidas = new List<string>();

        private string user;
        private string company;

        public static ServiceHost Open(int port, Type service = null)
        {
            ServiceHost host = new ServiceHost(service ?? typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmIcUcpWCF");
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug == null)
            {
                debug = new ServiceDebugBehavior();
                host.Description.Behaviors.Add(debug);
            }
            debug.IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Open(port);
            Console.WriteLine("Serving " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Login refused: the user is empty";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, DateTime.Now };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0] as string;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "The SQL is empty";
                return 1;
            }
            pDataOUT = new object[] { user, company, pDataIN[0] };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            string salida = user + ":" + pStCodProg;
            lock (Salidas) Salidas.Add(salida);
            Console.WriteLine("Salida " + salida);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(program => (object)(program + ".exe " + pStParams)).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Providers)
            {
                byte[] packet;
                Providers.TryGetValue(ProviderName, out packet);
                Providers[ProviderName] = (packet ?? new byte[0]).Concat((byte[])Delta).ToArray();
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            byte[] packet = Packet(ProviderName);
            RecsOut = packet.Length;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            lock (Providers) return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = ProviderName;
            return Packet(ProviderName).Length;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("The command for " + ProviderName + " is empty");
            }
            Params = CommandText + "," + ProviderName;
        }

        private static byte[] Packet(string ProviderName)
        {
            lock (Providers)
            {
                byte[] packet;
                if (!Providers.TryGetValue(ProviderName, out packet))
                {
                    throw new FaultException("Unknown provider " + ProviderName);
                }
                return packet;
            }
        }
    }
}
