// Stand-in for the Kactus application server, which can't be had here: a plain host of the session
// contract IKFdLogisWCF over net.tcp on Mono's WCF, whose answers come from the call's input, the session
// and one in-memory SQLite database shared by all sessions. Clients reach it over TLS with the certificate given.
// Run: mono KFdLogisWCF.exe <port> <certificate.pfx>
using KFdLogisBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace KFdLogisWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKFdLogis : IKFdLogisWCF
    {
        private static readonly SqliteConnection baseDatos = new SqliteConnection("Data Source=:memory:");
        private string usuario;
        private string empresa = "";

        public static void Main(string[] args)
        {
            baseDatos.Open();
            Consultar("CREATE TABLE SALIDAS(PROGRAMA, USUARIO, EMPRESA, FECHA)");
            Consultar("CREATE TABLE RMT(USUARIO, EMPRESA, DATOS)");
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puertoInterno = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            ServiceHost host = new ServiceHost(typeof(ServidorKFdLogis));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(IKFdLogisWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKFdLogisWCF", new Uri("net.tcp://" + IPAddress.Loopback + ":" + puertoInterno + "/IKFdLogisWCF"));
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            punto.Behaviors.Add(new RelacionaRespuestas());
            host.Open();
            X509Certificate2 certificado = new X509Certificate2(args[1]);
            TcpListener escucha = new TcpListener(IPAddress.Any, int.Parse(args[0]));
            escucha.Start();
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                new Thread(() => Atender(cliente, certificado, puertoInterno)).Start();
            }
        }

        // Mono's net.tcp takes no TLS upgrade: the client's preamble goes on to the host on the inner port without
        // the upgrade request, which is answered here, and the stream that TLS carries then goes on both ways.
        private static void Atender(TcpClient cliente, X509Certificate2 certificado, int puertoInterno)
        {
            try
            {
                using (cliente)
                using (TcpClient interno = new TcpClient(IPAddress.Loopback.ToString(), puertoInterno))
                {
                    NetworkStream red = cliente.GetStream();
                    NetworkStream wcf = interno.GetStream();
                    // Records: 0x00 version (two bytes), 0x02 via (length and text), the others one byte; 0x09 upgrade request.
                    for (int registro = red.ReadByte(); registro != 0x09; registro = red.ReadByte())
                    {
                        wcf.WriteByte((byte)registro);
                        Pasar(red, wcf, registro == 0x02 ? PasarLongitud(red, wcf) : registro == 0x00 ? 2 : 1);
                    }
                    Pasar(red, Stream.Null, PasarLongitud(red, Stream.Null));
                    red.WriteByte(0x0A);
                    using (SslStream tls = new SslStream(red))
                    {
                        tls.AuthenticateAsServer(certificado);
                        Task.WaitAny(tls.CopyToAsync(wcf), wcf.CopyToAsync(tls));
                    }
                }
            }
            catch (IOException)
            { }
            catch (AuthenticationException)
            { }
        }

        private static int PasarLongitud(Stream origen, Stream destino)
        {
            int longitud = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int octeto = origen.ReadByte();
                destino.WriteByte((byte)octeto);
                longitud |= (octeto & 0x7F) << desplazamiento;
                if (octeto < 0x80)
                {
                    return longitud;
                }
            }
        }

        private static void Pasar(Stream origen, Stream destino, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            for (int leidos = 0, n; leidos < cantidad; leidos += n)
            {
                n = origen.Read(datos, leidos, cantidad - leidos);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
            }
            destino.Write(datos, 0, cantidad);
        }

        private static List<object[]> Consultar(string sql, params object[] valores)
        {
            lock (baseDatos)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, baseDatos))
                {
                    for (int i = 0; i < valores.Length; i++)
                    {
                        comando.Parameters.AddWithValue("@p" + i, valores[i]);
                    }
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        List<object[]> filas = new List<object[]>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(valor => valor is DBNull ? null : valor).ToArray());
                        }
                        return filas;
                    }
                }
            }
        }

        private void Validar()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private static object[] Columnas(string tabla)
        {
            return Consultar("PRAGMA table_info(" + tabla + ")").Select(fila => fila[1]).ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Validar();
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", fila.Select((valor, i) => "@p" + i)) + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Validar();
            List<object[]> filas = Consultar(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText);
            object[] res = (Count == -1 ? filas : filas.Take(Count)).ToArray<object>();
            RecsOut = res.Length;
            return res;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return Consultar((string)Data[0]).Select(fila => fila[0]).FirstOrDefault();
        }

        public object AS_GetProviderNames()
        {
            Validar();
            return Consultar("SELECT name FROM sqlite_master WHERE type = 'table'").Select(fila => fila[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Validar();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Validar();
            return Consultar("SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = @p0", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Validar();
            Consultar(CommandText);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string usuarioIN = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            if (usuarioIN == "" || Convert.ToString(pDataIN.ElementAtOrDefault(1)) == "")
            {
                pStError = "El usuario y la clave no pueden estar vacios";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Consultar("INSERT INTO SALIDAS VALUES (@p0, @p1, @p2, @p3)", pStCodProg, usuario, empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(codigo => Consultar("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", codigo)
                .Select(fila => fila[0]).FirstOrDefault() ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            Consultar("INSERT INTO RMT VALUES (@p0, @p1, @p2)", usuario, empresa, string.Join(",", pDataIN));
            return Convert.ToInt32(Consultar("SELECT COUNT(*) FROM RMT")[0][0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pDataOUT = null;
            try
            {
                pDataOUT = Consultar((string)pDataIN[0]).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
    }

    // Mono gives its serializer no known types for synchronous operations: object[] in an object slot needs them.
    public class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new[] { typeof(object[]) });
        }
    }

    // Mono's fault replies carry no RelatesTo, without which the client drops them: it is set from the request.
    public class RelacionaRespuestas : IEndpointBehavior, IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            return request.Headers.MessageId;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply.Headers.RelatesTo == null)
            {
                reply.Headers.RelatesTo = (UniqueId)correlationState;
            }
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        { }

        public void Validate(ServiceEndpoint endpoint)
        { }
    }
}
