// Does the desktop client's part: Example.exe server port user password
using System;
using KNmLiicoBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var library = new KNmLiico();
            IKNmLiico client = library;
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The user and password travel as a two-element array; the returned code is printed
            // with the server's error text and becomes the exit code, where 0 means the login
            // succeeded.
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("Login: " + result + " " + error);
            if (result == 0)
                Console.WriteLine("Server date: " + client.BuscarFechaServidor());
            // Disposing closes the client's channel to the server.
            library.Dispose();
            return result;
        }
    }
}
