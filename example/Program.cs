/*
 * Connects to the server named by the first two arguments and logs in with the next two, stopping
 * with exit code 1 if the login result is not zero. It then prints the server's date, the provider
 * names and every record of the provider named by the fifth argument, and finally disposes the
 * client.
 */
using System;
using System.Linq;
using KNmIsarlBD;

// Does the desktop client's part: Example HOST PORT USER PASSWORD PROVIDER
class Program
{
    static string Show(object value)
    {
        object[] list = value as object[];
        // Nested arrays print recursively, so { 1, { "a" } } gives "{1, {a}}".
        return list == null ? Convert.ToString(value) : "{" + string.Join(", ", list.Select(Show)) + "}";
    }

    static int Main(string[] args)
    {
        KNmIsarl server = new KNmIsarl();
        server.Set_Appserver(args[0], args[1]);
        object output;
        string error;
        int login = server.ProgramLogin(new object[] { args[2], args[3] }, out output, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(output) + " " + error);
        if (login != 0)
            return 1;
        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
        int count;
        object parameters = DBNull.Value, ownerData = null;
        // Count -1 asks for all rows, and the tests show the DBNull parameters coming back as an
        // empty string.
        object rows = server.AS_GetRecords(args[4], -1, out count, 0, null, ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + count + " " + Show(rows));
        server.Dispose();
        return 0;
    }
}
