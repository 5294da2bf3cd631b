using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace KFdLogisBD.Tests
{
    // Starts the stand-in server (stubs/KFdLogisWCF) with mono on a free loopback port, with a certificate made for
    // localhost, and ends it by its process id.
    public sealed class ServidorKactus : IDisposable
    {
        public readonly string Puerto;
        private readonly string certificado = Path.GetTempFileName();
        private readonly X509Certificate2 raiz;
        private int id;

        public ServidorKactus()
        {
            // Binding port 0 lets the system pick a free port, which is released at once so the
            // server can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            using (RSA clave = RSA.Create(2048))
            using (X509Certificate2 propio = new CertificateRequest("CN=localhost", clave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            {
                File.WriteAllBytes(certificado, propio.Export(X509ContentType.Pfx));
                // Only the public certificate is reloaded from RawData, so the Root store receives
                // no private key.
                raiz = X509CertificateLoader.LoadCertificate(propio.RawData);
            }
            Confianza(almacen => almacen.Add(raiz));
            Iniciar();
        }

        public void Iniciar()
        {
            // The name of the folder above the output folder, for example "Debug" for
            // bin/Debug/net8.0, so the stub is taken from the same build configuration; five
            // levels up from there is the repository root.
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KFdLogisWCF/bin", configuracion, "net48/KFdLogisWCF.exe");
            id = Process.Start("mono", "\"" + Path.GetFullPath(exe) + "\" " + Puerto + " \"" + certificado + "\"").Id;
            // The loop tries to connect every 100 ms; once intento reaches 200 the filter no
            // longer applies, so after about 20 seconds the SocketException reaches the caller.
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

        /// <summary>
        /// Kills the process by the id saved by the latest Iniciar.
        /// </summary>
        public void Detener()
        {
            using (Process proceso = Process.GetProcessById(id))
            {
                proceso.Kill();
                proceso.WaitForExit();
            }
        }

        // The client trusts the stand-in's certificate while the tests run.
        private void Confianza(Action<X509Store> cambio)
        {
            using (X509Store almacen = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                almacen.Open(OpenFlags.ReadWrite);
                cambio(almacen);
            }
        }

        public void Dispose()
        {
            Detener();
            Confianza(almacen => almacen.Remove(raiz));
            File.Delete(certificado);
        }
    }
}
