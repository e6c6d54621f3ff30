using UnityEngine;
using System.Net.Sockets;
using System.Text;
using System;

/// <summary>
/// Single local TCP listener on port 42987. It reads a connected client's data on the main thread
/// every frame and hands it, ASCII decoded, to the registered callbacks.
/// </summary>
public class EditorListener : MonoBehaviour
{

    #region Vars
    private static EditorListener instance;
    private TcpListener serverSocket = new TcpListener(42987);
    private TcpClient clientSocket;
    private int requestCount = 0;

    private MessageReceived callBack;

    internal delegate void MessageReceived(string message);
    #endregion


    #region Set Up
    private void Start()
    {
        serverSocket.Start();
    }

    /// <summary>
    /// Only one listener object is created, and it survives scene loads.
    /// </summary>
    private static void StartListener()
    {
        if (instance == null)
        {
            GameObject listenerHolder = new GameObject("EditorListener");
            DontDestroyOnLoad(listenerHolder);
            instance = listenerHolder.AddComponent<EditorListener>();
        }
    }

    #endregion

    #region Updates

    private void Update()
    {

        try
        {
            if (serverSocket.Pending())
            {
                if (clientSocket != null)
                {
                    clientSocket.Close();
                }
                clientSocket = serverSocket.AcceptTcpClient();

                requestCount = 0;
            }

            if( clientSocket != null && clientSocket.Connected)
            {
                requestCount++;
                NetworkStream networkStream = clientSocket.GetStream();
                if (!networkStream.DataAvailable)
                {
                    return;
                }
                byte[] bytesFrom = new byte[clientSocket.ReceiveBufferSize];
                // A read on the main thread only once data is waiting; each such frame reads at
                // most one buffer; the client stays connected until the next one replaces it.
                int numBytesRead = networkStream.Read(bytesFrom, 0, (int)clientSocket.ReceiveBufferSize);
                if (numBytesRead > 0)
                {
                    string dataFromClient = System.Text.Encoding.ASCII.GetString(bytesFrom, 0, numBytesRead);
                    // Any exception, including one thrown by a callback, is only logged, so the
                    // next frame polls again.
                    callBack(dataFromClient);
                }
            }


        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }        
    }

    #endregion

    #region Callback Manager
    /// <summary>
    /// Adds a callback when the MessageRecieved event is invoked
    /// </summary>
    /// <param name="messageRecieved">A handler which takes 1 string parameter</param>
    internal static void AddCallback(MessageReceived messageRecieved)
    {
        StartListener();
        instance.callBack += messageRecieved;
    }

    /// <summary>
    /// Removes a callback
    /// </summary>
    /// <param name="messageRecieved">The handler to remove.</param>
    internal static void RemoveCallback(MessageReceived messageRecieved)
    {
        if (instance != null)
        {
            instance.callBack -= messageRecieved;
            // Destroying the holder when the last callback is removed lets the next AddCallback
            // create a fresh listener.
            if (instance.callBack == null)
            {
                Destroy(instance.gameObject);
            }
        }
    }
    #endregion
      
}
