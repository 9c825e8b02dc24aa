// Plays the Delphi client's part: creates KNmSitra and calls each member of IKNmSitra and
// Midas.IAppServer once, printing what comes back.
// Arguments: host:port, service name, user, SQL statement.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using KNmSitraBD;

class Program
{
    /// <summary>
    /// Arrays print as "[a, b]", nested ones recursively. Byte arrays are read as UTF-8 text, to
    /// match the packets sent below. Anything else goes through Convert.ToString, which turns null
    /// into an empty string.
    /// </summary>
    static string Show(object value)
    {
        if (value is object[] array)
            return "[" + string.Join(", ", array.Select(Show)) + "]";
        if (value is byte[] bytes)
            return Encoding.UTF8.GetString(bytes);
        return Convert.ToString(value);
    }

    /// <summary>
    /// Only COMException is caught, and its message is printed so the following calls still run;
    /// any other exception ends the program.
    /// </summary>
    static void Call(string name, Func<object> call)
    {
        try
        {
            Console.WriteLine(name + ": " + Show(call()));
        }
        catch (COMException e)
        {
            Console.WriteLine(name + " COMException: " + e.Message);
        }
    }

    static void Main(string[] args)
    {
        // One KNmSitra is used through both of its interfaces, the way the COM client sees it.
        var sitra = new KNmSitra();
        IKNmSitra client = sitra;
        Midas.IAppServer appServer = sitra;
        // The channel is set up from host:port and the service name before any other call.
        client.Set_Appserver(args[0], args[1]);
        // ownerData and parameters start as empty strings and are passed by ref, so each call
        // sends whatever the call before it left there.
        object dataOut, ownerData = "", parameters = "";
        string error;
        int count;
        // The login with the user from args[2] comes first. The calls after it run in a fixed
        // order, whether or not the login succeeds.
        Call("ProgramLogin", () => client.ProgramLogin(new object[] { args[2] }, out dataOut, out error) + " " + Show(dataOut) + " " + error);
        Call("AsignaEmpresa", () => { client.AsignaEmpresa(new object[] { "01" }); return "ok"; });
        Call("AS_ApplyUpdates", () => appServer.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("empleado 1"), 0, out count, ref ownerData) + " errors " + count);
        Call("AS_GetProviderNames", () => appServer.AS_GetProviderNames());
        // A null CommandText is sent, and the records, the count and the changed ownerData are
        // printed together.
        Call("AS_GetRecords", () => Show(appServer.AS_GetRecords("Empleados", -1, out count, 0, null, ref parameters, ref ownerData)) + " records " + count + " " + ownerData);
        Call("AS_RowRequest", () => appServer.AS_RowRequest("Empleados", "1", 0, ref ownerData));
        Call("AS_GetParams", () => appServer.AS_GetParams("Empleados", ref ownerData));
        Call("AS_DataRequest", () => appServer.AS_DataRequest("Empleados", new object[] { "dato" }));
        Call("AS_Execute", () => { appServer.AS_Execute("Empleados", "Recalcular", ref parameters, ref ownerData); return parameters; });
        Call("Generic", () => client.Generic(new object[] { "a", "b" }, out dataOut) + " " + Show(dataOut));
        Call("BuscarFechaServidor", () => client.BuscarFechaServidor());
        Call("ActualizarSalidas", () => { client.ActualizarSalidas("KNmSitra"); return "ok"; });
        Call("BuscarPathProgramaArreglo", () => { client.BuscarPathProgramaArreglo(new object[] { "Nomina" }, "C:/Kactus", "A", args[2], out dataOut); return dataOut; });
        Call("GenerarRMT", () => client.GenerarRMT(new object[] { "2026", "12" }));
        Call("EjecutarSQL", () => client.EjecutarSQL(new object[] { args[3] }, out dataOut, out error) + " " + Show(dataOut) + " " + error);
        sitra.Dispose();
        Console.WriteLine("Dispose: ok");
    }
}
