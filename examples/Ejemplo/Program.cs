// Does the part of the host, the Delphi MIDAS client: connects, logs in and runs each SQL given.
// Uso: Ejemplo host puerto usuario clave [sql ...]
using KFdLogisBD;
using System;
using System.Linq;

namespace Ejemplo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KFdLogis servidor = new KFdLogis())
            {
                servidor.Set_Appserver(args[0], args[1]);
                // The login data is the user and key as a two-element array; on success dataOut is
                // an object[] that is joined for printing.
                int res = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object dataOut, out string txtError);
                Console.WriteLine(res == 0 ? "Ingreso: " + string.Join(" ", (object[])dataOut) : "Error: " + txtError);
                // Exit code 1 means the login failed and no SQL was run.
                if (res != 0)
                {
                    return 1;
                }
                // Every argument after the fourth is one SQL statement, run in order; a failing
                // one prints its error and the rest still run.
                foreach (string sql in args.Skip(4))
                {
                    if (servidor.EjecutarSQL(new object[] { sql }, out object filas, out string error) != 0)
                    {
                        Console.WriteLine(sql + ": " + error);
                        continue;
                    }
                    Console.WriteLine(sql);
                    // A null result is treated as no rows, so only the statement is printed.
                    foreach (object[] fila in (object[])filas ?? new object[0])
                    {
                        // Each row is itself an object[] of column values.
                        Console.WriteLine("  " + string.Join(" | ", fila));
                    }
                }
            }
            return 0;
        }
    }
}
