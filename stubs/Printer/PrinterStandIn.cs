// Stand-in: printers on this machine for the app's DeviceAccessUtil and printer search. Each
// printer of the data file answers SNMP v1 on its own loopback address (UDP 161), the search
// broadcast reaches all of them through 0.0.0.0:161, and each serves its icon over HTTP on port 80
// of its address. Not a real device.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.Printer
{
    /// <summary>
    /// Runs the printers of a data file until disposed. Start it in-process from tests, or through
    /// Program from the command line. Needs root for ports 161 and 80.
    /// </summary>
    public sealed class PrinterStandIn : IDisposable
    {
        private const int SnmpPort = 161;
        private const int HttpPort = 80;
        private const string ReadCommunity = "public";
        private const string WriteCommunity = "internal";

        // v1 error-status values.
        private const int NoSuchName = 2;
        private const int BadValue = 3;

        // The OIDs DeviceAccessUtil reads and writes.
        private const string OidDeviceSerialNumber = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0";
        private const string OidIPAddress = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0";
        private const string OidModelName = "1.3.6.1.2.1.25.3.2.1.3.1";
        private const string OidBocFunctionVersion = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.13.0";
        private const string OidBocConnectStatus = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.33.0";
        private const string OidSuppliesStatus = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0";
        private const string OidSmallIconUri = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.59.2.1.3.1";
        private const string OidLargeIconUri = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.59.2.1.3.2";
        private const string OidBocFunctionEnableSet = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.32.0";
        private const string OidPinCodeSet = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0";

        /// <summary>
        /// Supplies keys in the order of their TLV IDs: levels 0x81.., status codes 0x31...
        /// </summary>
        private static readonly string[] SupplyColours = { "black", "cyan", "magenta", "yellow" };

        private readonly string mDataFolder;
        private readonly Dictionary<string, Socket> mPrinterSockets = new Dictionary<string, Socket>();
        private readonly CancellationTokenSource mStop = new CancellationTokenSource();
        private Socket mBroadcastSocket;
        private HttpListener mHttp;

        private PrinterStandIn(string dataFile)
        {
            mDataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Printers = PrinterFile.Load(dataFile);
        }

        /// <summary>
        /// The printers as loaded; changes made here show in the next answers.
        /// </summary>
        public IReadOnlyList<PrinterData> Printers { get; }

        /// <summary>
        /// Loads the data file and starts answering. Throws if a port can't be bound.
        /// </summary>
        public static PrinterStandIn Start(string dataFile)
        {
            var standIn = new PrinterStandIn(dataFile);
            try
            {
                standIn.Open();
            }
            catch
            {
                standIn.Dispose();
                throw;
            }
            return standIn;
        }

        private void Open()
        {
            // HTTP first: port 80 can't be shared, so a second stand-in fails here before its UDP
            // sockets (which SO_REUSEADDR would let it share) are bound.
            mHttp = new HttpListener();
            foreach (var printer in Printers)
            {
                mHttp.Prefixes.Add("http://" + printer.Address + ":" + HttpPort + "/");
            }
            mHttp.Start();
            _ = ServeHttp();

            // SO_REUSEADDR on every socket lets 0.0.0.0:161 live beside 127.0.0.x:161. Unicast goes
            // to the socket bound to the exact address; broadcasts only to the wildcard one.
            foreach (var printer in Printers)
            {
                var socket = NewUdpSocket(IPAddress.Parse(printer.Address));
                mPrinterSockets[printer.Address] = socket;
                _ = ServeUnicast(socket, printer);
            }
            mBroadcastSocket = NewUdpSocket(IPAddress.Any);
            mBroadcastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);
            _ = ServeBroadcast(mBroadcastSocket);
        }

        private static Socket NewUdpSocket(IPAddress address)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(address, SnmpPort));
            return socket;
        }

        private async Task ServeUnicast(Socket socket, PrinterData printer)
        {
            var buffer = new byte[65535];
            while (!mStop.IsCancellationRequested)
            {
                try
                {
                    var received = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), mStop.Token);
                    Reply(printer, buffer.AsSpan(0, received.ReceivedBytes).ToArray(), received.RemoteEndPoint);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// A request sent to a broadcast address is answered by every printer, each from its own
        /// address. Unicasts that reach this socket (addresses no printer has) go unanswered.
        /// </summary>
        private async Task ServeBroadcast(Socket socket)
        {
            var buffer = new byte[65535];
            while (!mStop.IsCancellationRequested)
            {
                try
                {
                    var received = await socket.ReceiveMessageFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0), mStop.Token);
                    byte[] destination = received.PacketInformation.Address.GetAddressBytes();
                    if (destination[3] != 0xFF)
                    {
                        continue;
                    }
                    byte[] request = buffer.AsSpan(0, received.ReceivedBytes).ToArray();
                    foreach (var printer in Printers)
                    {
                        Reply(printer, request, received.RemoteEndPoint);
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is OperationCanceledException)
                {
                }
            }
        }

        private void Reply(PrinterData printer, byte[] request, EndPoint remote)
        {
            byte[] response;
            lock (printer)
            {
                response = Answer(printer, request);
            }
            if (response != null)
            {
                mPrinterSockets[printer.Address].SendTo(response, remote);
            }
        }

        /// <summary>
        /// The GetResponse to an SNMP v1 GET or SET, or null when nothing is to be sent: not v1,
        /// another PDU type, an unknown community or a message that doesn't decode.
        /// </summary>
        private static byte[] Answer(PrinterData printer, byte[] request)
        {
            string community;
            byte pdu;
            byte[] requestId;
            var bindings = new List<(string Oid, byte[] RawOid, byte Tag, byte[] Value, byte[] Raw)>();
            try
            {
                int pos = 0;
                int start, length;
                if (Ber.Read(request, ref pos, out start, out length) != Ber.Sequence)
                {
                    return null;
                }
                pos = start;
                if (Ber.Read(request, ref pos, out start, out length) != Ber.Integer || Ber.ReadInteger(request, start, length) != 0)
                {
                    return null;
                }
                if (Ber.Read(request, ref pos, out start, out length) != Ber.OctetString)
                {
                    return null;
                }
                community = Encoding.ASCII.GetString(request, start, length);
                pdu = Ber.Read(request, ref pos, out start, out length);
                pos = start;
                int idStart = pos;
                if (Ber.Read(request, ref pos, out start, out length) != Ber.Integer)
                {
                    return null;
                }
                requestId = request[idStart..pos];
                Ber.Read(request, ref pos, out start, out length); // error-status
                Ber.Read(request, ref pos, out start, out length); // error-index
                if (Ber.Read(request, ref pos, out start, out length) != Ber.Sequence)
                {
                    return null;
                }
                int end = start + length;
                pos = start;
                while (pos < end)
                {
                    int bindStart = pos;
                    Ber.Read(request, ref pos, out start, out length);
                    int inner = start;
                    int oidStart = inner;
                    if (Ber.Read(request, ref inner, out start, out length) != Ber.ObjectId)
                    {
                        return null;
                    }
                    string oid = Ber.ReadOid(request, start, length);
                    byte[] rawOid = request[oidStart..inner];
                    byte tag = Ber.Read(request, ref inner, out start, out length);
                    bindings.Add((oid, rawOid, tag, request[start..(start + length)], request[bindStart..pos]));
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                return null;
            }

            bool isSet = pdu == Ber.SetRequest;
            if ((pdu != Ber.GetRequest && !isSet)
                || (community != ReadCommunity && community != WriteCommunity))
            {
                return null;
            }

            int errorStatus = 0;
            int errorIndex = 0;
            var values = new List<byte[]>();
            if (isSet)
            {
                int? enable = null;
                string pin = null;
                for (int i = 0; i < bindings.Count && errorStatus == 0; i++)
                {
                    var binding = bindings[i];
                    // The read community may not write: RFC 1157 answers noSuchName then.
                    if (community != WriteCommunity
                        || (binding.Oid != OidBocFunctionEnableSet && binding.Oid != OidPinCodeSet))
                    {
                        errorStatus = NoSuchName;
                    }
                    else if (binding.Oid == OidBocFunctionEnableSet && binding.Tag == Ber.Integer)
                    {
                        enable = (int)Ber.ReadInteger(binding.Value, 0, binding.Value.Length);
                    }
                    else if (binding.Oid == OidPinCodeSet && binding.Tag == Ber.OctetString)
                    {
                        pin = Encoding.ASCII.GetString(binding.Value);
                    }
                    else
                    {
                        errorStatus = BadValue;
                    }
                    errorIndex = errorStatus == 0 ? 0 : i + 1;
                }
                if (errorStatus == 0)
                {
                    printer.ReceivedEnable = enable ?? printer.ReceivedEnable;
                    printer.ReceivedPin = pin ?? printer.ReceivedPin;
                    if (enable == 1 && pin != null)
                    {
                        printer.BocConnectStatus = 2;
                    }
                }
            }
            else
            {
                for (int i = 0; i < bindings.Count; i++)
                {
                    byte[] value = Value(printer, bindings[i].Oid);
                    if (value == null)
                    {
                        errorStatus = NoSuchName;
                        errorIndex = i + 1;
                        break;
                    }
                    values.Add(Ber.Tlv(Ber.Sequence, new[] { bindings[i].RawOid, value }));
                }
            }
            // A SET or an error echoes the request's bindings, as SNMP v1 does.
            if (isSet || errorStatus != 0)
            {
                values = bindings.Select(b => b.Raw).ToList();
            }

            byte[] body = Ber.Tlv(Ber.GetResponse, new[]
            {
                requestId,
                Ber.EncodeInteger(errorStatus),
                Ber.EncodeInteger(errorIndex),
                Ber.Tlv(Ber.Sequence, values),
            });
            return Ber.Tlv(Ber.Sequence, new[]
            {
                Ber.EncodeInteger(0),
                Ber.Tlv(Ber.OctetString, Encoding.ASCII.GetBytes(community)),
                body,
            });
        }

        /// <summary>
        /// The encoded value of a readable OID, or null for one the printer doesn't have. The IP
        /// address is text in an OCTET STRING, since the app reads it as Ostring.
        /// </summary>
        private static byte[] Value(PrinterData printer, string oid)
        {
            switch (oid)
            {
                case OidDeviceSerialNumber:
                    return Text(printer.SerialNumber);
                case OidIPAddress:
                    return Text(printer.Address);
                case OidModelName:
                    return Text(printer.ModelName);
                case OidSuppliesStatus:
                    return Ber.Tlv(Ber.OctetString, SuppliesBinary(printer));
                case OidBocFunctionVersion:
                    return Ber.EncodeInteger(printer.BocFunctionVersion);
                case OidBocConnectStatus:
                    return Ber.EncodeInteger(printer.BocConnectStatus);
                case OidSmallIconUri:
                case OidLargeIconUri:
                    return Text(printer.IconPath);
                default:
                    return null;
            }
        }

        private static byte[] Text(string value)
        {
            return Ber.Tlv(Ber.OctetString, Encoding.ASCII.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// Entries of ID, Flag, Length and Length bytes of data, ending with 0xFF: per colour its
        /// level (0x81..0x84) and status (0x31..0x34) as 4-byte big-endian integers. The status in
        /// the data file is the app's InkStatus (0 Normal, 1 Low, 2 Empty); the printer sends its
        /// own code for it (1 Full, 2 Low, 3 Empty). A mono printer sends black only.
        /// </summary>
        private static byte[] SuppliesBinary(PrinterData printer)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < SupplyColours.Length && !(printer.Mono && i > 0); i++)
            {
                if (printer.Supplies.TryGetValue(SupplyColours[i], out var supply))
                {
                    AddEntry(bytes, (byte)(0x81 + i), supply.Level);
                    AddEntry(bytes, (byte)(0x31 + i), supply.Status + 1);
                }
            }
            bytes.Add(0xFF);
            return bytes.ToArray();
        }

        private static void AddEntry(List<byte> bytes, byte id, int value)
        {
            bytes.AddRange(new byte[] { id, 0x01, 4, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// GET of a printer's icon path on that printer's address gives the PNG; anything else 404.
        /// </summary>
        private async Task ServeHttp()
        {
            while (!mStop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await mHttp.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    string local = context.Request.LocalEndPoint.Address.ToString();
                    var printer = Printers.FirstOrDefault(p => p.Address == local);
                    string file = printer == null ? null : Path.Combine(mDataFolder, printer.IconPath.TrimStart('/'));
                    if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == printer?.IconPath && File.Exists(file))
                    {
                        byte[] png = File.ReadAllBytes(file);
                        context.Response.ContentType = "image/png";
                        context.Response.ContentLength64 = png.Length;
                        context.Response.OutputStream.Write(png, 0, png.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
                catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            mStop.Cancel();
            foreach (var socket in mPrinterSockets.Values)
            {
                socket.Dispose();
            }
            mBroadcastSocket?.Dispose();
            if (mHttp != null && mHttp.IsListening)
            {
                mHttp.Close();
            }
        }
    }
}
