/*
 * Connects to the game server over a WebSocket built from the loaded server settings and turns its
 * text messages into calls on the trivia controller. Each message is a semicolon-separated list:
 * the first field names its type, and the later fields are arguments. Socket events need not
 * arrive on Unity's main thread, so each handler is queued on the main-thread dispatcher instead
 * of touching scene objects directly. The socket is closed on quit or when this object is
 * destroyed.
 */
using System;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class SocketTriviaRacetrack : MonoBehaviour
{
    [Serializable]
    public class SingleMessageData
    {
        public string type;

        public string message;
    }

    public static SocketTriviaRacetrack Instance;

    public WebSocket webSocket;

    public Text messageOnScreen;

    private void Awake()
    {
        Instance = this;
        string address = SecretData.Instance.AllData.ServerSettings.Data.Address + ":" + SecretData.Instance.AllData.ServerSettings.Data.Port;
        string url = "ws://" + address + "/websocket";
        webSocket = new WebSocket(url);
        webSocket.OnOpen += OnWebSocketOpen;
        webSocket.OnMessage += OnWebSocketMessage;
        webSocket.OnError += OnWebSocketError;
        webSocket.OnClose += OnWebSocketClose;
        webSocket.Connect();
    }

    private void OnWebSocketOpen(object sender, EventArgs e)
    {
        Debug.Log("WebSocket connection opened");
    }

    private void OnWebSocketMessage(object sender, MessageEventArgs e)
    {
        try
        {
            string data = e.Data;
            Debug.Log("Received message from server: " + data);
            // For example, "phone_05_send_answer;p1;2" splits into the type, then "p1" and "2" as
            // the two arguments passed on.
            string[] responseData = data.Split(';');
            // Each type is checked by its own if, but a message can match only one; unknown types
            // are only logged above.
            if (responseData[0] == "python_server")
            {
                // The split fields are captured by the queued delegate and read later, on the main
                // thread.
                UnityMainThreadDispatcher.Instance().Enqueue(delegate
                {
                    TriviaRacetrackController.Instance.ValidateServerRunning(responseData[1]);
                });
            }
            if (responseData[0] == "phone_00_login")
            {
                Debug.Log("player login recieved");
                UnityMainThreadDispatcher.Instance().Enqueue(delegate
                {
                    TriviaRacetrackController.Instance.AddNewPlayerToGame(responseData[1]);
                });
            }
            // Expects six fields: the type, the question, then four answers in order, all stored
            // before ReceivedTriviaQuestion is called.
            if (responseData[0] == "python_03_send_question")
            {
                UnityMainThreadDispatcher.Instance().Enqueue(delegate
                {
                    TriviaRacetrackController.Instance.question = responseData[1];
                    TriviaRacetrackController.Instance.answers[0] = responseData[2];
                    TriviaRacetrackController.Instance.answers[1] = responseData[3];
                    TriviaRacetrackController.Instance.answers[2] = responseData[4];
                    TriviaRacetrackController.Instance.answers[3] = responseData[5];
                    TriviaRacetrackController.Instance.ReceivedTriviaQuestion();
                });
            }
            if (responseData[0] == "phone_05_send_answer")
            {
                UnityMainThreadDispatcher.Instance().Enqueue(delegate
                {
                    TriviaRacetrackController.Instance.CheckSubmitAnswer(responseData[1], responseData[2]);
                });
            }
            if (responseData[0] == "phone_skip_intro")
            {
                UnityMainThreadDispatcher.Instance().Enqueue(delegate
                {
                    TriviaRacetrackController.Instance.SkipIntroOrStartGame();
                });
            }
        }
        catch (Exception ex)
        {
            // Exceptions raised in this handler are logged instead of escaping into the socket
            // library.
            Debug.LogError("Exception during OnMessage event: " + ex.Message);
        }
    }

    private void OnWebSocketError(object sender, ErrorEventArgs e)
    {
        Debug.LogError("WebSocket error: " + e.Message);
    }

    private void OnWebSocketClose(object sender, CloseEventArgs e)
    {
        Debug.Log("WebSocket connection closed with code: " + e.Code);
    }

    private void OnApplicationQuit()
    {
        // Only an open connection is closed, so a second call after the socket has closed does
        // nothing.
        if (webSocket != null && webSocket.ReadyState == WebSocketState.Open)
        {
            webSocket.Close();
        }
    }

    /// <summary>
    /// Closes the socket as at quit when the scene is left, so no more messages reach the gone
    /// controller.
    /// </summary>
    private void OnDestroy()
    {
        OnApplicationQuit();
    }
}
