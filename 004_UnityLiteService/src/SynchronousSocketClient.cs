using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Unity_Lite_Service
{
    class SynchronousSocketClient
    {
        public SynchronousSocketClient()
        {
            try
            {
             

            }
            catch (Exception) { }
        }

        public static String SendSocketMessage(string ip, int port, string message, out bool error)
        {
            try
            {
                // Data buffer for incoming data.
                byte[] bytes = new byte[4096];

                // Connect to a remote device.
                try
                {
                    Log.WriteToLog("Connecting to: " + ip + " on Port: " + port, Log.LogType.INFO);

                    // Establish the remote endpoint for the socket.

                    IPAddress ipAddress = IPAddress.Parse(ip);
                    IPEndPoint remoteEP =  new IPEndPoint(ipAddress, port);

                    // Create a TCP/IP  socket.  
                    Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    try
                    {
                        // Connect the socket to the remote endpoint. Catch any errors.  

                        sender.SendTimeout = 10000;
                        sender.ReceiveTimeout = 10000;

                        sender.Connect(remoteEP);
                        


                        Log.WriteToLog("Socket connected to: " + sender.RemoteEndPoint, Log.LogType.SUCCESS);
                        Log.WriteToLog("Message sent: " + message, Log.LogType.INFO);


                        // Encode the data string into a byte array.  
                        byte[] msg = Encoding.ASCII.GetBytes(message);

                        // Send the data through the socket.  
                        int bytesSent = sender.Send(msg);

                        Log.WriteToLog("Bytes Sent: " + bytesSent, Log.LogType.INFO);

                        // Receive the response from the remote device.  
                        int bytesRec = sender.Receive(bytes);

                        Log.WriteToLog("Bytes Received: " + bytesRec, Log.LogType.INFO);

                        string receivedMessage = Encoding.ASCII.GetString(bytes, 0, bytesRec);

                        Log.WriteToLog("Response: " + receivedMessage, Log.LogType.INFO);
                                              

                        // Release the socket.  
                        sender.Shutdown(SocketShutdown.Both);
                        sender.Close();

                        error = false;
                        return receivedMessage;
                    }
                    catch (ArgumentNullException ane)
                    {
                        error = true;
                        return ane.Message;
                    }
                    catch (SocketException se)
                    {
                        error = true;
                        return se.Message;
                    }
                    catch (Exception e)
                    {
                        Log.WriteToLog("SynchronousSocketClient. Exception: " + e.ToString(), Log.LogType.ERROR);
                        error = true;
                        return e.Message;
                    }
                }
                catch(Exception e)
                {
                    Log.WriteToLog("SynchronousSocketClient 1. Exception: " + e.ToString(), Log.LogType.ERROR);
                    error = true;
                    return e.Message;
                }

            }
            catch (Exception ex)
            {

                Log.WriteToLog("Unable to Send One Off Socket Command. ERR: " + ex.Message, Log.LogType.ERROR);
                error = true;
                return ex.Message;
            }

        }
    }
}
