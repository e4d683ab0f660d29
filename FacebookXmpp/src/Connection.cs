/*
 * Opens a TCP connection to a chat server, sends UTF-8 text and polls for replies, optionally
 * after a BouncyCastle TLS upgrade. Recieve reads into one 32 KB buffer, ReadBytes decodes only
 * whole UTF-8 characters and keeps a split tail at the front for the next read, and
 * ClearStringBuffer returns and resets the collected text. CertificateValidator runs the handshake
 * and accepts the server only if its chain builds and names the expected host. All traffic is
 * logged to Debug under a lock.
 */
using System;
using System.Linq;
using System.Text;

using System.Net.Sockets;
using System.Net;

using System.IO;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Crypto.Tls;

namespace FacebookXmpp
{
    internal class Connection : IDisposable
    {
        private readonly Socket _socket;
        private NetworkStream _networkStream;
        private BouncySslStream _sslStream;

        /// <summary>
        /// Bytes before _bufferStartIndex are an incomplete UTF-8 sequence left by the previous
        /// read; new reads fill the space after them.
        /// </summary>
        private readonly byte[] _buffer = new byte[32 * 1024];
        private int _bufferStartIndex = 0;

        /// <summary>
        /// Decoded text waits here until ClearStringBuffer swaps in a new builder; both sides lock
        /// on the current builder object.
        /// </summary>
        private StringBuilder _recievedText = new StringBuilder();
        
        private StringBuilder _debug;
        public StringBuilder Debug
        {
            get { return _debug; }
            private set { _debug = value; }
        }

        private bool _useSecure = false;
        /// <summary>
        /// Send and Recieve use _sslStream whenever this is true, and StartTls is what creates that
        /// stream.
        /// </summary>
        public bool UseSecure { get { return _useSecure; } set { _useSecure = value; } }

        public void StartTls()
        {
            UseSecure = true;

            if (_networkStream == null) 
                _networkStream = new NetworkStream(_socket);

            TlsProtocolHandler tlsHandler = new TlsProtocolHandler(_networkStream, _networkStream, new Org.BouncyCastle.Security.SecureRandom());
            
            // Connect blocks through the handshake; a rejection from CertificateValidator throws
            // out of StartTls before _sslStream is assigned.
            tlsHandler.Connect(new CertificateValidator());
            
            _sslStream = new BouncySslStream(
                tlsHandler.Stream, 
                tlsHandler.Stream
            );

            if (_sslStream != null)
                lock (Debug)
                    Debug.AppendFormat("** Started TLS **<br/>");
        }

        /// <summary>
        /// Resolves Host and connects to its first address on Port; with no resolved addresses the
        /// constructor returns without creating a socket.
        /// </summary>
        public Connection()
        {
            Debug = new StringBuilder();

            IPAddress[] addresslist = Dns.GetHostByName(Host).AddressList;
            if (addresslist.Length == 0) return;


            //Create a socket connection with the specified server and port
            _socket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp
                );

            //this will be your connection to the chat server
            _socket.Connect(new IPEndPoint(addresslist[0].Address, Port));
        }

