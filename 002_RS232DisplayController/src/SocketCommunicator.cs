/*
 * Sends one command over TCP and decodes the reply. SendSocketMessage connects with 10-second send
 * and receive timeouts, converts the message to bytes according to the message type, sends it, and
 * reads a single Receive into a 4096-byte buffer. It then passes the received bytes to the current
 * screen builder's BuildResponseNew. Failures come back as a CommandResponse with success false
 * and the exception text in data rather than being thrown. IsPortOpenOnIP only tries a connection
 * and reports whether it succeeded.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RS232_Display_Controller.COMController;
using RS232_Display_Controller.CommandBuilder;

namespace RS232_Display_Controller
{
    public class SocketCommunicator
    {
        /// <summary>
        /// comController is used only to fetch the current builder for decoding; messageType
        /// defaults to HEX.
        /// </summary>
        public static CommandResponse SendSocketMessage(string ip, int port, string message, ComController comController, ComController.LogDelegate logDelegate, ScreenCommandBuilder.CommunicationsMessageType messageType = ScreenCommandBuilder.CommunicationsMessageType.HEX)
        {
            CommandResponse result = new CommandResponse();

            try
            {
                // A single Receive call fills this, so only what arrives in that call, at most
                // 4096 bytes, is decoded; anything later is not read.
                Byte[] buffer = new Byte[4096];

                try
                {
                    logDelegate("Connecting to: " + ip + " on Port: " + port);
                    // A malformed ip throws here and is caught by the catch after the socket
                    // block, which returns the error text without logging it.
                    IPEndPoint serverEnd = new IPEndPoint(IPAddress.Parse(ip), port);
                    Socket clientSoc = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    try
                    {
                        // Values are milliseconds, so send and receive give up after 10 seconds
                        // with a SocketException, which is handled below.
                        clientSoc.SendTimeout = 10000;
                        clientSoc.ReceiveTimeout = 10000;
                        clientSoc.Connect(serverEnd);

                        logDelegate("Socket connected to: " + clientSoc.RemoteEndPoint.ToString());
                        logDelegate("Message sent: " + message);

                        byte[] byData;
                        if (messageType == ScreenCommandBuilder.CommunicationsMessageType.HEX)
                        {
                            // Only the HEX branch removes spaces; the fallback branch below passes
                            // the message to HexToByte as it is.
                            message = message.Replace(" ", "");
                            byData = Classes.Calculations.HexToByte(message);
                        }
                        else if (messageType == ScreenCommandBuilder.CommunicationsMessageType.ASCII)
                        {
                            byData = Encoding.ASCII.GetBytes(message);
                        }
                        else if (messageType == ScreenCommandBuilder.CommunicationsMessageType.UNICODE)
                        {
                            byData = Encoding.Unicode.GetBytes(message);
                        }
                        else
                        {
                            //Convert to Hex by default
                            byData = Classes.Calculations.HexToByte(message);
                        }
                        clientSoc.Send(byData);
                        // Receive returns 0 when the peer closes without replying, which leaves an
                        // empty array for the builder.
                        int bytesReceived = clientSoc.Receive(buffer);
                        // Only the bytes received are kept, so the reply's dataBytes holds no unused buffer.
                        Array.Resize(ref buffer, bytesReceived);
                        result = comController.GetScreenBuilder().BuildResponseNew(buffer, bytesReceived);

                        clientSoc.Shutdown(SocketShutdown.Both);
                        clientSoc.Close();

                        return result;
                    }
                    catch (ArgumentNullException ex)
                    {
                        // result here is still the fresh response created at the start, so
                        // errorCode stays 0 and dataBytes stays null.
                        result.success = false;
                        result.data = ex.Message;
                        logDelegate("Error Sending/Receiving RS232 Message: " + ex.Message);
                        return result;
                    }
                    catch (SocketException ex)
                    {
                        result.success = false;
                        result.data = ex.Message;
                        logDelegate("Error Sending/Receiving RS232 Message: " + ex.Message);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        result.success = false;
                        result.data = ex.Message;
                        logDelegate("Error Sending/Receiving RS232 Message: " + ex.Message);
                        return result;
                    }
                    finally
                    {
                        // Runs on every path, including after the successful return, so the socket
                        // is closed whether or not an exception was thrown.
                        clientSoc.Close();
                    }
                }
                catch (Exception ex)
                {
                    result.success = false;
                    result.data = ex.Message;
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.success = false;
                result.data = ex.Message;
                return result;
            }

        }

        
        /// <summary>
        /// Returns TRUE if Port is open. Client code doesn't have to double check for 'null'.
        /// </summary>
        /// <param name="ip">IP Address of the host</param>
        /// <param name="port">The Port number, 0 -> 65535.</param>
        /// <returns></returns>
        public static bool IsPortOpenOnIP(string ip, int port, ComController.LogDelegate logDelegate)
        {
            // Reports true only when Connect completes; any exception, from a bad address to a
            // refused connection, yields false.
            try
            {
                var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { SendTimeout = 5000, ReceiveTimeout = 5000 };
                socket.Connect(endPoint);
                socket.Close();
                return true;
            }
            catch (Exception ex)
            {
                
            }
            return false;
        }
    }
}
