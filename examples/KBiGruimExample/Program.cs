// Plays the desktop application's part: connects a KBiGruim to the server, logs in, sends two
// rows and reads them back.
// Usage: KBiGruimExample.exe host:port service login
using System;
using System.Text;
using KBiGruimBD;

namespace KBiGruimExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var bridge = new KBiGruim();
            bridge.Set_Appserver(args[0], args[1]);

            object data;
            string error;
            int result = bridge.ProgramLogin(new object[] { args[2] }, out data, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);

            object owner = null;
            int errors;
            bridge.AS_ApplyUpdates("EJEMPLO", Encoding.UTF8.GetBytes("primera fila\nsegunda fila"), 0, out errors, ref owner);

            object param = DBNull.Value;
            int recs;
            object records = bridge.AS_GetRecords("EJEMPLO", -1, out recs, 0, "", ref param, ref owner);
            Console.WriteLine("AS_GetRecords: " + recs + " rows");
            Console.WriteLine(Encoding.UTF8.GetString((byte[])records));

            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.Dispose();
        }
    }
}
