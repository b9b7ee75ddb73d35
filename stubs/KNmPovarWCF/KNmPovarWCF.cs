// Stand-in for the application server, a host program that is not rebuilt here. It answers the
// contract ServiceReference.IKNmPovarWCF on net.tcp://127.0.0.1:PORT/ from the values each session
// sends, so that the library's code can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmPovarBD.ServiceReference;

namespace KNmPovarWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPovarWCF : IKNmPovarWCF
    {
        private string usuario;
        private string empresa;
        private readonly List<string> proveedores = new List<string>();

        /// <summary>
        /// Opens the host on net.tcp://127.0.0.1:port/; the tests open it in their own process.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KNmPovarWCF));
            host.AddServiceEndpoint(typeof(IKNmPovarWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("KNmPovarWCF listening on net.tcp://127.0.0.1:" + args[0] + "/ until standard input ends");
            Console.In.ReadToEnd();
            host.Close();
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a login in this session. It also notes the provider.
        /// </summary>
        private string Sesion(string proveedor = null)
        {
            if (usuario == null)
                throw new FaultException("No hay una sesion iniciada: llame primero a ProgramLogin");
            if (proveedor != null && !proveedores.Contains(proveedor))
                proveedores.Add(proveedor);
            return proveedor;
        }

        private int Eco(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = new object[] { usuario }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            OwnerData = Sesion(ProviderName) + ":" + ((byte[])Delta).Length;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var registros = Encoding.UTF8.GetBytes(Sesion(ProviderName) + "|" + CommandText + "|" + string.Join(",", Params));
            RecsOut = Params.Length;
            Params = new object[] { RecsOut };
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion(ProviderName);
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Sesion(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join(",", Sesion(ProviderName), RequestType, Row);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion(ProviderName);
            Params = CommandText + Params;
            OwnerData = CommandText + OwnerData;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            return Eco(pDataIN, out pDataOUT);
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("El codigo de programa es obligatorio");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(programa => (object)string.Join("/", empresa, programa, pStParams, pStTipUsua, pStCodUsua)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Eco(pDataIN, out pDataOUT);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Eco(pDataIn, out pDataOut);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pStError = "";
            return Eco(pDataIn, out pDataOut);
        }
    }
}
