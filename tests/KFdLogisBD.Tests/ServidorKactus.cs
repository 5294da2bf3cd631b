using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KFdLogisBD.Tests
{
    // Starts the stand-in server (stubs/KFdLogisWCF) with mono on a free loopback port and ends it by its process id.
    public sealed class ServidorKactus : IDisposable
    {
        public readonly string Puerto;
        private int id;

        public ServidorKactus()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KFdLogisWCF/bin", configuracion, "net48/KFdLogisWCF.exe");
            id = Process.Start("mono", "\"" + Path.GetFullPath(exe) + "\" " + Puerto).Id;
            for (int intento = 0; ; intento++)
            {
                try
                {
                    new TcpClient("localhost", int.Parse(Puerto)).Close();
                    return;
                }
                catch (SocketException) when (intento < 200)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Detener()
        {
            using (Process proceso = Process.GetProcessById(id))
            {
                proceso.Kill();
                proceso.WaitForExit();
            }
        }

        public void Dispose()
        {
            Detener();
        }
    }
}
