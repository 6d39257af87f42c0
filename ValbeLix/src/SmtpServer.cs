/*
 * Runs one SMTP conversation over an accepted TCP client. It greets, then polls for commands and
 * records the sender and recipients. On DATA it reads the body up to the terminating dot line,
 * undoes dot-stuffing, stores the body as a buffer .eml file, and registers the sender and
 * recipients with SendDictionary under the same key. One session can carry several messages, each
 * numbered by _mailID. The session ends on QUIT, CLOSE or EXIT, after roughly 250 seconds of
 * silence, or on an exception, which goes to ErrorHandler and is answered with 550.
 */
using TelsaNex;
using LoggerLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ValbeLix
{
    /// <summary>
    /// Represents the SMTP server class.
    /// </summary>
    internal class SMTPServer
    {
        /// <summary>
        /// One job id per session; every buffer file of this session starts with it.
        /// </summary>
        private readonly string _jobId = ConfigHelper.CreateJobId();
        private string _jobIDStr = string.Empty;
        private TcpClient _client;
        private ILogger _logger;
        /// <summary>
        /// Counts consecutive empty polls in Run and is reset by every non-empty read.
        /// </summary>
        private int _readcount;
        private string _fromAlt = string.Empty;
        private string _toAlt = string.Empty;
        private string _mailMsg = string.Empty;
        /// <summary>
        /// Body of the current message; it is null between messages.
        /// </summary>
        private byte[] _dataMsg;
        /// <summary>
        /// Numbers the messages of this session from 0, so the keys are jobId#0, jobId#1 and so on.
        /// </summary>
        private int _mailID;
        /// <summary>
        /// At 250 ms per empty poll, 1000 polls allow about 250 seconds of silence, both between
        /// commands and while waiting for the DATA body.
        /// </summary>
        private int READ_MAX = 999;
        /// <summary>
        /// Receives exceptions from Run together with the job id text; if it is null, errors are
        /// only answered with 550.
        /// </summary>
        public Action<(Exception,string)> ErrorHandler;


        public SMTPServer(ILogger logger, TcpClient tcpClient)
        {
            _logger = logger;
            _client = tcpClient;
            _jobIDStr = string.Format(ConfigHelper.JOBIDSTR, _jobId);
        }

        public void Init(TcpClient tcpClient)
        {
            _client = tcpClient;
        }

        public void Run()
        {
            try
            {
                Write("220 localhost -- RelayService");

                StringBuilder inputLine = new StringBuilder();

                while (true)
                {
                    // Read returns whatever bytes are available at this moment rather than exactly
                    // one line; commands are matched by the start of that text, ignoring case.
                    inputLine = Read();
                    if (inputLine.Length > 0)
                    {
                        _readcount = 0;
                        _logger.Instance.WriteToLog(EventLogEntryType.Information, string.Format("{0} Receive: {1}", _jobIDStr, inputLine));
                        if ((inputLine.ToString().ToUpper().StartsWith("QUIT")) ||
                            (inputLine.ToString().ToUpper().StartsWith("CLOSE")) ||
                            (inputLine.ToString().ToUpper().StartsWith("EXIT")))
                        {
                            GoodBye();
                            return;
                        }

                        // DATA is tested first. MAIL FROM is tested before the catch-all that
                        // accepts any line starting with MAIL, so a sender line is recorded rather
                        // than only acknowledged.
                        if (inputLine.ToString().ToUpper().StartsWith("DATA"))
                        {
                            Write("354 Start mail input; end with");
                            // ReadData returns null until bytes are waiting. The loop retries
                            // every 250 ms and throws after more than READ_MAX retries, about 250
                            // seconds with no body.
                            int reads = 0;
                            _dataMsg = ReadData();
                            while (_dataMsg == null)
                            {
                                reads++;
                                _dataMsg = ReadData();
                                if (reads > READ_MAX)
                                {
                                    throw new Exception("Read_MAX reached");
                                }
                                Thread.Sleep(250);
                            }
                            if( _dataMsg != null) 
                            {
                                _logger.Instance.WriteToLog(EventLogEntryType.Information, $"{_jobIDStr}" + $" Data.Length: {_dataMsg.Length}.");
                                PrepareToSend();
                            }
                            // Runs after every DATA, so the next message in the same session
                            // starts empty and gets a new file key.
                            PrepareForNextEmail();
                            WriteOK();
                        }
                        else if (inputLine.ToString().ToUpper().StartsWith("RCPT"))
                        {

                            string toSend = inputLine.ToString().Split(new char[] { ':' })[1];

                            _toAlt = _toAlt + toSend.Trim(new char[] { ' ', '<', '>', '\n', '\r' }) + ";";
                            WriteOK();
                        }
                        else if (inputLine.ToString().ToUpper().StartsWith("MAIL FROM"))
                        {
                            // Same parsing as RCPT, but the sender replaces any earlier one
                            // instead of being appended.
                            string sender = inputLine.ToString().Split(new char[] { ':' })[1];
                            _fromAlt = sender.Trim(new char[] { ' ', '<', '>', '\n', '\r' });
                            WriteOK();
                        }
                        else if (inputLine.ToString().ToUpper().StartsWith("RSET"))
                        {
                            // Clears sender and recipients only; _dataMsg and _mailID are left
                            // unchanged.
                            _fromAlt = string.Empty;
                            _toAlt = string.Empty;
                            WriteOK();
                        }
                        else if ((inputLine.ToString().ToUpper().StartsWith("EHLO")) ||
                                (inputLine.ToString().ToUpper().StartsWith("HELO")) ||
                                (inputLine.ToString().ToUpper().StartsWith("NOOP")) ||
                                (inputLine.ToString().ToUpper().StartsWith("MAIL")) ||
                                (inputLine.ToString().ToUpper().StartsWith("EXPN")) ||
                                (inputLine.ToString().ToUpper().StartsWith("VRFY")))
                        {
                            // These commands are acknowledged with 250 OK and have no other
                            // effect.
                            WriteOK();
                        }
                        else 
                        {
                            Write("550 unknown command.");
                        }

                    }
                    else
                    {
                        // An empty poll pauses 250 ms; more than READ_MAX empty polls in a row
                        // leave the loop.
                        _readcount++;
                        Thread.Sleep(250);
                        if (_readcount > READ_MAX)
                        {
                            break;
                        }
                    }
                }
                // Reached only after the idle limit breaks the loop.
                _logger.Instance.WriteToLog(EventLogEntryType.Information, $"{_jobIDStr}" + " Timeout connection is closed.");
                GoodBye();
            }
            catch (Exception ex)
            {
                // The error goes to ErrorHandler first, then a 550 reply carrying the exception
                // message is attempted. Any exception from that write, such as GetStream failing
                // on a closed client, is dropped.
                ErrorHandler?.Invoke((ex, _jobIDStr));
                try
                {
                    Write("550 " + ex.Message);
                }
                catch { }

            }
        }

        #region protected or private members

        /// <summary>
        /// The key jobId#mailID links the buffer file, named key plus '_buff.eml', to its
        /// SendDictionary entry; for example, message 0 of job X is stored as X#0_buff.eml. The
        /// entry is added before the file is written.
        /// </summary>
        private void PrepareToSend()
        {
            string buffFile = $"{_jobId}#{_mailID}";
            string buffFilename = buffFile + "_buff.eml";
            _logger.Instance.WriteToLog(EventLogEntryType.Information, $"{_jobIDStr}" + " Prepare to send. " + buffFilename);
            string buffPath = ConfigHelper.GetBuffPath(buffFilename);
            SendDictionary.AddPair(buffFile, _fromAlt, _toAlt);
            IOHelper.WriteAllBytes(buffPath, _dataMsg);
        }

        private void PrepareForNextEmail()
        {
            _fromAlt = string.Empty;
            _toAlt = string.Empty;
            _dataMsg = null;
            _mailID++;
        }

        private void GoodBye()
        {
            // Write catches stream write errors itself; this catch covers what escapes it, such as
            // GetStream throwing.
            try
            {
                Write("221 Bye");
            }
            catch (Exception ex)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, ex.Message);
            }
        }

        private void WriteOK()
        {
            try
            {
                Write("250 OK");
            }
            catch (Exception ex)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Write message to stream
        /// </summary>
        /// <param name="strMessage"></param>
        public void Write(string strMessage)
        {
            // GetStream is outside the try, so its failure reaches the caller.
            NetworkStream ns = _client.GetStream();
            // ASCII encoding turns any non-ASCII character into '?'. CRLF is appended to end the
            // reply line.
            byte[] mBytes = new ASCIIEncoding().GetBytes(strMessage + "\r\n");

            try
            {
                ns.Write(mBytes, 0, mBytes.Length);
                ns.Flush();

                _logger.Instance.WriteToLog(EventLogEntryType.Information, $"{_jobIDStr}" + " Send: " + strMessage);
            }
            catch (Exception ex)
            {
                _logger.Instance.WriteToLog(EventLogEntryType.Error, $"{_jobIDStr}" + " ERROR writing the message: " + strMessage + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Read line from stream
        /// </summary>
        /// <returns>StringBuilder</returns>
        private StringBuilder Read()
        {
            // Reads only while DataAvailable, so it never blocks; when nothing has arrived it
            // returns an empty builder, which Run counts as an idle poll. Each block is decoded as
            // UTF-8 on its own.
            StringBuilder stringBuilder = new StringBuilder();
            byte[] buffer = new byte[1024];
            int blockSize = 1024;
            int bytesToRead = blockSize;

            int totalBytesRead = 0;
            int readAttempt = 25;
            int consecutiveZeros = 0;

            NetworkStream networkStream = _client.GetStream();
            while (networkStream.DataAvailable)
            {
                try
                {
                    // BytesToRead carries the last count, so after a 10-byte read the next call
                    // asks for at most 10 bytes; a zero-byte read resets it to 1024.
                    int sizeToRead = Math.Min(bytesToRead, buffer.Length);
                    bytesToRead = networkStream.Read(buffer, 0, sizeToRead);

                    totalBytesRead += bytesToRead;
                    if (bytesToRead > 0)
                    {
                        stringBuilder.Append(Encoding.UTF8.GetString(buffer, 0, bytesToRead));
                    }
                    else
                    {
                        // ConsecutiveZeros is never reset within a call. The 25th zero-byte read
                        // stops the loop, after 24 pauses of 100 ms, about 2.4 seconds.
                        consecutiveZeros++;
                        if (consecutiveZeros >= readAttempt)
                        {
                            _logger.Instance.WriteToLog(EventLogEntryType.Warning, $"{_jobIDStr}" + $" In Read(): MAX_CONSECUTIVE_ZEROS reached.");
                            break;
                        }
                        else
                        {
                            bytesToRead = blockSize;
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read error is logged, and whatever text was read so far is returned.
                    _logger.Instance.WriteToLog(EventLogEntryType.Error, $"{_jobIDStr}" + " ERROR in Read(): " + ex.Message);
                    break;
                }

            }

            return stringBuilder;
        }

        /// <summary>
        /// Read DATA from stream
        /// </summary>
        /// <returns>byte[]</returns>
        private byte[] ReadData()
        {
            // Returns null when nothing is waiting, which Run's DATA loop retries. Otherwise it
            // reads in chunks of up to 3,000,000 bytes until the data ends with CRLF.CRLF or the
            // stream returns 0. The outer while never repeats, because the first pass returns.
            NetworkStream networkStream = _client.GetStream();
            while (networkStream.DataAvailable)
            {
                using (var ms = new MemoryStream())
                {
                    byte[] buffer = new byte[3000000];
                    int bytes;

                    while ((bytes = networkStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, bytes);

                        // Everything read so far is decoded on each chunk, so the terminator is
                        // found even when it is split across two reads.
                        if (Encoding.ASCII.GetString(ms.ToArray()).EndsWith("\r\n.\r\n"))
                        {
                            _logger.Instance.WriteToLog(EventLogEntryType.Information, $"{_jobIDStr}" + " End of stream.");
                            break;
                        }
                    }

                    byte[] b = ms.ToArray();
                    // The client doubled the dot at the start of a line (RFC 5321, 4.5.2); one is taken off again.
                    Encoding latin1 = Encoding.GetEncoding(28591);
                    // Latin-1 maps every byte to one char and back unchanged, so non-ASCII body
                    // bytes survive the string replace. Take(b.Length - 5) drops the final
                    // CRLF.CRLF. For example, 'Hi' CRLF '..x' CRLF '.' CRLF becomes 'Hi' CRLF
                    // '.x'.
                    string data = latin1.GetString(b.Take(b.Length - 5).ToArray()).Replace("\r\n..", "\r\n.");
                    // A stuffed dot on the very first line has no CRLF before it, so one leading
                    // dot is dropped here separately.
                    return latin1.GetBytes(data.StartsWith("..") ? data.Substring(1) : data);
                }
            }
            return null;
        }
        #endregion
    }
}
