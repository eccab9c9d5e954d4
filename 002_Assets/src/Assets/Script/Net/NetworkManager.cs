/*
 * Sets up the TreenetService client on Start with the address, port and buffer size the service
 * already holds, then forwards commands to it through SendToServer.
 */
using UnityEngine;
using Cynelor.Treenet;

public class NetworkManager : UnitySingleton<NetworkManager> {

    private INetCmd _largeCmd;

    void Start ()
    {
        ClientConfig cfg = new ClientConfig
        {
            Address = TreenetService.Instance.Address, 
            Port = TreenetService.Instance.Port, 
            BufferSize = TreenetService.Instance.BufferSize
        };
        TreenetService.Instance.Setup(cfg);
        _largeCmd = new LargeCmd(100);
    }

    void Update ()
    {
    
    }

    public void SendToServer(INetCmd netCmd)
    {
        TreenetService.Instance.Send(netCmd);
    }
}
