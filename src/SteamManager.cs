/*
 * An empty component that DisallowMultipleComponent limits to one per GameObject.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour {

}
