/*
 * Hosts the app singleton inside Unity: Awake creates and wires MyApp, then Start, Update and
 * OnGUI forward each engine callback to it, and Unity log messages are routed to its modules.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;

public class MyAppBehaviour : MonoBehaviour {

	public MyApp myApp;
	public NetManager net;

	void Awake () {
		// Keeps this object alive across scene loads, so the app and its log handler persist.
		DontDestroyOnLoad (this.gameObject);
		Application.targetFrameRate = 75; 

		// The instance must exist before it is read, and must hold this behaviour before awake
		// runs.
		MyApp.setupInstance();
		myApp = MyApp.instance;
		myApp.setBehaviour(this);
		myApp.awake();
	}

	void Start(){
		myApp.start();
	}

	void Update(){
		myApp.update();
	}

	void OnEnable(){
		Application.logMessageReceived +=handleLog;
	}

	void handleLog(string condition,string stackTrace,LogType type){

		if(type == LogType.Warning){
			// Warnings ending in one of these four NAT or connection codes count as a failed NAT
			// punch and skip the debug log.
			if(condition.EndsWith("ID_NAT_CONNECTION_TO_TARGET_LOST") 
				|| condition.EndsWith("ID_NAT_TARGET_NOT_CONNECTED")
				|| condition.EndsWith("ID_CONNECTION_ATTEMPT_FAILED")
				|| condition.EndsWith("ID_NAT_TARGET_UNRESPONSIVE")){
				myApp.lobbyModule.onNATPunchFaild();
			}else{
				myApp.debugModule.HandleLog(condition,stackTrace,type);
			}
		}else{
			myApp.debugModule.HandleLog(condition,stackTrace,type);
		}
	}

	void OnApplicationQuit(){
	}
	
	void OnGUI ()
	{
		myApp.drawGUI();
	}

	
}
