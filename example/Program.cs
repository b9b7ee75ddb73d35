using System;
using System.Text;
using KNmPovarBD;

namespace Example
{
    /// <summary>
    /// Does the client application's part, which loads KNmPovar through COM: logs in, reads the
    /// server's date and one provider's records. Arguments: host port user password.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var povar = new KNmPovar();
            povar.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int resultado = povar.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + resultado + (resultado == 1 ? " " + error : ""));

            if (resultado == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + povar.BuscarFechaServidor());

                Midas.IAppServer appServer = povar;
                int recsOut;
                object parametros = new object[] { "2026", "Bogota" };
                object ownerData = null;
                var registros = (byte[])appServer.AS_GetRecords("dspClientes", -1, out recsOut, 0, "select * from clientes where anio = :anio and ciudad = :ciudad", ref parametros, ref ownerData);
                Console.WriteLine("AS_GetRecords (" + recsOut + "): " + Encoding.UTF8.GetString(registros));
            }
            povar.Dispose();
        }
    }
}