        /// <summary>
        /// The chat server; the environment variables SYVENIX_CHAT_HOST and SYVENIX_CHAT_PORT
        /// point it elsewhere (an IPv4 address or host name).
        /// </summary>
        internal static string Host { get { return Environment.GetEnvironmentVariable("SYVENIX_CHAT_HOST") ?? "chat.facebook.com"; } }
        /// <summary>
        /// Both properties reread the environment on every access; int.Parse throws FormatException
        /// when SYVENIX_CHAT_PORT is not a number.
        /// </summary>
        internal static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("SYVENIX_CHAT_PORT") ?? "5222"); } }

        public void Dispose()
        {
            if (_networkStream != null)
                _networkStream.Dispose();
            if (_socket != null)
                _socket.Close();
        }

        public void Send(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            lock (Debug)
                Debug.AppendFormat("Out: {0}\n", text);

            byte[] send = Encoding.UTF8.GetBytes(text);

            // Plain text goes straight to the socket; after StartTls the bytes are encrypted
            // through the TLS stream instead.
            if (UseSecure)
                _sslStream.Write(send);
            else
                _socket.Send(send);
        }

        /// <summary>
        /// Returns null when the socket reports no waiting bytes; otherwise reads once and returns
        /// all text decoded since the last call, which is empty if only part of a character
        /// arrived.
        /// </summary>
        public string Recieve()
        {
            // Null if nothing ready to go
            if (_socket.Available == 0)
                return null;

            int bytesRead = 0;
            if (UseSecure)
            {
                bytesRead = _sslStream.Read(
                    _buffer, _bufferStartIndex, 
                    _buffer.Length - _bufferStartIndex);
            }
            else
            {
                bytesRead = _socket.Receive(
                    _buffer, _bufferStartIndex,
                    _buffer.Length - _bufferStartIndex,
                    SocketFlags.None
                    );
            }

            ReadBytes(bytesRead);

            string retn = ClearStringBuffer();

            lock (Debug)
                Debug.AppendFormat("In: {0}\n", retn);

            return retn;
        }

        private void ReadBytes(int bytesRead)
        {
            // readEnd counts the carried tail plus this read; with both zero there is nothing to
            // decode.
            int readEnd = bytesRead + _bufferStartIndex;

            if (readEnd == 0)
                return;

            // This gets a String valid to the end of a UTF-8 character
            // in case the read cuts off a character sequence
            int writeEnd = readEnd;
            // Steps back over continuation bytes (10xxxxxx); e.g. with 10 bytes ending E2 82,
            // writeEnd drops from 10 to 9, leaving the lead byte E2 at index 8.
            while (writeEnd > 0 && (_buffer[writeEnd - 1] & 0xc0) == 0x80)
                writeEnd--;

            if (writeEnd > 0 && _buffer[writeEnd - 1] >= 0xc0)
            {
                int leadByte = _buffer[writeEnd - 1];
                int sequenceLength = leadByte >= 0xf0 ? 4 : (leadByte >= 0xe0 ? 3 : 2);
                // The lead byte gives the length (4, 3 or 2). For E2 the length is 3 but only 10 -
                // 8 = 2 bytes arrived, so writeEnd becomes 8; had E2 82 AC all arrived, 11 - 8 = 3
                // and everything is decoded.
                if (readEnd - (writeEnd - 1) >= sequenceLength)
                    writeEnd = readEnd;
                else
                    writeEnd--;
            }

            string retn = Encoding.UTF8.GetString(_buffer, 0, writeEnd).TrimEnd('\0');

            //Resetting the start index fof the buffer.
            if (writeEnd != readEnd)
            {
                // The split tail, 2 bytes in the example above, is moved to the front so the next
                // read continues it.
                _bufferStartIndex = readEnd - writeEnd;
                for (int i = 0; i < _bufferStartIndex; i++)
                    _buffer[i] = _buffer[i + writeEnd];
            }
            else
            {
                _bufferStartIndex = 0;
            }
            lock (_recievedText)
                _recievedText.Append(retn);
        }

        /// <summary>
        /// Replacing the builder under its lock means each append lands either in the returned
        /// string or in the new builder.
        /// </summary>
        private string ClearStringBuffer()
        {
            // Drop StringBuilder
            string retn;
            lock (_recievedText)
            {
                retn = _recievedText.ToString();
                _recievedText = new StringBuilder();
            }
            
            return retn;

        }
       
    }

    /// <summary>
    /// The TLS client of the handshake: it offers BouncyCastle's default suites and checks the
    /// server's certificate chain and host name through IsValid.
    /// </summary>
    internal class CertificateValidator : DefaultTlsClient, TlsAuthentication
    {
        private const string ServerHostName = "chat.facebook.com";

        public override TlsAuthentication GetAuthentication()
        {
            return this;
        }

        /// <summary>
        /// BouncyCastle calls this during the handshake; a false result aborts it with a
        /// bad_certificate alert.
        /// </summary>
        public void NotifyServerCertificate(Certificate serverCertificate)
        {
            if (!IsValid(serverCertificate.GetCertificateList()))
                throw new TlsFatalAlert(AlertDescription.bad_certificate);
        }

        public TlsCredentials GetClientCredentials(Org.BouncyCastle.Crypto.Tls.CertificateRequest certificateRequest)
        {
            return null;
        }

        public bool IsValid(Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] certs)
        {
            if (certs == null || certs.Length == 0)
                return false;

            X509Certificate2 serverCertificate = new X509Certificate2(certs[0].GetEncoded());

            X509Chain chain = new X509Chain();
            // Revocation is not consulted; the other certificates serve only as intermediates, so
            // Build still needs a root trusted locally.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            for (int i = 1; i < certs.Length; i++)
                chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(certs[i].GetEncoded()));

            if (!chain.Build(serverCertificate))
                return false;

            return MatchesHostName(certs[0], serverCertificate, ServerHostName);
        }

        private static bool MatchesHostName(Org.BouncyCastle.Asn1.X509.X509CertificateStructure cert, X509Certificate2 certificate, string hostName)
        {
            // BouncyCastle returns each subject alternative name as a list of its type number and
            // value.
            System.Collections.ICollection altNames = new Org.BouncyCastle.X509.X509Certificate(cert).GetSubjectAlternativeNames();
            bool hasDnsName = false;
            if (altNames != null)
            {
                foreach (object entry in altNames)
                {
                    System.Collections.IList altName = entry as System.Collections.IList;
                    // Type 2 is an X.509 dNSName; other kinds, such as IP addresses, are skipped.
                    if (altName == null || altName.Count < 2 || !(altName[0] is int) || (int)altName[0] != 2)
                        continue;

                    hasDnsName = true;
                    if (NameMatches(altName[1] as string, hostName))
                        return true;
                }
            }

            // The subject's common name is used only when the certificate has no DNS alternative
            // names.
            if (hasDnsName)
                return false;

            return NameMatches(certificate.GetNameInfo(X509NameType.SimpleName, false), hostName);
        }

        /// <summary>
        /// Exact matches ignore case; *.example.com covers one label, so chat.example.com matches
        /// (both tails are .example.com) but a.b.example.com compares .b.example.com and fails.
        /// </summary>
        private static bool NameMatches(string pattern, string hostName)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;

            if (string.Equals(pattern, hostName, StringComparison.OrdinalIgnoreCase))
                return true;

            if (!pattern.StartsWith("*.", StringComparison.Ordinal))
                return false;

            int dot = hostName.IndexOf('.');
            return dot > 0 && string.Equals(pattern.Substring(1), hostName.Substring(dot), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// This API is a bit odd coming from .NET.
    /// </summary>
    internal class BouncySslStream
    {
        Stream _input;
        Stream _output;

        internal BouncySslStream(Stream inputStream, Stream outputStream)
        {
            _input = inputStream;
            _output = outputStream;
        }

        internal void Write(byte[] output)
        {
            _output.Write(output, 0, output.Length);
        }

        internal int Read(byte[] buffer, int offset, int count)
        {
            return _input.Read(buffer, offset, count);
        }
    }
}
