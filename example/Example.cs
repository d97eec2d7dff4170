// The COM client's part: create KSlAreas, connect, log in, call each job once, dispose.
// Usage: mono example/bin/Debug/net48/Example.exe <host> <port> <user> <password>
using KSlAreasBD;
using System;
using System.Text;


public static class Example
{
    /// <summary>
    /// Formats an answer for the console: a byte array is decoded as UTF-8 with newlines shown as
    /// "|", so "1;Bogota\n2;Cali" prints as "1;Bogota|2;Cali" in quotes; an object array is joined
    /// with each element's ToString, and DBNull and null get their own names.
    /// </summary>
    private static string Show(object value)
    {
        if (value is byte[]) return "\"" + Encoding.UTF8.GetString((byte[])value).Replace("\n", "|") + "\"";
        if (value is object[]) return "{" + string.Join(", ", (object[])value) + "}";
        if (value is DBNull) return "DBNull";
        return value == null ? "null" : value.ToString();
    }

    public static int Main(string[] args)
    {
        // The using block disposes the client on every exit, including the early return after a
        // refused login.
        using (KSlAreas server = new KSlAreas())
        {
            // Host and port come from the first two arguments and are set before any call.
            server.Set_Appserver(args[0], args[1]);

            object data, owner = null;
            string error;
            // A result of 1 means refused, with the reason in error; the program then exits with
            // code 1 before any other call.
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) == 1)
            {
                Console.WriteLine("ProgramLogin refused: " + error);
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + Show(data));

            int count;
            // Three records in one UTF-8 packet, one per line as "id;name".
            object delta = Encoding.UTF8.GetBytes("1;Bogota\n2;Cali\n3;Medellin");
            Console.WriteLine("AS_ApplyUpdates: " + Show(server.AS_ApplyUpdates("Areas", delta, 0, out count, ref owner)) + ", errors " + count);
            object param = 5;
            // Asks for two records, passing 5 as the only parameter; owner is printed afterwards
            // to show what the server left in it.
            object records = server.AS_GetRecords("Areas", 2, out count, 0, null, ref param, ref owner);
            Console.WriteLine("AS_GetRecords: " + Show(records) + ", " + count + " records, params sent " + owner);
            Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
            Console.WriteLine("AS_GetParams: " + Show(server.AS_GetParams("Areas", ref owner)));
            Console.WriteLine("AS_RowRequest: " + Show(server.AS_RowRequest("Areas", "2;", 0, ref owner)));
            Console.WriteLine("AS_DataRequest: " + Show(server.AS_DataRequest("Areas", new object[] { "a", 1 })));

            // AsignaEmpresa returns nothing, so the program prints the code it sent.
            server.AsignaEmpresa(new object[] { "EMP01" });
            Console.WriteLine("AsignaEmpresa: EMP01");
            Console.WriteLine("Generic: " + server.Generic(new object[] { "x", "y" }, out data) + ", " + Show(data));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.ActualizarSalidas("NOM001");
            Console.WriteLine("ActualizarSalidas: NOM001");
            server.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", args[2], out data);
            Console.WriteLine("BuscarPathProgramaArreglo: " + Show(data));
            Console.WriteLine("GenerarRMT: " + server.GenerarRMT(new object[] { "2026", "12", "RMT" }));
            Console.WriteLine("EjecutarSQL: " + server.EjecutarSQL(new object[] { "SELECT * FROM areas" }, out data, out error) + ", " + Show(data));

            // AS_Execute takes its parameters by ref, so a variable holding null is passed.
            object none = null;
            server.AS_Execute("Areas", "DELETE", ref none, ref owner);
            // AS_GetParams is called again after the DELETE to print the provider's state after
            // it.
            Console.WriteLine("AS_Execute DELETE, then AS_GetParams: " + Show(server.AS_GetParams("Areas", ref owner)));
        }
        return 0;
    }
}
