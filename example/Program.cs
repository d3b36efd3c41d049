// Plays the Delphi client's part: points KNmBepro at the application server, logs in and, when the
// login succeeds, asks for the server's date and its provider names.
using System;
using KNmBeproBD;

public static class Program
{
    public static void Main(string[] args)
    {
        KNmBepro appServer = new KNmBepro();
        appServer.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int result = appServer.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        object[] items = dataOut as object[];
        Console.WriteLine("ProgramLogin: " + result);
        Console.WriteLine("Error: " + error);
        Console.WriteLine("Datos: " + (items != null ? string.Join(", ", items) : Convert.ToString(dataOut)));
        if (result == 0 && string.IsNullOrEmpty(error))
        {
            Console.WriteLine("Fecha del servidor: " + appServer.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + appServer.AS_GetProviderNames());
        }
        appServer.Dispose();
    }
}
