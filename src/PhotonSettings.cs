/*
 * Holds the Photon application id and version passed to PhotonClient.
 */
namespace Nest.Photon
{
    [System.Serializable]
    public struct PhotonSettings
    {
        public string PhotonAppId;
        public string AppVersion;
    }
}
