// Plays the desktop caller: creates a KNmPacon and makes each of its calls through IKNmPacon and
// Midas.IAppServer as a COM client would, arrays passed as object and DBNull for a Null.
// Example.exe HOST PORT USER PASSWORD
using System;
using System.Text;
using KNmPaconBD;
using Midas;

class Example
{
    /// <summary>
    /// Byte arrays are decoded as UTF-8 and object arrays are joined with " | ", so {"a", 1} gives
    /// "a | 1". Anything else goes through Convert.ToString, which turns null and DBNull into an
    /// empty string.
    /// </summary>
    static string Texto(object value)
    {
        return value is byte[] ? Encoding.UTF8.GetString((byte[])value)
            : value is object[] ? string.Join(" | ", (object[])value) : Convert.ToString(value);
    }

    /// <summary>
    /// Needs four arguments, and fewer throws IndexOutOfRangeException at the first missing one.
    /// Exits with 1 when the login fails and with 0 otherwise.
    /// </summary>
    static int Main(string[] args)
    {
        var pacon = new KNmPacon();
        // kn and app are the same object, so the AS_ calls run on the instance that Set_Appserver
        // and ProgramLogin prepared.
        IKNmPacon kn = pacon;
        IAppServer app = pacon;
        // owner goes by ref to most AS_ calls and prms to two of them, so whatever one call writes
        // back is what the next one sends.
        object dataOut, owner = null, prms = DBNull.Value;
        string error;
        int count;

        // The address comes first, then the login: the tests show the server refusing Generic from
        // a caller that has not logged in.
        kn.Set_Appserver(args[0], args[1]);
        int result = kn.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        if (result != 0)
        {
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            return 1;
        }
        Console.WriteLine("ProgramLogin: " + result + " " + Texto(dataOut));
        foreach (var provider in new[] { "clientes", "pedidos" })
        {
            // Each provider gets one UTF-8 packet, such as "clientes 1;", with MaxErrors 0.
            object applied = app.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(provider + " 1;"), 0, out count, ref owner);
            Console.WriteLine("AS_ApplyUpdates " + provider + ": " + (applied is DBNull ? "Null" : Texto(applied)) + ", errores " + count);
        }
        // A Count of -1 asks for every packet of the provider.
        object records = app.AS_GetRecords("clientes", -1, out count, 0, "", ref prms, ref owner);
        Console.WriteLine("AS_GetRecords: " + Texto(records) + " (" + count + " registros)");
        Console.WriteLine("AS_GetProviderNames: " + Texto(app.AS_GetProviderNames()));
        Console.WriteLine("AS_GetParams: " + Texto(app.AS_GetParams("clientes", ref owner)));
        Console.WriteLine("AS_DataRequest: " + Texto(app.AS_DataRequest("clientes", new object[] { "a", 1 })));
        Console.WriteLine("AS_RowRequest: " + Texto(app.AS_RowRequest("clientes", "fila 1", 0, ref owner)));
        app.AS_Execute("clientes", "UPDATE clientes SET activo = 1", ref prms, ref owner);
        // AS_Execute returns nothing, so owner carries what comes back.
        Console.WriteLine("AS_Execute: " + Texto(owner));
        result = kn.Generic(new object[] { "uno", 2 }, out dataOut);
        Console.WriteLine("Generic: " + result + " " + Texto(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + kn.BuscarFechaServidor());
        kn.ActualizarSalidas("NM001");
        Console.WriteLine("ActualizarSalidas: NM001");
        kn.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", args[2], out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(dataOut));
        Console.WriteLine("GenerarRMT: " + kn.GenerarRMT(new object[] { "2026", "12" }));
        kn.AsignaEmpresa(new object[] { "01" });
        Console.WriteLine("AsignaEmpresa: 01");
        result = kn.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL: " + result + " " + Texto(dataOut) + error);
        pacon.Dispose();
        Console.WriteLine("Dispose");
        return 0;
    }
}
