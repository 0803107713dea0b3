/*
 * Receives the API's mail in tests. ApiFactory points SmtpSettings:Port at Port, and the accept
 * loop answers each SMTP command. Every DATA section is parsed with MimeKit and queued in an
 * unbounded channel, which NextMessageAsync reads in order of arrival.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using MimeKit;

namespace MembershipPortal.Tests;

/// <summary>
/// A minimal SMTP server on a loopback port that accepts every message and keeps it for the test.
/// </summary>
public sealed class SmtpSink : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free loopback port; Port reads the actual port once the
    /// listener has started.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly Channel<MimeMessage> _messages = Channel.CreateUnbounded<MimeMessage>();

    public SmtpSink()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public async Task<MimeMessage> NextMessageAsync()
    {
        // Waits at most ten seconds, after which ReadAsync throws OperationCanceledException
        // instead of hanging the test.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return await _messages.Reader.ReadAsync(timeout.Token);
    }

    public void Dispose() => _listener.Stop();

    /// <summary>
    /// Clients are served one at a time; after QUIT or the end of the stream, the loop accepts the
    /// next connection.
    /// </summary>
    private async Task AcceptAsync()
    {
        while (true)
        {
            using var client = await _listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            await writer.WriteLineAsync("220 localhost");

            while (await reader.ReadLineAsync() is { } line)
            {
                var command = line.Split(' ')[0].ToUpperInvariant();
                if (command == "QUIT")
                {
                    await writer.WriteLineAsync("221 bye");
                    break;
                }

                if (command == "DATA")
                {
                    await writer.WriteLineAsync("354 end with <CRLF>.<CRLF>");
                    var data = new StringBuilder();
                    // Lines are gathered until the lone dot, and the 250 sent below then answers
                    // the end of the data.
                    while (await reader.ReadLineAsync() is { } dataLine && dataLine != ".")
                        data.Append(dataLine).Append("\r\n");
                    _messages.Writer.TryWrite(MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data.ToString()))));
                }

                await writer.WriteLineAsync(command is "EHLO" or "HELO" ? "250 localhost" : "250 ok");
            }
        }
    }
}
