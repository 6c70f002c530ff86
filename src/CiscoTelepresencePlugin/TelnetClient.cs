/*
 * Implements a small telnet client over TcpClient. The constructor connects with a five-second
 * wait. Send writes a line ending in CRLF as ASCII. Read drains the available bytes, answers
 * option negotiation and returns the data bytes as text, sleeping Timeout milliseconds per pass.
 * The prompt helpers join repeated Reads and search them for a literal, case-insensitive match,
 * and Login uses them to step through the username, password and OK prompts. Debug sets the
 * logging: above 0 prints messages, above 1 adds trace detail.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;




/// <summary>
/// An easy to use Telnet Client Implementation.
/// </summary>
/// 
namespace CiscoTelepresencePlugin
{
    public class TelnetClient
    {
        /// <summary>
        /// Default number of Read rounds in a prompt search. Each Read sleeps at least Timeout, so
        /// at Login's 300 ms a prompt that never comes costs at least 20 × 300 ms = 6 s.
        /// </summary>
        private const int RETRIES = 20;

        /// <summary>
        /// Telnet protocol byte codes. IAC (255) starts a command, WILL/WONT/DO/DONT (251–254)
        /// negotiate an option, and option 3 is suppress-go-ahead.
        /// </summary>
        private enum TelnetFlags
        {
            SGA = 3,
            WILL = 251,
            WONT = 252,
            DO = 253,
            DONT = 254,
            IAC = 255
        }

        private TcpClient _tcpClientConnection = new TcpClient();

        public int Timeout { get; set; }
        public int Debug { get; set; }
        /// <summary>
        /// TcpClient.Connected reports the state as of the last socket operation, not a live check.
        /// </summary>
        public bool isConnected { get { return _tcpClientConnection.Connected; } }
        /// <summary>
        /// timeout is the sleep in milliseconds after each Read pass. Debug is still 0 here, so a
        /// failed connect prints nothing, and the constructor does not throw; callers should check
        /// isConnected.
        /// </summary>
        public TelnetClient(string hostname, int port = 23, int timeout = 100)
        {
            Timeout = timeout;
            _tcpClientConnection = new TcpClient();
            SetupConnection(hostname, port);
        } 
        /// <summary>
        /// The finalizer closes the socket; any exception is only logged.
        /// </summary>
        ~TelnetClient()
        {

            try
            {
                Close();
            }
            catch (Exception e)
            {
                LogMsg( "Couldn't properly dispose due to exception: " + e.Message);
            }
        }

        /// <summary>
        /// Login to a telnet connection if needed
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="timeoutMs"></param>
        /// <returns></returns>
        public bool Login(string username, string password, int timeoutMs = 300)
        {
            // Login swaps in its own per-read sleep, and the finally block restores the old value
            // on every return path.
            int oldTimeout = Timeout;
            Timeout = timeoutMs; 
            try
            {
                if (!isConnected)
                 {
                    if (Debug > 1) LogMsg("Client isn't connected, can't log in.");
                    return false;
                }
                // Any colon in the text counts as the prompt. Each search starts with an empty
                // buffer, so the colon found before the username is not reused for the password.
                if (!findPromptWithRetries(":",RETRIES))
                {
                    LogMsg("Error:  Unable to find the login prompt.  Often times this means a wrong setting such as Port");
                    return false;
                }
                else
                {
                    if (Debug > 1) LogMsg("Login prompt found, sending username...");
                    Send(username);
                }
                if (!findPromptWithRetries(":",RETRIES))
                {
                    LogMsg("Unable to find the password prompt, aborting.");
                    return false;
                }
                else
                {
                    if (Debug > 1) LogMsg("Password prompt found, sending Password....");
                    Send(password);
                }
                // A missing OK is only a warning, and Login still returns true.
                if (!findPromptWithRetries("OK",RETRIES))
                {
                    LogMsg("Warning:  Unable to find the OK prompt.");
                }
                LogMsg("login SUCCESS");
            }
            catch (Exception e)
            {
                LogMsg("Unable to log in due to exception: " + e.Message);
                return false;
            }
            finally
            {
                Timeout = oldTimeout;
            }
            return true;
           
        }

        public void Close()
        {
            // The stream is closed only while connected; the client itself is always closed.
            if (isConnected) _tcpClientConnection.GetStream().Close();
            _tcpClientConnection.Close();
        }
        
     
      
        /// <summary>
        /// Write failures are only logged by WriteToSocket; the caller gets no result.
        /// </summary>
        public void Send(string cmd)
        {
            WriteToSocket( cmd + "\r\n");
        }

        /// <summary>
        /// Read drains all available bytes, sleeps Timeout, and repeats while more bytes arrived
        /// during the sleep. Every call therefore blocks at least Timeout even when nothing is
        /// waiting. Each byte becomes one char, with no UTF-8 decoding. The result is empty when
        /// disconnected or after an exception.
        /// </summary>
        public string Read()
        {
            try
            {
                if (_tcpClientConnection.Connected)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    if (Debug > 1) LogMsg("reading telnet response...");
                    do
                    {
                        ParseTelnet(stringBuilder);
                        Thread.Sleep(Timeout);
                    }
                    while (_tcpClientConnection.Available > 0);
                    if (Debug > 1) LogMsg( "  " + stringBuilder.ToString());
                    return (stringBuilder.ToString());
                }
                else
                {
                    LogMsg( "Failed to read beacuse _tcpClientConnection is not connected");
                }

            }
            catch (Exception e)
            {
                LogMsg("Failed to read due to exception: " + e.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the joined text whether or not the prompt was found, so callers cannot tell a
        /// timeout apart. Each chunk is trimmed before joining, which drops whitespace, including
        /// newlines, at chunk edges.
        /// </summary>
        public string getTextToPrompt(string prompt, int retries = RETRIES)
        {
            string buf = String.Empty;
            for (int cnt = 0; cnt < retries; cnt++)
            {
                buf += Read().Trim();

                if (findPrompt(prompt, buf)) break;
            }


            return buf;
        }
        public bool findPromptWithRetries(string prompt, int retries = RETRIES)
        {
            string buf = String.Empty;
            for (int cnt = 0; cnt < retries; cnt++ )
            {
                 buf += Read().Trim();

                if (findPrompt(prompt, buf )  ) return true; 
            }
            return false;
        }
        
        public bool findPrompt(string prompt)
        {
            return findPrompt(prompt, Read());
        }
        public bool findPrompt(string prompt, string text)
        {
            if (Debug > 1)
            {
                LogMsg("\tLooking for ^" + prompt + "$\n\tIn ^" + text.Trim() + "$");
            }
            // The prompt is escaped and matched anywhere in the text, ignoring case. For example,
            // "OK" matches both "login ok" and "TOKEN".
            return Regex.IsMatch(text.Trim(), "(" + Regex.Escape(prompt) + ")", RegexOptions.IgnoreCase);
     
        }

        /// <summary>
        /// WaitOne returns true once the connect attempt finishes within the limit, whether or not
        /// it succeeded; isConnected reports the outcome.
        /// </summary>
        private bool SetupConnection(string hostname, int port = 23, int timeout = 5)
        {
            try
            {
                if (Debug > 1) LogMsg("Opening telnet to " + hostname + ":" + port);
                if (_tcpClientConnection.BeginConnect(hostname, port, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeout)))
                {
                    if (Debug > 1) LogMsg("\tConnection Setup SUCCESS\r\n");
                    return true;
                }
                else
                {
                    if (Debug > 1) LogMsg("\tConnection Setup FAILED\r\n");
                    return false;
                }
            }
            catch (Exception e)
            {
                if (Debug > 1) LogMsg("\tConnection Setup EXCEPTION\r\n");
                LogMsg(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Reads byte by byte while data is available. An IAC with another verb consumes that verb,
        /// and any bytes after it are treated as data.
        /// </summary>
        private void ParseTelnet(StringBuilder sb)
        {
            while (_tcpClientConnection.Available > 0)
            {
                int input = _tcpClientConnection.GetStream().ReadByte();

                if (input != -1)
                {
                    if (input == (int)TelnetFlags.IAC)
                    {
                        int verb = _tcpClientConnection.GetStream().ReadByte();
                        if (verb != -1)
                        {

                            if (verb == (int)TelnetFlags.DO || verb == (int)TelnetFlags.DONT || verb == (int)TelnetFlags.WILL || verb == (int)TelnetFlags.WONT)
                            {
                                int option = _tcpClientConnection.GetStream().ReadByte();
                                if (option != -1)
                                {
                                    _tcpClientConnection.GetStream().WriteByte((byte)TelnetFlags.IAC);
                                    if (option == (int)TelnetFlags.SGA)
                                    {
                                        // Suppress-go-ahead is agreed to: DO becomes WILL, and
                                        // WILL, WONT or DONT get DO. So 255 251 3 is answered with
                                        // 255 253 3.
                                        _tcpClientConnection.GetStream().WriteByte(verb == (int)TelnetFlags.DO ? (byte)TelnetFlags.WILL : (byte)TelnetFlags.DO);
                                    }
                                    else
                                    {
                                        // Every other option is refused. For example, DO ECHO (255
                                        // 253 1) is answered with 255 252 1, and WILL ECHO with
                                        // 255 254 1.
                                        _tcpClientConnection.GetStream().WriteByte(verb == (int)TelnetFlags.DO ? (byte)TelnetFlags.WONT : (byte)TelnetFlags.DONT);
                                    }
                                    _tcpClientConnection.GetStream().WriteByte((byte)option);
                                }
                            }
                            else if (verb == (int)TelnetFlags.IAC)
                            {
                                // A doubled IAC is an escaped 255 data byte, added as that one
                                // character like any other byte.
                                sb.Append((char)verb);
                            }
                        }
                    }
                    else
                    {
                        sb.Append((char)input);
                    }
                }
            }
        }

        private bool WriteToSocket(string cmd)
        {
            try
            {
                if (_tcpClientConnection.Connected)
                {
                    if (Debug > 1) LogMsg("sending telnet command...");
                    // ASCII encoding turns any non-ASCII character into '?'.
                    byte[] buf = System.Text.Encoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
                    _tcpClientConnection.GetStream().Write(buf, 0, buf.Length);
                    return true;
                }
                else
                {
                    if (Debug > 1) LogMsg("Failed to write because _tcpClientConnection is not connected.");
                }
            }
            catch (Exception e)
            {
                if (Debug > 1) LogMsg("Failed to write due to exception: " + e.Message);
            }
            return false;
        }

        private void LogMsg(string msg)
        {
            if (Debug > 0) Console.WriteLine(msg);
        }
    }
}
