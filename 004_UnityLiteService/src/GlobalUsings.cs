global using Request_Data = Unity_Lite_Service.Classes.SocketCommunicator.Local_Server.Request_Data;
