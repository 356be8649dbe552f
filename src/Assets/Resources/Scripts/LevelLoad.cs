/*
 * When this object starts, the network owner loads the match's arena scene, except while a
 * reconnect is being attempted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoad : MonoBehaviour 
{
    IEnumerator Start()
    {
        if (Systems.Net.IsOwner && !Systems.Net.GetAttemptingReconnect())
        {
            PhotonNetwork.LoadLevel(Systems.Match.GetArenaScene());
        }
        yield break;
    }

    void Update () 
    {

    }
}
