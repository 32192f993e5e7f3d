/*
 * Holds one selectable Photon server; PhotonAppAddress joins PhotonIP and PhotonHost with a colon
 * for the connection.
 */
using UnityEngine;
using GaldaTec.OnlineClientInterface;

public class PhotonServerAddress : MonoBehaviour
{

    public string Name;
    public Connection.Type ConnectionType;

    public string PhotonIP;
    public string PhotonHost;

    public string PhotonAppAddress
    {
        get
        {
            return string.Format("{0}:{1}", PhotonIP, PhotonHost);
        }
    }
}
