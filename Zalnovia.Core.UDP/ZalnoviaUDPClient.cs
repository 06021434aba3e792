using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Zalnovia.Core.UDP
{
    /*
     * ZalnoviaUDPClient - Sends and receives packets using UDP. 
     * Calling ZalnoviaUDPClient.Init will start a thread to read from the port 
     * so that we're not busy waiting this main thread.
     * Make sure to call OnDestroy, to quit the recieve thread.
     * 
     * General Usage:
     * Init(port);                  // Run once at start
     * Update(){
     *      GetMessages()           // At the start of a tick , use this function to get the messages.
     *      Send(msg1,address);     // Send messages to endpoints
     *      Send(msg2,address);
     * 
     *      // Note , all sending and recieving with UDP client is actually done
     *      // on another thread. 
     * }
     */
    public class ZalnoviaUDPClient
    {
        Thread workThread;
        UdpClient udpClient;
        IPEndPoint listenEndpoint;
        bool waitingForMessage = false;
        bool forceQuit = false;
        byte protocolId;
        List<ReceivedPacket> toProcess = new List<ReceivedPacket>();

        Stopwatch time = new Stopwatch();

        public void OnDestroy()
        {
            Stop();
        }
        public void Init(int protocolPort, ProtocolIds protocolId)
        {
            listenEndpoint = new IPEndPoint(IPAddress.Any, protocolPort);
            this.protocolId = (byte)protocolId;
            udpClient = new UdpClient(listenEndpoint);
        }
        public bool Start()
        {
            workThread = new Thread(new ThreadStart(InternalUpdate));
            workThread.Priority = ThreadPriority.Normal;
            workThread.Start();
            Console.WriteLine("UDP CLIENT LISTENING");
            return true;
        }
        public void Stop()
        {
            forceQuit = true;
            udpClient.Close();
            Console.WriteLine("UDP CLIENT Stopped");
        }
        public bool Send(UDPMessageBase message, SessionInfo session)
        {
            if (forceQuit)
            {
                return false;
            }
            List<byte> bytes = new List<byte>();
            message.SerializeHeader(bytes);
            message.Serialize(bytes);

            udpClient.Send(bytes.ToArray(), bytes.Count, session.remoteAddress);

            // This will add the packet to the sent list so that we it can be tracked. 
            session.TrackSent(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), message);
            return true;
        }
        private void ReceiveCallback(IAsyncResult ar)
        {
            // This will immidatly resume the BeginReceive - Meaning its unlikely we'll miss any messages. 
            //If we miss messages on client / servers its not actually the end of the world.. Logic will handle it.
            IPEndPoint epoint = new IPEndPoint(IPAddress.Any, listenEndpoint.Port);
            byte[] receivingData = new byte[0];
            try
            {
                receivingData = udpClient.EndReceive(ar, ref epoint);
            }
            catch (ObjectDisposedException)
            {
                //Happens when we close the connection while its still trying to end the receive. 
            }
            catch (SocketException)
            {
                // The same close, as .NET (unlike Mono) reports it: the receive was aborted. Or an
                // error such as a closed remote port: nothing was read, and receiving goes on.
                lock (toProcess)
                {
                    waitingForMessage = false;
                }
                return;
            }
            if (forceQuit)
            {
                return;
            }
            ByteArrayReader reader = new ByteArrayReader();
            reader.SetBytes(receivingData);
            ZalnoviaUDPProtocolHeader header = new ZalnoviaUDPProtocolHeader(reader);

            if(header.protocolId == 0 && UDPBaseMessageFactory.udpBaseProtocolVersion == header.version)
            {
                lock (toProcess)
                {
                    toProcess.Add(new ReceivedPacket(reader, header, epoint));
                    waitingForMessage = false;
                }

            }
            else if (header.protocolId == protocolId)
            {
                lock (toProcess)
                {
                    toProcess.Add(new ReceivedPacket(reader, header, epoint));
                    waitingForMessage = false;
                }
            }
            else
            {
                lock (toProcess)
                {
                    waitingForMessage = false;
                }

            }

        }

        private void InternalUpdate()
        {
            bool quit = false;
            time.Start();
            while (!quit)
            {
                if (forceQuit)
                {
                    break;
                }
                if (!waitingForMessage)
                {
                    waitingForMessage = true;
                    try
                    {
                        udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                    }
                    catch (SocketException)
                    {
                        waitingForMessage = false;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                }

                Thread.Yield();
            }
            forceQuit = true;
        }

        public List<ReceivedPacket> GetMessages()
        {
            lock (toProcess)
            {
                List<ReceivedPacket> retMessage = new List<ReceivedPacket>();
                if (toProcess.Count > 0)
                {
                    retMessage.AddRange(toProcess);
                    toProcess.Clear();
                }
                return retMessage;
            }
        }

    }
}
