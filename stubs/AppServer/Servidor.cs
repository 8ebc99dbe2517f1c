// Stand-in for the application server's host: a TcpListener on 127.0.0.1 that speaks the .NET
// message framing that the WCF client's NetTcpBinding(SecurityMode.None) sends, with one Servicio
// per connection (the session). Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KAcRptGPBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public static class Servidor
    {
        private const string AccionFalla = "http://www.w3.org/2005/08/addressing/soap/fault";
        private static readonly string Espacio = typeof(IKAcRptGPWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly Dictionary<string, MethodInfo> Operaciones =
            typeof(IKAcRptGPWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        public static void Main(string[] args)
        {
            int puerto = Iniciar(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + puerto);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening at the port (0: a free one) and returns it. Sessions idle for longer
        /// than segundosInactivo are closed.
        /// </summary>
        public static int Iniciar(int puerto, int segundosInactivo)
        {
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            new SqliteCommand("CREATE TABLE salidas (programa, usuario, fecha)", db).ExecuteNonQuery();
            TcpListener listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = listener.AcceptTcpClient();
                    cliente.ReceiveTimeout = segundosInactivo * 1000;
                    new Thread(() => Atender(cliente, new Servicio(db))) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Atender(TcpClient cliente, Servicio servicio)
        {
            using (cliente)
            {
                try
                {
                    NetworkStream stream = cliente.GetStream();
                    BinaryReader reader = new BinaryReader(stream);
                    BinaryWriter writer = new BinaryWriter(stream);
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, 0);

                    // Preamble: version, mode, via and known encoding records up to the preamble end.
                    for (byte registro = reader.ReadByte(); registro != 0x0C; registro = reader.ReadByte())
                    {
                        switch (registro)
                        {
                            case 0x00: reader.ReadBytes(2); break;
                            case 0x01: case 0x03: reader.ReadByte(); break;
                            case 0x02: reader.ReadBytes(reader.Read7BitEncodedInt()); break;
                            default: throw new InvalidDataException("Unexpected preamble record " + registro);
                        }
                    }
                    writer.Write((byte)0x0B);

                    // Sized envelopes until the end record.
                    for (byte registro = reader.ReadByte(); registro == 0x06; registro = reader.ReadByte())
                    {
                        byte[] datos = reader.ReadBytes(reader.Read7BitEncodedInt());
                        Message respuesta = Responder(servicio, encoder.ReadMessage(new ArraySegment<byte>(datos), buffers, encoder.ContentType));
                        ArraySegment<byte> salida = encoder.WriteMessage(respuesta, int.MaxValue, buffers);
                        writer.Write((byte)0x06);
                        writer.Write7BitEncodedInt(salida.Count);
                        writer.Write(salida.Array, salida.Offset, salida.Count);
                    }
                    writer.Write((byte)0x07);
                }
                catch (Exception)
                {
                    // Idle for too long, the client went away, or the call failed: the session is
                    // aborted, as the real server aborts it.
                    cliente.LingerState = new LingerOption(true, 0);
                }
            }
        }

        private static Message Responder(Servicio servicio, Message solicitud)
        {
            MethodInfo metodo = Operaciones[solicitud.Headers.Action];
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            XmlDictionaryReader cuerpo = solicitud.GetReaderAtBodyContents();
            cuerpo.ReadStartElement(metodo.Name, Espacio);
            foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
            {
                argumentos[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(cuerpo);
            }

            Message respuesta;
            try
            {
                object resultado = metodo.Invoke(servicio, argumentos);
                MemoryStream ms = new MemoryStream();
                using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(ms))
                {
                    writer.WriteStartElement(metodo.Name + "Response", Espacio);
                    if (metodo.ReturnType != typeof(void))
                    {
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(writer, resultado);
                    }
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializador(p.ParameterType, p.Name).WriteObject(writer, argumentos[p.Position]);
                    }
                    writer.WriteEndElement();
                }
                respuesta = Message.CreateMessage(solicitud.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    XmlDictionaryReader.CreateBinaryReader(ms.ToArray(), XmlDictionaryReaderQuotas.Max));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                FaultException falla = (FaultException)ex.InnerException;
                respuesta = Message.CreateMessage(solicitud.Version, falla.Code, falla.Message, AccionFalla);
            }
            respuesta.Headers.RelatesTo = solicitud.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Espacio, new[] { typeof(object[]) });
        }
    }
}
