/*
 * Starts or stops the ParticleSystem on this object for every client, the sender included, through
 * Photon RPCs on the same PhotonView.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;

public class UpdateSentimentParticle : MonoBehaviour
{
    PhotonView _view;

    void Start()
    {
        _view = GetComponent<PhotonView>();
    }
    public void UpdatePlayParticle()
    {
        // RpcTarget.All runs PlayParticle locally as well, so the caller must not also play it
        // directly.
        _view.RPC("PlayParticle", RpcTarget.All);
    }

    [PunRPC]
    public void PlayParticle()
    {
        GetComponent<ParticleSystem>().Play();
    }

    public void UpdateStopParticle()
    {
        _view.RPC("StopParticle", RpcTarget.All);
    }

    [PunRPC]
    public void StopParticle()
    {
        GetComponent<ParticleSystem>().Stop();
    }
}
