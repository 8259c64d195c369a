// Plain stand-in for Unity's old built-in networking, written from the calls that the game's scripts make;
// not Unity's code. There are no peers and nothing goes out on the network: this game is the server,
// or a client that connected to nobody, and an RPC to the others reaches nobody.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RPCAttribute : Attribute { }

    public enum RPCMode { Others }

    public enum NetworkStateSynchronization { Off, Unreliable }

    public enum NetworkDisconnection { Disconnected }

    public struct NetworkViewID { internal int id; }

    public struct NetworkPlayer { public string ipAddress; }

    public struct NetworkMessageInfo { }

    public class BitStream
    {
        public bool isWriting;
        public void Serialize(ref float value) { }
    }

    public class NetworkView : Component
    {
        public NetworkStateSynchronization stateSynchronization;
        public Component observed;
        public NetworkViewID viewID { get; internal set; }
        public bool isMine { get; internal set; }

        // Only RPCMode.Others is called, and no peer is connected.
        public void RPC(string name, RPCMode mode, params object[] args) { }
    }

    public static class Network
    {
        static bool connected;
        static int lastViewID;
        public static float sendRate = 15;
        public static bool isServer { get; private set; }

        internal static void Reset() { connected = isServer = false; lastViewID = 0; sendRate = 15; }

        // This machine's own address.
        public static NetworkPlayer player
        {
            get
            {
                var address = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return new NetworkPlayer { ipAddress = address?.ToString() ?? "127.0.0.1" };
            }
        }

        public static bool HavePublicAddress() { return false; }

        public static void InitializeServer(int connections, int port, bool useNat)
        {
            isServer = true;
            Host.Later("OnServerInitialized");
        }

        public static void Connect(string ip, int port)
        {
            connected = true;
            Host.Later("OnConnectedToServer");
        }

        public static void Disconnect()
        {
            if (connected) Host.Later("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            connected = isServer = false;
        }

        // The object's NetworkView gets a view ID of this game's, so it is its own.
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            return Object.Clone((GameObject)prefab, position, rotation, copy =>
            {
                var view = copy.GetComponent<NetworkView>();
                view.viewID = new NetworkViewID { id = ++lastViewID };
                view.isMine = true;
            });
        }

        public static void Destroy(NetworkViewID viewID)
        {
            var view = Host.objects.Select(g => g.GetComponent<NetworkView>()).FirstOrDefault(v => v != null && v.viewID.id == viewID.id);
            if (view != null) Object.Destroy(view.gameObject);
        }
    }
}
