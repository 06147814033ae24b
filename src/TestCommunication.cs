/*
 * Opens a WebSocket to the host and port read from SecretData and runs a request loop over it.
 * StartOfLoop shows a waiting text and sends a request. A reply whose first field is
 * "python_04_sendmessage" is shown on screen, and three seconds later the next request goes out.
 * The socket is closed on quit or destroy.
 */
using UnityEngine;
using PimDeWitte.UnityMainThreadDispatcher;
using WebSocketSharp;
using UnityEngine.UI;

public class TestCommunication : MonoBehaviour
{
    private WebSocket webSocket;

    public Text messageOnScreen;

    [System.Serializable]
    public class SingleMessageData
    {
        public string type;
        public string message;
    }

    void Start()
    {
        string address = SecretData.Instance.AllData.ServerSettings.Data.Address + ":" + SecretData.Instance.AllData.ServerSettings.Data.Port;

        var url = "ws://" + address + "/websocket";

        webSocket = new WebSocket(url);
        webSocket.OnOpen += OnWebSocketOpen;
        webSocket.OnMessage += OnWebSocketMessage;
        webSocket.OnError += OnWebSocketError;
        webSocket.OnClose += OnWebSocketClose;

        // Connect comes before StartOfLoop so that the first request is sent after the connection
        // attempt.
        webSocket.Connect();

        StartOfLoop();
    }
    void OnWebSocketOpen(object sender, System.EventArgs e)
    {
        Debug.Log("WebSocket connection opened");
    }

    void OnWebSocketMessage(object sender, MessageEventArgs e)
    {
        try
        {
            string data = e.Data;
            Debug.Log("Received message from server: " + data);

            // Fields are split on semicolons, so "python_04_sendmessage;Phone;Hi" puts "Phone
            // says:" and "Hi" on two lines.
            string[] splitdata = data.Split(';');

            if (splitdata[0] == "python_04_sendmessage")
            {
                // Socket callbacks run off Unity's main thread, so the text change and Invoke are
                // queued to run there.
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    messageOnScreen.text = splitdata[1] + " says:\n" + splitdata[2];

                    // Calls StartOfLoop by name after 3 seconds, which restarts the loop.
                    Invoke("StartOfLoop", 3);
                });
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Exception during OnMessage event: " + ex.Message);
        }
    }

    void OnWebSocketError(object sender, ErrorEventArgs e)
    {
        Debug.LogError("WebSocket error: " + e.Message);
    }

    void OnWebSocketClose(object sender, CloseEventArgs e)
    {
        Debug.Log("WebSocket connection closed with code: " + e.Code);
    }

    void OnApplicationQuit()
    {
        // Close is called only when the socket exists and is open.
        if (webSocket != null && webSocket.ReadyState == WebSocketState.Open)
        {
            webSocket.Close();
        }
    }

    void OnDestroy()
    {
        // Closes the socket as at quit when the scene is left, so no message reaches the gone text.
        OnApplicationQuit();
    }
    void StartOfLoop()
    {
        messageOnScreen.text = "Waiting for message from device";

        webSocket.Send("unity_01_requestmessage");
    }
}
