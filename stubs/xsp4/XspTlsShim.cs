// Part of the repair of Debian's xsp4 (mono-xsp4 4.2) under Mono 6.8; built by make-xsp4-fixed.sh, no binary
// committed. Stands in for the 5 types of Mono.Security.Protocol.Tls that xsp4.exe names and Mono 6 removed:
// an enum, 2 delegates and 2 stream classes. Enough for xsp4 to load; HTTPS is refused, plain HTTP works.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Mono.Security.Protocol.Tls
{
    [Flags]
    public enum SecurityProtocolType { Default = -1073741824, Ssl2 = 12, Ssl3 = 48, Tls = 192 }

    public delegate AsymmetricAlgorithm PrivateKeySelectionCallback(X509Certificate certificate, string targetHost);

    public delegate bool CertificateValidationCallback(X509Certificate certificate, int[] certificateErrors);

    public abstract class SslStreamBase : Stream
    {
        public int CipherStrength => 0;
        public int KeyExchangeStrength => 0;
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    public class SslServerStream : SslStreamBase
    {
        public SslServerStream(Stream stream, X509Certificate certificate, bool clientCertificateRequired, bool ownsStream)
            => throw new NotSupportedException("no HTTPS in the repaired xsp4");
        public PrivateKeySelectionCallback PrivateKeyCertSelectionDelegate { get; set; }
        public CertificateValidationCallback ClientCertValidationDelegate { get; set; }
    }
}
