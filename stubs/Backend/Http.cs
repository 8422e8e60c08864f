// Stands in for the app's remote servers (not part of the app): HTTP/1.1 requests and responses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    sealed class Request
    {
        public string Method, Target, Version, Host;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = Array.Empty<byte>();

        public string Header(string name) =>
            Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

        public string Path => Uri.UnescapeDataString(Target.Split('?')[0]);
        public string Query => Target.Contains('?') ? Target.Substring(Target.IndexOf('?') + 1) : "";

        public string QueryValue(string name)
        {
            foreach (var part in Query.Split('&'))
            {
                var kv = part.Split('=', 2);
                if (kv.Length == 2 && WebUtility.UrlDecode(kv[0]) == name) return WebUtility.UrlDecode(kv[1]);
            }
            return null;
        }

        /// <summary>
        /// An HTTP/1.0 request always ends the connection here, even when it sends Connection:
        /// keep-alive.
        /// </summary>
        public bool KeepAlive => !string.Equals(Header("Connection"), "close", StringComparison.OrdinalIgnoreCase) && Version != "HTTP/1.0";

        /// <summary>Request line, headers, blank line, body: the form the state folder keeps.</summary>
        public byte[] ToFile()
        {
            var head = new StringBuilder();
            head.Append(Method).Append(' ').Append(Target).Append(' ').Append(Version).Append('\n');
            foreach (var h in Headers) head.Append(h.Key).Append(": ").Append(h.Value).Append('\n');
            head.Append('\n');
            return Encoding.UTF8.GetBytes(head.ToString()).Concat(Body).ToArray();
        }
    }

    sealed class Response
    {
        public int Status;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = Array.Empty<byte>();

        public Response(int status, string body = "", string contentType = "text/plain; charset=utf-8")
            : this(status, Encoding.UTF8.GetBytes(body), contentType) { }

        public Response(int status, byte[] body, string contentType)
        {
            Status = status;
            Body = body;
            if (contentType != null) Headers.Add(new("Content-Type", contentType));
        }

        public Response With(string name, string value) { Headers.Add(new(name, value)); return this; }

        public static string Reason(int status) => status switch
        {
            200 => "OK", 201 => "Created", 204 => "No Content", 400 => "Bad Request", 401 => "Unauthorized",
            404 => "Not Found", 405 => "Method Not Allowed", 409 => "Conflict", _ => "Internal Server Error",
        };

        public async Task WriteAsync(Stream s, bool head, bool keepAlive)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(Status).Append(' ').Append(Reason(Status)).Append("\r\n");
            foreach (var h in Headers) sb.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            sb.Append("Content-Length: ").Append(Body.Length).Append("\r\n");
            sb.Append("Date: ").Append(DateTime.UtcNow.ToString("R")).Append("\r\n");
            if (!keepAlive) sb.Append("Connection: close\r\n");
            sb.Append("\r\n");
            await s.WriteAsync(Encoding.ASCII.GetBytes(sb.ToString()));
            if (!head) await s.WriteAsync(Body);
            await s.FlushAsync();
        }
    }

    /// <summary>Reads lines and bodies from a stream, with its own buffer.</summary>
    sealed class HttpReader
    {
        readonly Stream stream;
        readonly byte[] buffer = new byte[16384];
        int start, end;

        public HttpReader(Stream stream) { this.stream = stream; }

        async Task<bool> FillAsync()
        {
            if (start == end) { start = end = 0; }
            else if (end == buffer.Length) { Buffer.BlockCopy(buffer, start, buffer, 0, end - start); end -= start; start = 0; }
            int n = await stream.ReadAsync(buffer, end, buffer.Length - end);
            end += n;
            return n > 0;
        }

        /// <summary>One line without its CRLF; null at the end of the stream.</summary>
        public async Task<string> ReadLineAsync()
        {
            var line = new MemoryStream();
            while (true)
            {
                if (start == end && !await FillAsync()) return line.Length > 0 ? Encoding.Latin1.GetString(line.ToArray()) : null;
                int nl = Array.IndexOf(buffer, (byte)'\n', start, end - start);
                if (nl < 0) { line.Write(buffer, start, end - start); start = end; continue; }
                line.Write(buffer, start, nl - start);
                start = nl + 1;
                var bytes = line.ToArray();
                int len = bytes.Length > 0 && bytes[^1] == '\r' ? bytes.Length - 1 : bytes.Length;
                return Encoding.Latin1.GetString(bytes, 0, len);
            }
        }

        public async Task<byte[]> ReadExactAsync(long count)
        {
            var result = new byte[count];
            int got = 0;
            while (got < count)
            {
                if (start == end && !await FillAsync()) throw new EndOfStreamException();
                int n = (int)Math.Min(count - got, end - start);
                Buffer.BlockCopy(buffer, start, result, got, n);
                start += n; got += n;
            }
            return result;
        }

        /// <summary>Reads one request (headers and a Content-Length or chunked body); null when the peer closed.</summary>
        public async Task<Request> ReadRequestAsync(Stream replyTo)
        {
            string line;
            do { line = await ReadLineAsync(); if (line == null) return null; } while (line.Length == 0);
            var parts = line.Split(' ');
            if (parts.Length != 3) throw new InvalidDataException("bad request line: " + line);
            var r = new Request { Method = parts[0], Target = parts[1], Version = parts[2] };
            while ((line = await ReadLineAsync()) != null && line.Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon > 0) r.Headers.Add(new(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
            if (replyTo != null && (r.Header("Expect") ?? "").Contains("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                await replyTo.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                await replyTo.FlushAsync();
            }
            if ((r.Header("Transfer-Encoding") ?? "").Contains("chunked", StringComparison.OrdinalIgnoreCase))
            {
                var body = new MemoryStream();
                while (true)
                {
                    var sizeLine = (await ReadLineAsync() ?? throw new EndOfStreamException()).Split(';')[0].Trim();
                    long size = Convert.ToInt64(sizeLine, 16);
                    if (size == 0) break;
                    body.Write(await ReadExactAsync(size));
                    await ReadLineAsync();
                }
                while (!string.IsNullOrEmpty(await ReadLineAsync())) { }
                r.Body = body.ToArray();
            }
            else if (long.TryParse(r.Header("Content-Length"), out long length) && length > 0)
            {
                r.Body = await ReadExactAsync(length);
            }
            return r;
        }
    }
}
