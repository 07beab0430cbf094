// Stand-in for the real application server, which is not rebuilt here. It serves IKNmPaconWCF
// plainly, every answer computed from what it receives, so that KNmPacon can be run end to end.
// Mono ignores ServiceKnownType: nothing it returns in a slot typed object is an object[].
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPaconBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class PaconService : IKNmPaconWCF
    {
        /// <summary>Provider name -> packets, shared by all sessions.</summary>
        public static readonly Dictionary<string, List<byte[]>> Providers = new Dictionary<string, List<byte[]>>();

        /// <summary>ActualizarSalidas and AsignaEmpresa calls, one line each, shared by all sessions.</summary>
        public static readonly List<string> Salidas = new List<string>();

        /// <summary>The login of this session (one instance per session).</summary>
        object[] login;

        /// <summary>`AppServer.exe PORT` serves until it is stopped.</summary>
        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("AppServer: net.tcp://localhost:" + args[0] + "/IKNmPaconWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(PaconService));
            host.AddServiceEndpoint(typeof(IKNmPaconWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmPaconWCF");
            host.Open();
            return host;
        }

        void Logged()
        {
            if (login == null)
                throw new FaultException("Debe ingresar primero con ProgramLogin");
        }

        List<byte[]> Packets(string provider)
        {
            List<byte[]> packets;
            if (!Providers.TryGetValue(provider, out packets))
                Providers[provider] = packets = new List<byte[]>();
            return packets;
        }

        void Salida(string line)
        {
            lock (Salidas)
                Salidas.Add(line);
            Console.WriteLine(line);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Logged();
            lock (Providers)
                Packets(ProviderName).Add((byte[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Logged();
            byte[][] taken;
            lock (Providers)
                taken = Packets(ProviderName).Take(Count == -1 ? int.MaxValue : Count).ToArray();
            RecsOut = taken.Length;
            OwnerData = string.Join(",", Params);
            return taken.SelectMany(p => p).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Logged();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Logged();
            lock (Providers)
                return string.Join(",", Providers.Where(p => p.Value.Count > 0).Select(p => p.Key));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Logged();
            lock (Providers)
                return Packets(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Logged();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Logged();
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "El usuario es obligatorio";
                pDataOUT = new object[0];
                return 1;
            }
            login = pDataIN;
            pDataOUT = new object[] { pDataIN[0], DateTime.Now };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Logged();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Logged();
            Salida("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Logged();
            pDataOUT = pArrPrograma.Select(code => (object)(code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Logged();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Logged();
            Salida("AsignaEmpresa " + string.Join(",", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Logged();
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "El texto SQL es obligatorio";
                pDataOUT = new object[0];
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
