using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

namespace ShadowPlay {
/// <summary>
/// A static event bus; listeners live in a static dictionary across scenes and are pruned on each
/// scene load.
/// </summary>
public class EventManager : MonoBehaviour {
	// Event dictionary
	// Usage : eventType => list
	// Usage : eventType => list => OnEvent
	private static Dictionary<EventType, List<OnEvent>> listeners;

	/// <summary>
	/// The static constructor runs once per domain, so the sceneLoaded hook is added only once.
	/// </summary>
	static EventManager(){
		listeners = new Dictionary<EventType, List<OnEvent>>();

		// Add redundancies remover to OnSceneLoaded
		SceneManager.sceneLoaded += RemoveRedundancies;
	}

	// Add a EventHandler to a event list
	public static void AddListener(EventType eventType, OnEvent listener){
		List<OnEvent> invokers = null;

		if(listeners.TryGetValue(eventType, out invokers)){	// if the eventType is key in the Dictionary
			// Add EventHandler to the list
			invokers.Add(listener);	
		}else{
			// Create and initialize a list
			invokers = new List<OnEvent>(1){listener};
			// add key and value to the Dictionary
			listeners.Add(eventType, invokers);
		}
	}
	
	// Invoke(notificate) the events
	public static void PostNotification(EventType eventType, Component sender = null, params object [] param){
		List<OnEvent> eventHandlers = null;
		// If there is no eventType in the dictionary, return
		if(!listeners.TryGetValue(eventType, out eventHandlers)) return;
		
		foreach(OnEvent onEvent in eventHandlers){
			// if the object is neither null nor destroyed
			if(null != onEvent && null != onEvent.Target && !onEvent.Target.Equals(null)){
				onEvent(eventType, sender, param);
			}
		}
	}

	// Removes the event dictionary
	public static void RemoveEvent(EventType eventType){
		listeners.Remove(eventType);
	}

	// Removes all redundancies(Null and Destroyed object)
	public static void RemoveRedundancies(Scene scene, LoadSceneMode loadSceneMode){
		Dictionary<EventType, List<OnEvent>> newListeners = new Dictionary<EventType, List<OnEvent>>();
		foreach(KeyValuePair<EventType, List<OnEvent>> item in listeners){
			// Removes in reverse order so the indices still to be visited stay valid.
			for(int i=item.Value.Count-1; i>=0; i--){
				OnEvent onEvent = item.Value[i];
				// if the onEvent is Null or the object to be invoked is Null
				if(null == onEvent || onEvent.Target == null || onEvent.Target.Equals(null)){
					item.Value.RemoveAt(i);
				}
			}
			// if there are any events in the list
			if(item.Value.Count > 0){
				newListeners.Add(item.Key, item.Value);
			}
		}
		listeners = newListeners;
	}

	// Print all event list
	public static void DebugPrint(){
		Debug.Log("----Events----");
		foreach(KeyValuePair<EventType, List<OnEvent>> item in listeners){
			if(item.Value == null)
				Debug.Log(item.Key + " : null");
			else {
				Debug.Log(item.Key + " : [");
				foreach(OnEvent onEvent in item.Value){
					Debug.Log("    " + onEvent.Target + ", " + onEvent);
				}
				Debug.Log("]");
			}
		}
		Debug.Log("---End---");
	}
	
	// This delegate defines the form of the method
	// that handles the events
	public delegate void OnEvent(EventType eventType, Component sender = null, params object[] param);
}
}
